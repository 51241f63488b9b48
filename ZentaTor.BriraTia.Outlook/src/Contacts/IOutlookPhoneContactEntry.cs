namespace ZentaTor.BriraTia.Outlook.Contacts
{
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Outlook.Contacts.Types;

    /// <summary>
    /// Provides access to Outlook phone number entry data.
    /// </summary>
    internal interface IOutlookPhoneContactEntry : IPhoneNumberContactEntry
    {
        #region Propertes

        /// <summary>
        /// Holds the identifier as a string, not as a MAPI ENTRYID.
        /// </summary>
        string EntryID { get;}
        OutlookPhoneType Type { get; }

        #endregion
    }
}
