using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Direcotry made up of a pool of contacts, with possible subsetting
    /// via <see cref="IContactDirectory.Include"/>, <see cref="IContactDirectory.Exclude"/> and <see cref="IContactDirectory.SearchTerm"/>
    /// </summary>
    /// <remarks>
    /// <para>Notes:</para>
    /// <list type="bullet">
    ///   <item>calls to <see cref="GetContactAt"/> will be asynchronously answered via a dispatcher both so that calls are not blocking, and
    ///         so that if the calling code is in the UI thread, then the callback will also be in the UI thread</item>
    /// </list>
    /// </remarks>
    public abstract class SinglePoolContactDirectory : ContactDirectoryBase, IContactDirectory
    {
        /// <summary>
        /// Pool keyed by sort key. Every Add or Remove here raises Changed, which keeps the
        /// unique-id map and the search cache in step.
        /// </summary>
        private MonitorableSortedList<string, IContact> _contactPool;
        private KeyValueCollectionAdapter<string, IContact> _contactPoolAdapter;
        /// <summary>
        /// Mirror of the pool keyed by unique identifier. A duplicate identifier on Add throws from
        /// Dictionary.Add.
        /// </summary>
        private Dictionary<string, IContact> _contactsInPoolByUniqueId;


        /// <summary>
        /// Null until the first search term is set. While a term is set, it holds only the pool
        /// entries whose contact contains that term.
        /// </summary>
        private SortedList<string, IContact> _searchResults; // list of sort keys matching

        #region Handle outstanding IContactDirectory callback calls
        // This is to handle the case where the app calls <see cref="GetContactAt"/> multiple times without the UI message loop realising
        // -- we don't want to handle any changes before the GetContactAt response, even if we queue everything up next to the
        // UI message loop && interpret indices relative to how they were at the time GetContactAt was called
        private class ContactResponse
        {
            public int Index;
            public string SearchTerm;
            public IContact Contact;
            public ContactResponse(int index, string search_term, IContact contact)
            {
                Index = index;
                Contact = contact;
                SearchTerm = search_term;
            }
        }
        /// <summary>
        /// Requests made before the dispatcher runs are held here in order. The first request
        /// starts one dispatcher pass, and that pass drains them all.
        /// </summary>
        private List<ContactResponse> _queuedResponses;
        #endregion

        public SinglePoolContactDirectory(IThirdPartyService parent_service)
            : base(parent_service)
        {
            _contactPool = new MonitorableSortedList<string, IContact>();
            _contactPool.Changed += (_contactPool_Changed);
            // The adapter lets callers add a bare IContact. The pool key is taken from the
            // contact's current sort key.
            _contactPoolAdapter = new KeyValueCollectionAdapter<string, IContact>(_contactPool, item => item.ProviderFunctions.SortKey);

            _contactsInPoolByUniqueId = new Dictionary<string, IContact>();

            _queuedResponses = new List<ContactResponse>();
            // Changes to the include or exclude sets are forwarded as display changes, but only
            // for contacts that are in the pool.
            IncludedContactsOperation += _IncludedContactsOperation;
        }


        #region Monitor changed events from contained collection, before rebroadcasting
        private int _changedEvent_SuppressionDepth = 0;
        private bool _changesOccurred = false;


        protected void _BeginSuppressingChangedEvent()
        {
            _changedEvent_SuppressionDepth++;
        }

        /// <summary>
        /// Returns true only when the outermost End is reached and a change was held back
        /// meanwhile. The caller must then raise the event itself, because nothing is re-raised
        /// here.
        /// </summary>
        protected bool _EndSuppressingChangedEvent()
        {
            bool changes_occcured = false;
            if (_changedEvent_SuppressionDepth > 0)
            {
                _changedEvent_SuppressionDepth--;
                if (_changedEvent_SuppressionDepth == 0 && _changesOccurred)
                {
                    _changesOccurred = false;
                    changes_occcured = true;
                }
            }
            else
            {
                // An unmatched End would drive the depth below zero, so it fails at once instead.
                throw new ApplicationException("SinglePoolContactDirectory._EndSuppressingChangedEvent() called without matching _BeginSuppressingChangedEvent()");
            }
            return changes_occcured;
        }

        protected override void OnChanged()
        {
            // While suppressed, the change is only recorded, and _EndSuppressingChangedEvent
            // reports it to the caller.
            if (_changedEvent_SuppressionDepth == 0)
            {
                base.OnChanged();
            }
            else
            {
                _changesOccurred = true;
            }
        }
        #endregion


        #region Specific event to reflect changes to IncludedContacts state
        // this is for when include/exclude conditions change, specifically, or when search results are recalculated
        // to give contact-level flexibility for UI updates
        private int _contactsToDisplayChangedEvent_SuppressionDepth = 0;
        private bool _contactsToDisplayChangesOccurred = false;

        protected void _BeginSuppressingDisplayChangesEvent()
        {
            _contactsToDisplayChangedEvent_SuppressionDepth++;
        }

        /// <summary>
        /// Works like _EndSuppressingChangedEvent: it returns true only at depth zero when display
        /// changes were held back.
        /// </summary>
        protected bool _EndSuppressingDisplayChangesEvent()
        {
            bool changes_occcured = false;
            if (_contactsToDisplayChangedEvent_SuppressionDepth > 0)
            { 
                _contactsToDisplayChangedEvent_SuppressionDepth--;
                if (_contactsToDisplayChangedEvent_SuppressionDepth == 0 && _contactsToDisplayChangesOccurred)
                {
                    _contactsToDisplayChangesOccurred = false;
                    changes_occcured = true;
                }
            }
            else
            {
                throw new ApplicationException("SinglePoolContactDirectory._EndSuppressingDisplayChangesEvent() called without matching _BeginSuppressingDisplayChangesEvent()");
            }
            return changes_occcured;
        }

        public event EventHandler<ListEventArgs<IContact>> ContactsToDisplayChanged;

        private void _OnContactsToDisplayChanged(IContact AListItem, ListOperation AOperation)
        {
            if (_contactsToDisplayChangedEvent_SuppressionDepth == 0)
            {
                if (ContactsToDisplayChanged != null)
                {
                    ContactsToDisplayChanged(this, new ListEventArgs<IContact>(AListItem, AOperation));
                }
            }
            else
            {
                _contactsToDisplayChangesOccurred = true;
            }
        }
        #endregion

        #region Pool Changes
        /// <summary>
        /// A sorted list cannot re-key an entry in place. The contact is removed under its old key
        /// and added again under its new one, and display events stay suppressed so the move shows
        /// as no add or remove.
        /// </summary>
        private void _contact_SortKeyChanged(object sender, System.EventArgs e)
        {
            IContact contact = sender as IContact;
            if (contact != null)
            {
                _BeginSuppressingDisplayChangesEvent();
                try
                {
                    int removals = 0;
                    // We need to remove the old item (with the old sort key) & readd it to handle sort key changing
                    // sync changes with included list so that replacement by remove/add is easy...
                    _BeginSuppressingChangedEvent();
                    try
                    {
                        // The scan matches on unique identifier because the stored key is the old
                        // sort key, so a lookup by the new key would miss.
                        for (int ix = _contactPool.InternalSortedList.Count - 1; ix >= 0; ix--) // going backwards in case other unique identifiers somehow still exist
                        {
                            if (_contactPool.InternalSortedList.Values[ix].UniqueIdentifier == contact.UniqueIdentifier)
                            {
                                _contactPool.Remove(new KeyValuePair<string, IContact>(_contactPool.InternalSortedList.Keys[ix], _contactPool.InternalSortedList.Values[ix]));

                                removals++;
                                // Only the first match from the end is removed. Re-adding is
                                // skipped when the contact was not in the pool.
                                break;
                            }
                        }
                    }
                    finally
                    {
                        // The pool-changed event held back during the removal is not re-raised
                        // here. The re-add below raises its own.
                        _EndSuppressingChangedEvent();
                    }
                    if (removals > 0)
                    {
                        ContactPool.Add(contact);
                    }
                }
                finally
                {
                    _EndSuppressingDisplayChangesEvent();
                }
            }
        }

        // track map of unique ids directly to contact entries
        // track pool of unique identifiers -> only update if it exists in the pool, and a map of unique identifiers -> search indices
        private void _contactPool_Changed(object sender, ListEventArgs<KeyValuePair<string, IContact>> e)
        {
            if (e.Operation == ListOperation.Added)
            {
                // Dictionary.Add throws if a contact with the same unique identifier is already
                // pooled, so duplicates must be merged with MergeContactIntoPool.
                _contactsInPoolByUniqueId.Add(e.Item.Value.UniqueIdentifier, e.Item.Value);

                // track if the contact changes sortkey, so that can internallt move it -> note that this will interact with <see cref="ListOperation.Replace"/>
                e.Item.Value.ProviderFunctions.SortKeyChanged += (_contact_SortKeyChanged);
            }
            else if (e.Operation == ListOperation.Removed)
            {
                _contactsInPoolByUniqueId.Remove(e.Item.Value.UniqueIdentifier);

                e.Item.Value.ProviderFunctions.SortKeyChanged -= (_contact_SortKeyChanged);
            }


            // With an active search, only changes to matching contacts are reported. With no
            // search, every pool change is reported.
            if (!string.IsNullOrEmpty(this.SearchTerm) && _searchResults != null)
            {
                // The cache key is the pool key, which is the sort key at insert time, so Add and
                // Remove line up.
                if (e.Item.Value.ContainsSubstring(SearchTerm))
                {
                    // update cache
                    if (e.Operation == ListOperation.Added)
                    {
                        _searchResults.Add(e.Item.Key, e.Item.Value);
                    }
                    else if (e.Operation == ListOperation.Removed)
                    {
                        _searchResults.Remove(e.Item.Key);
                    }
                    OnChanged();
                }
            }
            else
            {
                OnChanged();
            }

            
            // IsIncluded is checked after the pool update, so both adds and removes of included
            // contacts reach the display event.
            if (IsIncluded(e.Item.Value))
            {
                _OnContactsToDisplayChanged(e.Item.Value, e.Operation);
            }
        }

        private void _IncludedContactsOperation(object sender, ListEventArgs<IContact> e)
        {
            if (GetPoolContactByUniqueID(e.Item.UniqueIdentifier) != null)
            {
                _OnContactsToDisplayChanged(e.Item, e.Operation);
            }
        }



        /// <summary>
        /// Override to be sure that linear search results are recalculated <see cref="ContactDirectoryBase.SearchTerm"/> changes
        /// </summary>
        /// <param name="new_search_term"></param>
        protected override void NewSearchTerm(string new_search_term)
        {
            // After a term is cleared, the cache is left empty rather than null. Count and
            // GetContactAt then fall back to the pool.
            if (_searchResults == null)
            {
                _searchResults = new SortedList<string, IContact>();
            }
            else
            {
                _searchResults.Clear();
            }
            if (!string.IsNullOrEmpty(new_search_term))
            {
                // populate cache
                foreach (KeyValuePair<string, IContact> item in _contactPool)
                {
                    // Rebuilt with a full linear scan of the pool on every term change.
                    if (item.Value.ContainsSubstring(new_search_term))
                    {
                        _searchResults.Add(item.Key, item.Value);
                    }
                }
            }
            OnChanged(); // could be move up in method, for the case where performing a new search
        }


        // how do we create ordered sets, or at least maintain order while there are includes/excludes
        public override int Count
        {
            get
            {
                // Count follows the same source GetContactAt indexes into, so an index below Count
                // is valid for both.
                if (string.IsNullOrEmpty(SearchTerm))
                {
                    return this.ContactPool.Count;
                }
                else
                {
                    return _searchResults.Count;
                }
            }
        }

        /// <summary>
        /// get a contact by index from the current (searched/filtered) contact collection in this directory
        /// </summary>
        /// <remarks>
        /// Multiple calls to this method are queued so that only the response to most recent request is ever given
        /// </remarks>
        /// <param name="index"></param>
        public override void GetContactAt(int index)
        {
            // A dispatcher pass is started only when the queue is empty. Later calls before it
            // runs just append, so one pass answers all of them in call order.
            bool start_dispatcher = (_queuedResponses.Count == 0);
            if (String.IsNullOrEmpty(this.SearchTerm))
            {
                // The contact is resolved now, at call time, so later pool changes cannot shift
                // which contact an index refers to. An index out of range throws here,
                // synchronously.
                _queuedResponses.Add(new ContactResponse(index, SearchTerm, _contactPool.InternalSortedList.Values[index]));
            }
            else
            {
                _queuedResponses.Add(new ContactResponse(index, SearchTerm, _searchResults.Values[index]));
            }

            if (start_dispatcher)
            {
                // Answered through the main-thread dispatcher, so callbacks run on the UI thread
                // and the caller never blocks.
                ParentService.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                {
                    while (_queuedResponses.Count > 0)
                    {
                        ContactResponse cr = _queuedResponses[0];
                        _queuedResponses.RemoveAt(0);
                        OnGetContactAt_Response(cr.Index, cr.SearchTerm, cr.Contact);
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// direct access to contact pool, whether filtered (searched or include/excluded) or not
        /// </summary>
        public ICollection<IContact> ContactPool
        {
            get
            {
                return _contactPoolAdapter;
            }
        }


        public IContact GetPoolContactByUniqueID(string uniqueId)
        {
            IContact result = null;
            IContact possible_match;
            if (_contactsInPoolByUniqueId.TryGetValue(uniqueId, out possible_match))
            {
                result = possible_match;
            }
            return result;
        }

        /// <summary>
        /// Adds a new contact, or copies the incoming data into the pooled contact with the same
        /// unique identifier. The pooled instance is kept, so existing references stay valid.
        /// </summary>
        public void MergeContactIntoPool(IContact contact)
        {
            IContact old_contact = GetPoolContactByUniqueID(contact.UniqueIdentifier);
            if (old_contact == null)
            {
                ContactPool.Add(contact);
            }
            else
            {
                old_contact.ProviderFunctions.AssignFrom(contact);
            }
        }

        /// <summary>
        /// A null list does nothing. With ARemoveUnlistedContacts set, pooled contacts whose
        /// identifier is not in the new list are removed.
        /// </summary>
        public void MergeContactsIntoPool(IEnumerable<IContact> ANewContactList, bool AUpdateAlreadyExistingContacts,
            bool ARemoveUnlistedContacts)
        {
            if (ANewContactList != null)
            {
                // Snapshot of the current pool. Each listed contact is struck out of it, so what
                // remains is unlisted.
                var list_copy = new HashSet<IContact>(ContactPool);
                IContact already_exists;
                foreach (var contact in ANewContactList)
                {
                    already_exists = GetPoolContactByUniqueID(contact.UniqueIdentifier);
                    if (already_exists == null)
                    {
                        ContactPool.Add(contact);
                    }
                    else
                    {
                        if (AUpdateAlreadyExistingContacts)
                        {
                            already_exists.ProviderFunctions.AssignFrom(contact);
                        }
                        list_copy.Remove(already_exists);
                    }
                }
                if (ARemoveUnlistedContacts)
                {
                    // The loop walks backwards so that removals do not shift the indices still to
                    // visit.
                    for (int index = _contactPool.InternalSortedList.Count - 1; index >= 0; index--)
                    {
                        var contact = _contactPool.InternalSortedList.Values[index];
                        if (list_copy.Contains(contact))
                        {
                            ContactPool.Remove(contact);
                        }
                    }

                }
            }
        }

    }
}
