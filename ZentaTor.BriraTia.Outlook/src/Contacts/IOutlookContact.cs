namespace ZentaTor.BriraTia.Outlook.Contacts
{
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Model;

    /// <summary>
    /// An information carrying object that holds contact information about one person. This is the mechanism for interoperability between the Outlook service and the presenter.
    /// </summary>
    internal interface IOutlookContact : ZentaTor.BriraTia.Model.Contacts.IUnassociatedContact
    {
        #region Properties

        /// <summary>
        /// The person's name split into parts.
        /// </summary>
        Name Name { get; set; }

        /// <summary>
        /// Name of the company this contact entry exists under
        /// </summary>
        string CompanyName { get; set; }

        /// <summary>
        /// Free text with no fixed format.
        /// </summary>
        string JobTitle { get; set; }

        #endregion
    }
}
