namespace ZentaTor.BriraTia.Outlook
{
    /// <summary>
    /// Event ids of the Outlook part's log entries that the files name by operation.
    /// </summary>
    static class OutlookEventIdOperation
    {
        public const int Unclassified = OutlookLogEventIDs.GeneralInformation;
        public const int ReleaseObject = OutlookLogEventIDs.BadProgramming;
    }
}
