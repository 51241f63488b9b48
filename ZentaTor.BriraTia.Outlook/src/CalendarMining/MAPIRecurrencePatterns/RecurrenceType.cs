namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
    /// <summary>
    /// Enumerated types for the 'RecurrenceType' fields of outlook free busy cells.
    /// </summary>
    internal enum RecurrenceType {
        /// <summary>
        /// The values follow the recurrence type field of the free/busy cells and must stay as
        /// numbered.
        /// </summary>
        rtNone= 0,
        rtDaily= 1,
        rtWeekly= 2,
        rtMonthly= 3,
        rtYearly= 4,
    }
}
