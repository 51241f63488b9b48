namespace ZentaTor.BriraTia.LogUtils
{
    public enum LogDetailLevel
    {
        /// <summary>
        /// Values are explicit, so reordering members leaves their numbers unchanged.
        /// </summary>
        None = 0,
        Basic = 1,
        Extended = 2
    }
}
