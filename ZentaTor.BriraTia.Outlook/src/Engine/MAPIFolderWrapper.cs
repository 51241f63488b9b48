/*
 * Represents one contacts folder on top of a MAPI contents table. It gives the base table wrapper
 * restrictions that keep only IPM.Contact items whose string filter properties are not all empty,
 * plus a prefix search over the store's search properties. It also keeps the entry ids of the
 * folder's known contacts and reports additions, removals and modifications through
 * ContactsChanged. Membership is tested first by list equality and then by asking the parent
 * store's MAPI session to compare ids, so two different encodings of one item still match. Some
 * change events are posted to the main thread dispatcher, while others are raised on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using MAPI33;
using MapiTypes = MAPI33.MapiTypes;
using MapiRestrictions = MAPI33.MapiRestrictions;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Outlook.Contacts.Events;
using ZentaTor.BriraTia.Outlook.Contacts;

using ZentaTor.BriraTia.Outlook.Engine.Events;

using ZentaTor.BriraTia.Outlook.Errors;



namespace ZentaTor.BriraTia.Outlook.Engine
{
	class MAPIFolderWrapper : MAPITableWrapper
	{
		#region Variables

		/// <summary>
		/// Entry ids of the contacts this folder currently knows. AddContacts suppresses the list's
		/// change notifications while it adds a batch.
		/// </summary>
		private MonitorableList<ENTRYID> _contacts = new MonitorableList<ENTRYID>();
		private ENTRYID _entryid;

        /// <summary>
        /// Supplies the filter and search tags, the name suffix and the MAPI session used for id
        /// comparison. It must be non-null for restrictions and membership tests; only
        /// _getFolderName allows it to be null.
        /// </summary>
        private OutlookMessageStoreWrapper _parentStore;

		private OOMFolderWrapperContactWorkRequestEvent _addContactWorkRequest;
		/// <summary>
		/// Called by _Modified with the stored id that matched a changed entry, together with this
		/// folder.
		/// </summary>
		private OOMFolderWrapperContactWorkRequestEvent _modifyContactWorkRequest;
		private OOMFolderWrapperWorkRequestEvent _deleteContactWorkRequest;

        private bool _canCreateContacts;
		#endregion


		#region Event(s)


		public event ContactChangeEvent ContactsChanged;
		#endregion


		#region Overrides and Overloads

        protected override bool _getCanCreateContacts()
        {
            return _canCreateContacts;
        }


        /// <summary>
        /// Example: a folder named Contacts in a store named Work shows as "Contacts (Work)";
        /// without a parent store the base name is used unchanged.
        /// </summary>
        protected override String _getFolderName()
        {
            if (_parentStore != null)
            {
                return String.Format("{0} ({1})", base._getFolderName(), _parentStore.StoreName);
            }
            else
            {
                return base._getFolderName();
            }
        }


        /// <summary>
        /// The Full and Basic restrictions differ only in which tag set the store returns for each
        /// category.
        /// </summary>
        protected override MapiRestrictions.Restriction _getFullUnfilteredRestriction()
        {
            return _getRestriction(OutlookMessageStoreWrapper.FilterTagCategory.Full);
        }

        protected override MapiRestrictions.Restriction _getBasicUnfilteredRestriction()
        {
            return _getRestriction(OutlookMessageStoreWrapper.FilterTagCategory.Basic);
        }

        /// <summary>
        /// Only PT_STRING8 and PT_UNICODE tags contribute; tags of other types are skipped.
        /// Example: for string tags A and B the result is And(Not(And(A == "", B == "")), class ==
        /// IPM.Contact), which drops contacts whose A and B are both empty. With no string tags,
        /// only the message class test remains.
        /// </summary>
        private MapiRestrictions.Restriction _getRestriction(OutlookMessageStoreWrapper.FilterTagCategory category)
        {
            MapiRestrictions.Compare isContact = new MapiRestrictions.Compare(Tags.PR_MESSAGE_CLASS, MapiRestrictions.Compare.TYPES.EQ, new MapiTypes.MapiString(Tags.PR_MESSAGE_CLASS, "IPM.Contact"));


            List<MapiRestrictions.Restriction> restrictions = new List<MapiRestrictions.Restriction>();
            Tags[] tags = _parentStore.GetStoreTags(category);
            MapiTypes.Value mapiValue;
            MapiRestrictions.Compare restriction;
            foreach (Tags tag in tags)
            {
                mapiValue = null;

                if (this._tagIsType(tag, TagTypes.PT_STRING8))
                {
                    mapiValue = new MapiTypes.MapiString(tag, "");
                }
                else if (this._tagIsType(tag, TagTypes.PT_UNICODE))
                {
                    mapiValue = new MapiTypes.MapiUnicode(tag, "");
                }

                if (mapiValue != null)
                {
                    restriction = new MapiRestrictions.Compare(tag, MapiRestrictions.Compare.TYPES.EQ, mapiValue);
                    restrictions.Add(restriction);
                }
            }

            if (restrictions.Count > 0)
            {
                MapiRestrictions.And listOfEmptyProperties = new MapiRestrictions.And(restrictions.ToArray());
                MapiRestrictions.Not isNotEmpty = new MapiRestrictions.Not(listOfEmptyProperties);

                MapiRestrictions.And isCorrectMessageClassAndNotEmpty = new MapiRestrictions.And(
                    new MapiRestrictions.Restriction[] { isNotEmpty, isContact });

                return isCorrectMessageClassAndNotEmpty;
            }
            else
            {
                return isContact;
            }
        }


        /// <summary>
        /// Null or empty search text is rejected with ArgumentException. Each string-typed search
        /// tag gets a PREFIX and LOOSE Content restriction, and these are joined by Or, so a
        /// contact matches when any search property starts with the text. Example: "ab" matches a
        /// value beginning "Ab" in any of those properties.
        /// </summary>
        protected override MapiRestrictions.Restriction _getSearchRestriction(String search_value)
        {
            if (String.IsNullOrEmpty(search_value))
            {
                throw new ArgumentException();
            }

            List<MapiRestrictions.Restriction> restrictions = new List<MapiRestrictions.Restriction>();
            Tags[] tags = _parentStore.GetStoreTags(OutlookMessageStoreWrapper.FilterTagCategory.Search);
            MapiTypes.Value mapiValue;
            MapiRestrictions.Content restriction;
            foreach (Tags tag in tags)
            {
                mapiValue = null;

                if (this._tagIsType(tag, TagTypes.PT_STRING8))
                {
                    mapiValue = new MapiTypes.MapiString(tag, search_value);
                }
                else if (this._tagIsType(tag, TagTypes.PT_UNICODE))
                {
                    mapiValue = new MapiTypes.MapiUnicode(tag, search_value);
                }


                if (mapiValue != null)
                {
                    restriction = new MapiRestrictions.Content(MapiRestrictions.Content.TYPES.PREFIX | MapiRestrictions.Content.TYPES.LOOSE, tag, mapiValue);
                    restrictions.Add(restriction);
                }
            }
            // When no search tag has a string type, this Or has no operands.
            return new MapiRestrictions.Or(restrictions.ToArray());
        }


        protected override ENTRYID _getEntryID()
        {
            return this._entryid;
        }
		#endregion
		
		
		#region Properties

		public OutlookMessageStoreWrapper ParentStore
		{
			get
			{
				return this._parentStore;
			}
		}
		#endregion
		
		
		#region Functions

		#region Add

		/// <summary>
		/// A contact whose id already matches a stored one is ignored. Otherwise its id is stored
		/// and an Added event for that contact alone is posted to the main thread.
		/// </summary>
		public void AddContact(OutlookIntermediateContact contact)
		{
			if (!this.ContainsContact(contact.EntryID))
			{
				this._contacts.Add(contact.EntryID);

                List<OutlookIntermediateContact> contacts = new List<OutlookIntermediateContact>();
				contacts.Add(contact);
				this.OnContactsChanged(contacts, OutlookContactChangeType.Added);
			}
		}


		/// <summary>
		/// Change notifications from the list are held back during the loop so the batch is
		/// reported once. The event is then raised synchronously with the whole input, including
		/// contacts that were already present, when there are subscribers.
		/// </summary>
		public void AddContacts(IEnumerable<OutlookIntermediateContact> contacts)
		{
			this._contacts.BeginSuppressingChanges();  // Don't count on the lock to prevent probs, it might deadlock with the worker thread
			foreach (OutlookIntermediateContact contact in contacts)
			{
				if (!this.ContainsContact(contact.EntryID))
				{
					this._contacts.Add(contact.EntryID);
				}
			}
			this._contacts.EndSuppressingChanges();
			if (this.ContactsChanged != null) this.ContactsChanged(contacts, OutlookContactChangeType.Added);
		}
		#endregion


        #region ContainsContact

		private Boolean ContainsContact(ENTRYID id)
		{
            ENTRYID matched_id;
            return (ContainsContact(id, out matched_id));
		}


        /// <summary>
        /// Stops at the first stored id that the session reports as the same item; comparisons that
        /// return an error count as no match. A miss costs one CompareEntryIDs call per stored id,
        /// so the cost grows with the number of contacts in the folder.
        /// </summary>
        private Boolean ContainsContact(ENTRYID id, out ENTRYID matched_id)
        { 
            // First check the simple case.
            if (this._contacts.Contains(id))
            {
                matched_id = id;
                return true;
            }
            Boolean is_match;
            Error error;
            // Next, actually compare the entry ids with OOM
            foreach (ENTRYID entry in _contacts)
            {
                is_match = false;
                error = this._parentStore.Session.CompareEntryIDs(id, entry, ref is_match);
                if (error == Error.eSuccess)
                {
                    if (is_match == true)
                    {
                        matched_id = entry;
                        return true;
                    }
                }
            }
            matched_id = null;
            return false;
        }
		#endregion


		#region Removal

		/// <summary>
		/// Only the contact's entry id is used; matching and event rules are those of the ENTRYID
		/// overload.
		/// </summary>
		public void RemoveContact(OutlookIntermediateContact contact)
		{
			this.RemoveContact(contact.EntryID);
		}


        /// <summary>
        /// The stored id that matches is the one removed and reported. The event is raised directly
        /// on the calling thread when there are subscribers.
        /// </summary>
        public void RemoveContact(ENTRYID entry_id)
		{
            // OOM sometimes provides deleted entry ids with the short term flag taken away, so use CompareEntryIDs.
            ENTRYID matched_id;
            if (this.ContainsContact(entry_id, out matched_id))
            {
                this._contacts.Remove(matched_id);

                List<OutlookIntermediateContact> contacts = new List<OutlookIntermediateContact>();
                contacts.Add(new OutlookIntermediateContact(matched_id));
                if (this.ContactsChanged != null) this.ContactsChanged(contacts, OutlookContactChangeType.Deleted);
            }
		}
		#endregion


		#region Update

		/// <summary>
		/// Changes nothing in the list; it only posts a Modified event for the given contacts to
		/// the main thread, even for contacts this folder does not hold.
		/// </summary>
		public void UpdateContacts(IEnumerable<OutlookIntermediateContact> contacts)
		{
		    this.OnContactsChanged(contacts, OutlookContactChangeType.Modified);
		}


        /// <summary>
        /// Reacts to a changed entry only when it matches a stored contact, passing the stored form
        /// of the id to the modify work request; unknown ids are ignored. The request delegate must
        /// be non-null by then.
        /// </summary>
        protected override void _Modified(ENTRYID entry_id)
        {
            ENTRYID matched_id;
            if (this.ContainsContact(entry_id, out matched_id))
            {
                this._modifyContactWorkRequest(matched_id, this);
            }
        }


		public void TagContactsBeforeUpdate()
		{
            // Keep this unimplemented, the AddressStore is no longer needed here.
		}
		#endregion


        /// <summary>
        /// Public membership test that uses the same two-stage match as the add and remove paths.
        /// </summary>
        public Boolean ContainsID(ENTRYID entryid)
        {
            return (this.ContainsContact(entryid));
        }


		public IEnumerable<OutlookIntermediateContact> GetTaggedContacts()
		{
            return null;
		}


		public void RemoveTaggedContacts()
		{
		}
		#endregion


		#region Events Handling

		/// <summary>
		/// Posts the event with BeginInvoke, so the caller does not wait and handlers run later on
		/// the dispatcher's thread. Subscribers are checked on the calling thread at posting time.
		/// </summary>
		private void OnContactsChanged(IEnumerable<OutlookIntermediateContact> contacts, OutlookContactChangeType ChangeType)
		{
			if (this.ContactsChanged != null)
			{

				this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
				{
					this.ContactsChanged(contacts, ChangeType);
				});
			}
		}
		#endregion


        #region Destructor

        protected override void DoDispose()
        {
        }
        #endregion


		#region Constructor(s)

        /// <summary>
        /// The contents table, folder name and dispatcher go to MAPITableWrapper; the work request
        /// delegates, store, folder id and creation flag are kept here.
        /// </summary>
        public MAPIFolderWrapper(OutlookMessageStoreWrapper parentStore, IMAPITable contents_table, ENTRYID entryid, String foldername, OOMFolderWrapperContactWorkRequestEvent addContactWorkRequest, OOMFolderWrapperContactWorkRequestEvent modifyContactWorkRequest, OOMFolderWrapperWorkRequestEvent deleteContactWorkRequest, Dispatcher main_thread_dispatcher, Boolean can_create_contacts)
            : base(contents_table, foldername, main_thread_dispatcher)
		{
            this._addContactWorkRequest = addContactWorkRequest;
            this._modifyContactWorkRequest = modifyContactWorkRequest;
            this._deleteContactWorkRequest = deleteContactWorkRequest;

            this._parentStore = parentStore;
            this._entryid = entryid;

            this._canCreateContacts = can_create_contacts;
		}
		#endregion
	}
}
