/*
 * Lists the UI event log categories as short values 0 through 4, marked with EventLogCategory.
 */
using System;

using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI
{
    [EventLogCategory]
    public enum UILogCategories : short
    {
        Critical_error = 0,
        Startups_and_teardowns = 1,
        COM_or_third_party = 2,
        Exception = 3,
        Noncritical_error = 4
    }
}
