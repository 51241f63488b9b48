namespace ZentaTor.BriraTia.Outlook.Service
{
    using System;
    using System.Collections.Generic;
    using ZentaTor.BriraTia.Model.Services;
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Outlook.Contacts;
    using ZentaTor.BriraTia.Outlook.Contacts.Events;
    using ZentaTor.BriraTia.Outlook.Contacts.Presence;

    /// <summary>
    /// Table queries report their results through callbacks, and contact and current-user changes
    /// arrive as events.
    /// </summary>
    public interface IOutlookService : IThirdPartyService
    {



        #region Methods

        /// <summary>
        /// Gets a IOutlookContact object that holds the user info of the logged in user
        /// </summary>
        void GetCurrentUser(out OutlookIntermediateContact current_user);

        /// <summary>
        /// Creates an advanced outlook reminder at the specified time for the specified contact
        /// </summary>
        void CreateReminder(System.DateTime ReminderTime, IContact Contact, IPhoneNumberContactEntry ContactEntry, string Subject);

        /// <summary>
        /// Takes a list of email contact entry.
        /// Opens an email with the "to" field prefilled.
        /// </summary>
        void CreateEmail(ZentaTor.BriraTia.Model.Contacts.IEmailContactEntry[] contacts, string subject);

        /// <summary>
        /// Tells whether the contact may take part in presence mining at all;
        /// IsBeingMinedForPresence tells whether it is mined now.
        /// </summary>
        bool IsPresenceEligible(MAPI33.ENTRYID entryid);

        /// <summary>
        /// Returns false if the contact is not being calendar or task mined.  Debugging convenience.
        /// </summary>
        bool IsBeingMinedForPresence(MAPI33.ENTRYID contactid);
        /// <summary>
        /// Asks the service to raise change events for any pending changes.
        /// </summary>
        void TriggerUpdates();

        #endregion





        #region Table And Contact Data
        IEnumerable<Engine.MAPITableWrapper> ContactTables { get; }
        /// <summary>
        /// The callback reports whether the search term was applied.
        /// </summary>
        void SetTableSearchTerm(Engine.MAPITableWrapper table,string search_term, Engine.MAPITableWrapperSearchTermDelegate callback);
        /// <summary>
        /// Asks for count contacts starting at first_index; each result is paired with its row
        /// index.
        /// </summary>
        void GetContactsFromTable(Engine.MAPITableWrapper table, int first_index, int count, Engine.MAPITableWrapperGetContactsDelegate callback);
        void Include(Engine.MAPITableWrapper table, MAPI33.ENTRYID entry_id);
        void Exclude(Engine.MAPITableWrapper table, MAPI33.ENTRYID entry_id);
        void NewContact(Engine.MAPITableWrapper table, Service.Events.NewContactAddedDelegate contact_added);

        #endregion

        #region Events
        event EventHandler<OutlookContactChangeEventArgs> OutlookContactChangedEvent;
        event EventHandler<OutlookCurrentUserChangedEventArgs> OutlookCurrentUserChangedEvent;
        #endregion
        #region Calendar Mining
        /// <summary>
        /// The time between calendar mining passes.
        /// </summary>
        TimeSpan MiningInterval { get; set; }
        void AddContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts);
        void AddContactForCalendarMining(MAPI33.ENTRYID contactid);
        void RemoveContactForCalendarMining(MAPI33.ENTRYID contactid);
        void RemoveContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts);
        /// <summary>
        /// Replaces the whole set of mined contacts, unlike the add and remove methods, which
        /// change it in part.
        /// </summary>
        void ReplaceContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts);
        IEnumerable<OutlookIntermediateContact> GetCalendarMiningContacts();
        IEnumerable<MAPI33.ENTRYID> GetPresenceEligableIDs();
        void ClearContactsForCalendarMining();
        #endregion
        /// <summary>
        /// Sets the running Outlook application instance the service will use.
        /// </summary>
        void SetOutlookApp(global::Microsoft.Office.Interop.Outlook._Application outlook_app);
        void ShowContact(MAPI33.ENTRYID entryid);
    }
}
