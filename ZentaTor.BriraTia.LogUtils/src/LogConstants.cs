namespace ZentaTor.BriraTia.LogUtils
{
    public class LogConstants
    {
        /// <summary>
        /// Name of the event log; used by both ApplicationLog and the installer.
        /// </summary>
        public const string ApplicationLogName = "Galdevia InTouch";
    }
}
