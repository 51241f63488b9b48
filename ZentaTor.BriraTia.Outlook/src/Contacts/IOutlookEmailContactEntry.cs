/*
 * Extends the model email entry with an Outlook entry identifier, a read-only slot type and a
 * settable address.
 */
namespace ZentaTor.BriraTia.Outlook.Contacts
{
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Model.Patterns;
    using ZentaTor.BriraTia.Outlook.Contacts.Types;

    /// <summary>
    /// Provides access to Outlook email contcat data.
    /// </summary>
    public interface IOutlookEmailContactEntry: IEmailContactEntry
    {
        #region Properties

        string  EntryID { get;}
        /// <summary>
        /// Gives which of the three slots, Email1 to Email3, this address occupies.
        /// </summary>
        OutlookEmailType Type { get; }
        string EmailAddress { get; set; }

        #endregion
    }
}
