/*
 * Adapts the Outlook service to the contact model. Initialize subscribes to the service's
 * contact-changed and current-user events, and Uninitialize undoes this. Contact change batches
 * remove, merge or create monitored contacts, update meeting presence entries and then raise
 * OnContactListUpdated. The root contact provider's prime list decides which contacts are
 * registered for calendar mining, both when the provider is assigned and when a contact's prime
 * status changes. Availability moves decide whether the contact directories exist and whether the
 * current user's presence entry on _myContact is created or cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Outlook.Engine;
using MAPI33;
using ZentaTor.BriraTia.Outlook.Contacts.Events;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using System.Threading;
using ZentaTor.BriraTia.Model.Error;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// Implementation of IContactProvider for Outlook.  Lives in the main UI thread.
    /// </summary>
    public class OutlookContactProvider : ContactProviderBase, IOutlookContactProvider
    {
        #region Public members
        public override ContactProviderType Type
        {
            get { return ContactProviderType.OUTLOOK; }
        }


        /// <summary>
        /// Unique identifier of the UnassociatedContact built in the constructor to represent the
        /// current Outlook user.
        /// </summary>
        private const string MyContactUniqueId = @"MyContact_Outlook";
        /// <summary>
        /// Assigned once in the constructor. Later code only adds or clears its entries, so
        /// handlers can use it without a null check after construction.
        /// </summary>
        private UnassociatedContact _myContact = null;

        public override IContact MyContact
        {
            get
            {
                return _myContact;
            }
        }

        private IRootContactProvider _rootContactProvider = null;
        /// <summary>
        /// Assigning a different provider moves the PrimeStatusChanged subscription and wipes the
        /// old provider's calendar-mining registrations before repopulating them from the new one.
        /// Assigning the same instance does nothing. Assigning null only unsubscribes and clears.
        /// </summary>
        public IRootContactProvider RootContactProvider
        {
            get
            {
                return _rootContactProvider;
            }
            set
            {
                if (_rootContactProvider != value)
                {
                    if (_rootContactProvider != null)
                    {
                        _rootContactProvider.PrimeStatusChanged -= _handlePrimeStatusChanged;
                        // Every registration is cleared because all of them were chosen by the
                        // outgoing provider's prime list.
                        ParentService.ClearContactsForCalendarMining();
                    }

                    _rootContactProvider = value;

                    if (_rootContactProvider != null)
                    {
                        // Subscribing before the refresh means prime changes from here on reach
                        // _handlePrimeStatusChanged. The refresh itself must run on the main
                        // thread, so from another thread it is queued with BeginInvoke and may
                        // finish after the setter returns.
                        _rootContactProvider.PrimeStatusChanged += _handlePrimeStatusChanged;

                        // Our initial startup: register any Prime contacts for calendar mining
                        if (Thread.CurrentThread != ParentService.MainThreadDispatcher.Thread)
                            ParentService.MainThreadDispatcher.BeginInvoke(new ThreadStart(_RefreshContactsForCalendarMining));
                        else
                            _RefreshContactsForCalendarMining();
                    }
                }
            }
        }

        public OutlookContactProvider(IOutlookService parent)
            : base(parent)
        {
            // Rejects a null service before _myContact is created, so a half-built provider never
            // exists.
            if (parent == null)
                throw new PhoneStarModelException("OutlookContactProvider: Instantiated with NULL service passed");

            _myContact = new UnassociatedContact(this, MyContactUniqueId);
        }

        /// <summary>
        /// Asks the service for every presence-eligible ENTRYID and registers each one whose string
        /// form the root provider reports as prime. It only adds registrations; stale ones are
        /// removed by the clear in the RootContactProvider setter. It needs _rootContactProvider to
        /// be non-null, which holds when the setter schedules it.
        /// </summary>
        private void _RefreshContactsForCalendarMining()
        {
            //get the list of all potential calendar eligable contacts
            IEnumerable<ENTRYID> ids = ParentService.GetPresenceEligableIDs();

            //Check each one to see if it's a prime contact
            foreach (ENTRYID id in ids)
            {
                if (_rootContactProvider.IsPrime(id.ToString()))
                {
                    ParentService.AddContactForCalendarMining(id);
                }
            }


        }
        
        /// <summary>
        /// If several presence entries exist, the last one in Entries wins. A contact being mined
        /// gets its meetings updated, or gets a new entry whose constructor is handed the contact.
        /// A contact not being mined loses its existing entry.
        /// </summary>
        private void _UpdateContactPresenceState(IContact contact, IOutlookPresence[] presence)
        {
            IOutlookPresenceContactEntry presence_entry = null;
            OutlookContact oc = contact as OutlookContact;
            
            // The contact must be an OutlookContact, because the as-cast result is used directly.
            foreach (IContactEntry entry in oc.Entries)
            {
                if (entry is IOutlookPresenceContactEntry)
                    presence_entry = entry as IOutlookPresenceContactEntry;
            }

            // Mining status is looked up by the contact's ENTRYID, the same key used by
            // AddContactForCalendarMining.
            if (ParentService.IsBeingMinedForPresence(oc.EntryID))
            {
                if (presence_entry == null)
                    presence_entry = new OutlookPresenceContactEntry((OutlookContact)contact, presence);
                else
                    presence_entry.Meetings = presence;

            }
            else
            {
                // check the entry in the contact
                if (presence_entry != null)
                {
                    UnassociatedContact c = contact as UnassociatedContact;
                    
                    c.Entries.Remove(presence_entry);
                }

            }

        }

        /// <summary>
        /// The base is initialized first. TriggerUpdates is called last, after both handlers are
        /// attached, so any change events it raises reach them.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            ParentService.OutlookCurrentUserChangedEvent += new EventHandler<Events.OutlookCurrentUserChangedEventArgs>(_OutlookCurrentUserChangedHandler);
            ParentService.OutlookContactChangedEvent += new EventHandler<Events.OutlookContactChangeEventArgs>(_OutlookContactChangedHandler);

            ParentService.TriggerUpdates();
        }

       
        /// <summary>
        /// Runs in roughly the reverse order of Initialize: the user's entries are cleared and the
        /// handlers detached before the monitored contacts are emptied and the base is torn down.
        /// </summary>
        public override void Uninitialize()
        {
            _myContact.Entries.Clear();

            ParentService.OutlookContactChangedEvent -= _OutlookContactChangedHandler;
            ParentService.OutlookCurrentUserChangedEvent -= _OutlookCurrentUserChangedHandler;

            MonitoredContacts.Clear();
            
            base.Uninitialize();
        }

        /// <summary>
        /// Registers OutlookContact and five Outlook entry types so saved contact lists containing
        /// them can be read back.
        /// </summary>
        public override void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory)
        {
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookContact));
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookEmailContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookPhoneContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookSMSContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookPresenceContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(OutlookServicePresenceContactEntry));
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Narrows the base service with an as-cast, so it yields null if the base holds a service
        /// that is not an IOutlookService.
        /// </summary>
        protected IOutlookService ParentService
        {
            get
            {
                return base.ParentService as IOutlookService;
            }
        }
        
        /// <summary>
        /// Handles a service availability updated event.  Updates the status of the service presence entries,
        /// creates the current user's presence entry when becoming present and rebuilds the contact directories.
        /// </summary>
        protected override void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status)
        {
            // update status in all embedded service presence entries
            // (status has nothing to do with which user we are )
            foreach (IContactEntry entry in _myContact.Entries)
            {
                // Status is copied to every service presence entry, whichever availability move is
                // happening.
                if (entry is IOutlookServicePresenceContactEntry)
                {
                    (entry as IOutlookServicePresenceContactEntry).Status =  ParentService.Status;
                }

            }
            

            // Only the Available to Unavailable move clears the user's entries and the contact list.
            // Other moves away from Available only clear the directories below.
            if (old_status == ServiceAvailabilityStatus.Available &&
                new_status == ServiceAvailabilityStatus.Unavailable)
            {
                // we left
                _myContact.Entries.Clear();
                
                // The contact list is emptied here, and because the new status is not Available
                // the directories are also cleared below.
                base.Contacts.Clear();

            }
            else if (old_status == ServiceAvailabilityStatus.Unavailable &&
                     new_status == ServiceAvailabilityStatus.Available)
            {
                // we are present, add the current user's presence entry
                OutlookIntermediateContact currentUser;
                // GetCurrentUser can yield null, in which case no presence entry is created. The
                // new entry is not kept in a variable; it is handed _myContact in its constructor.
                ParentService.GetCurrentUser(out currentUser);
                if (currentUser != null)
                    new OutlookServicePresenceContactEntry(_myContact, currentUser.Presence);

            }

            // Directories exist only while the service is Available; every other state empties them.
            if (new_status == ServiceAvailabilityStatus.Available)
                UpdateContactDirectories();
            else
                ContactDirectories.Clear();
        }

        /// <summary>
        /// Update the ContactDirectories from ParentService.ContactTables
        /// </summary>
        private void UpdateContactDirectories()
        {
            // Directories are rebuilt from scratch, one per table. For example, three entries in
            // ContactTables give exactly three directories and drop any earlier ones.
            ContactDirectories.Clear();

            // create contact directories for each top level table and add them to list
            OutlookContactDirectory cd;
            foreach (MAPITableWrapper table in ParentService.ContactTables)
            {
                cd = new OutlookContactDirectory(ParentService, this, table);
                ContactDirectories.Add(cd);               
            }
        }
        
        /// <summary>
        /// Handles the service API state change event.
        /// </summary>
        protected override void ParentService_ServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
        {
            // Mirrors the availability handler by pushing the service's current APIState into each
            // service presence entry of _myContact.
            foreach (IContactEntry entry in _myContact.Entries)
            {
                if (entry is IOutlookServicePresenceContactEntry)
                {
                    (entry as IOutlookServicePresenceContactEntry).APIState =  ParentService.APIState;
                }

            }
        }

        #endregion

        #region Private members

        object _lock = new object();

        /// <summary>
        /// Handles the contact provider's contact changed event.
        /// </summary>
        private void _OutlookContactChangedHandler(object sender, Events.OutlookContactChangeEventArgs e)
        {
            // A null event argument is ignored without logging.
            if (e == null)
                return;

            
            // An exception from any contact aborts the rest of the batch and is only logged.
            // OnContactListUpdated is then not raised for that batch.
            try
            {
                switch (e.ChangeType)
                {
                    case OutlookContactChangeType.Deleted:

                        // remove the contacts from our list
                        foreach (OutlookIntermediateContact contact in e.Contacts)
                        {
                            // Contacts are looked up by the ENTRYID's string form, the same key
                            // the prime checks use.
                            IContact toRemove = GetContactByUniqueID(contact.EntryID.ToString());
                            MonitoredContacts.Remove(toRemove);
                        }

                        // Raised once per batch, after all removals.
                        OnContactListUpdated();
                        break;
                    case OutlookContactChangeType.Added:
                    case OutlookContactChangeType.Modified:

                        foreach (OutlookIntermediateContact contact in e.Contacts)
                        {
                            ENTRYID id = contact.EntryID;


                            // A known contact that is not an OutlookContact makes this cast throw,
                            // which the outer catch logs.
                            OutlookContact knownContact = (OutlookContact)GetContactByUniqueID(id.ToString());

                            if (knownContact != null)
                            {
                                // The existing contact is merged in place, and the current mining
                                // flag tells it whether to keep a presence entry.
                                knownContact.UpdateFromOutlookIntermediateContact(contact, ParentService.IsBeingMinedForPresence(id));
                                //NOTE: the following should never happen since we have replaced all contact additions as new contacts
                                // will just call UpdateContactFromOutlookIntermediateContact on the existing contact...
                                if (e.ChangeType == OutlookContactChangeType.Added)
                                    InTouchApplicationLog.WriteCriticalEntry(
                                        "OutlookContactChanged Added a contact already in the OutlookContactProvider \"" + knownContact.Name.DisplayName +
                                            "\"\n with UID \"" + knownContact.UniqueIdentifier + " (merging the contact instead)",
                                        LogDetailLevel.LOW, InTouchLogCategory.Outlook, InTouchEventIdOperation.OUTLOOK_CONTACT_PROVIDER,
                                        System.Diagnostics.EventLogEntryType.Warning);
                            }
                            else
                            {
                                // A new contact is built with both the eligibility flag and the
                                // mining flag. It is kept only if IsIncludedInContactDirectories
                                // accepts it; otherwise it is dropped without being monitored.
                                IContact c;
                                //create a new contact
                                c = OutlookContact.FromOutlookIntermediateContact(this, contact, ParentService.IsPresenceEligible(id), ParentService.IsBeingMinedForPresence(id));
                                
                                //add it to our list of contacts
                                if (IsIncludedInContactDirectories(c))
                                {
                                    try
                                    {
                                        // The inner try lets one failed Add be logged while the
                                        // loop continues with the next contact. Mining
                                        // registration below still runs for the failed contact.
                                        MonitoredContacts.Add(c);
                                        

                                    }
                                    catch (Exception x)
                                    {
                                        InTouchApplicationLog.WriteCriticalEntry("_OutlookContactChangedHandler failed to add contact \"" + c.Name.DisplayName +
                                            "\"\n with UID \"" + c.UniqueIdentifier + "\"\n because: " + x,
                                        LogDetailLevel.LOW, InTouchLogCategory.Outlook, InTouchEventIdOperation.OUTLOOK_CONTACT_PROVIDER, System.Diagnostics.EventLogEntryType.Error);
                                    }
                                    // Registration needs both conditions: the contact must be
                                    // presence-eligible and prime. _isPrime returns false while no
                                    // root provider is set.
                                    if (ParentService.IsPresenceEligible(id) && _isPrime(contact) )
                                        ParentService.AddContactForCalendarMining(id);
                                }

                            }
                        }

                        // Raised once after the whole Added or Modified batch.
                        OnContactListUpdated();
                        break;

                    // Presence updates change only entries on existing contacts, so no
                    // list-updated event is raised.
                    case OutlookContactChangeType.PresenceUpdate:

                        foreach (OutlookIntermediateContact contact in e.Contacts)
                        {
                            // The result is passed on even when the lookup fails.
                            // _UpdateContactPresenceState expects an OutlookContact.
                            IOutlookContact c = (IOutlookContact)GetContactByUniqueID(contact.EntryID.ToString());

                            _UpdateContactPresenceState(c, contact.Presence);
                        }


                        break;
                }

            }
            catch (Exception x)
            {
                InTouchApplicationLog.WriteCriticalEntry("Exception in _OutlookContactChangedHandler: " + x,
                             LogDetailLevel.LOW, InTouchLogCategory.Outlook, InTouchEventIdOperation.OUTLOOK_CONTACT_PROVIDER, System.Diagnostics.EventLogEntryType.Error);

            }


        }

        /// <summary>
        /// With no root provider assigned, every contact counts as not prime.
        /// </summary>
        private bool _isPrime(OutlookIntermediateContact current)
        {
            return _rootContactProvider != null && _rootContactProvider.IsPrime(current.EntryID.ToString());
        }

        /// <summary>
        /// Handles a change in the current Outlook user (mainly for presence and despite the fact
        /// that major events can auto-change our presence during a meeting, we will sync to the users
        /// presence changes via this handler).
        /// </summary>
        private void _OutlookCurrentUserChangedHandler(object sender, Events.OutlookCurrentUserChangedEventArgs e)
        {
            
            // Meetings are pushed into every existing service presence entry. A new entry is
            // created only when none exists and a current user is supplied. A null CurrentUser
            // changes nothing.
            bool found = false;
            foreach (IContactEntry entry in _myContact.Entries)
            {
                if (entry is IOutlookServicePresenceContactEntry && e.CurrentUser != null)
                {
                    (entry as IOutlookServicePresenceContactEntry).Meetings = e.CurrentUser.Presence;
                    found = true;
                }

            }

            if (!found && e.CurrentUser != null)
            {
                new OutlookServicePresenceContactEntry(_myContact, e.CurrentUser.Presence);
            }


        }

        /// <summary>
        /// Unknown identifiers and contacts that are not OutlookContacts are ignored. Otherwise the
        /// contact's mining registration is added or removed by EntryID, matching the prime flag.
        /// </summary>
        private void _handlePrimeStatusChanged(IRootContactProvider Sender, String AUniqueIdentifier, Boolean IsPrime)
        {
            OutlookContact oc = GetContactByUniqueID(AUniqueIdentifier) as OutlookContact;

            if (oc != null)
            {
                if (IsPrime)
                {
                    ParentService.AddContactForCalendarMining(oc.EntryID);
                }
                else
                {
                    ParentService.RemoveContactForCalendarMining(oc.EntryID);
                }
            }
        }
        #endregion
    }
}
