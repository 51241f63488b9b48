namespace ZentaTor.BriraTia.LogUtils
{
    public class LogConstants
    {
        /// <summary>
        /// The installer writes this same name as a literal; both must change together.
        /// </summary>
        public const string ApplicationLogName = "Galdevia InTouch";
    }
}
