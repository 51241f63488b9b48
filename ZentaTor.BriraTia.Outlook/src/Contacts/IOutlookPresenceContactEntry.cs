namespace ZentaTor.BriraTia.Outlook.Contacts
{
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Model.Patterns;
    using ZentaTor.BriraTia.Outlook.Contacts.Patterns;
    using ZentaTor.BriraTia.Outlook.Contacts.Presence;

    /// <summary>
    /// Provides access to an Outlook presence data.This is the concrete type of all 'free/busy' data.
    /// Represents the 'merge' of multiple sources of 'free/busy' data, namely that of the current users and the contacts in the users.
    /// </summary>
    public interface IOutlookPresenceContactEntry : IAcceptsVisitor, IContactEntry, IAcceptsContactEntryVisitor
    {

       #region Properties
        /// <summary>
        /// The merged presence of this entry, taken from all its free/busy sources.
        /// </summary>
        OutlookPresenceEnumeration Presence { get; }

        /// <summary>
        /// The meetings that feed the merged presence; the setter replaces the whole array.
        /// </summary>
        ZentaTor.BriraTia.Outlook.Contacts.Presence.IOutlookPresence[] Meetings { get; set; }
        #endregion
    

    }
}
