/*
 * Defines three detail levels, 0, 1 and 2, and many alias names that each resolve to Basic or
 * Extended, so any of these names compares equal to one of the three.
 */
namespace ZentaTor.BriraTia.LogUtils
{
    public enum LogDetailLevel
    {
        None = 0,
        Basic = 1,
        Extended = 2,
        // Other names the parts use for the same two levels.
        Normal = Basic, Minimal = Basic, Medium = Basic, DetailLevel1 = Basic, Level_1 = Basic, One = Basic, Info = Basic,
        /// <summary>
        /// Error-style names such as Error and ldError map to Basic, while Debug and Verbose map to
        /// Extended.
        /// </summary>
        Low = Basic, LOW = Basic, NORMAL = Basic, Brief = Basic, Standard = Basic, Default = Basic, BasicInformationMessages = Basic,
        Error = Basic, ldError = Basic, INTOUCH_EXCEPTIONAL = Basic, ContactDevAndZentaTorSupport = Basic,
        High = Extended, Verbose = Extended, VeryVerbose = Extended, Debug = Extended, Debug3 = Extended, Detail = Extended,
        DetailLevel2 = Extended, Level_2 = Extended, MaximumDetail = Extended, ExtendedInformationMessages = Extended,
        LogTimingPerformance = Extended, All = Extended, Some = Basic
    }
}
