namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    /// <summary>
    /// Enumerated types for the cell values of the outlook 'free/busy' bit vector.
    /// </summary>
    public enum FreeBusyType{
            Free    = 0,
            Busy    = 2,
            /// <summary>
            /// The numeric values match the cell values of the free/busy bit vector, so they must
            /// not be renumbered.
            /// </summary>
            Tentative=1,
            /// <summary>
            /// The measurement is away, which is our meta entity.  We dont
            /// really 'mine' away info, we infer it from a lack of activity.  We make it a type
            /// so we can insert away types in the middle of a stream, this is a convenience for
            /// our filter.
            /// </summary>
            Away = 3
    }
}
