namespace ZentaTor.BriraTia.Outlook.Contacts.Presence
{
    /// <summary>
    /// Enumerated values of the outlook presence statuses. Offline,online,do not disturb,away etc
    /// </summary>
    public enum OutlookPresenceEnumeration{
        /// <summary>
        /// Free is zero, the default for an unset presence state.
        /// </summary>
        Free = 0,
        NotStarted =1,
        Finished = 2,
        Busy = 3,
        Away = 4,
        // States the other parts show or weigh; the calendar mining here does not produce them.
        Tentative = 5,
        Unknown = 6,
        Offline = 7,
        Working_Elsewhere = 8,
        CallingInTouch = 9
    }
}
