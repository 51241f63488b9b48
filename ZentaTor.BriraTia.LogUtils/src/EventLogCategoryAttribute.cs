using System;

namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// Marks the Int16 enumeration that declares the event log
    /// categories (see LogUtils.exe).
    /// </summary>
    public class EventLogCategoryAttribute : System.Attribute
    {
        /// <summary>
        /// Only presence is checked; the attribute carries no data.
        /// </summary>
        public EventLogCategoryAttribute()
        { }
    }

}
