/*
 * Presents one MAPI contact table as a contact directory. Name, count and a stable identifier come
 * from the wrapped table, while searching, fetching, including and creating contacts are handed to
 * the parent service, mostly with callbacks. Fetched records become OutlookContact objects and are
 * reported under their key together with the search term that was in force when the request was
 * made. Table events become change and search-failure notifications, and changes to the
 * included-contacts list are mirrored into the service as Include or Exclude calls on the same
 * table.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using ZentaTor.BriraTia.Outlook.Engine;
using ZentaTor.BriraTia.Outlook.Contacts.Events;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Outlook.Service.Events;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.Outlook.Contacts.Types;
 
        namespace ZentaTor.BriraTia.Outlook.Contacts
{
    public class OutlookContactDirectory : ContactDirectoryBase
    {
        private MAPITableWrapper _table;
        private OutlookContactProvider _parentProvider;

        #region Implementations of ContactDirectoryBase
        /// <summary>
        /// The change notification fires only when the callback reports that the term was applied,
        /// so a rejected term leaves listeners undisturbed.
        /// </summary>
        protected override void NewSearchTerm(string new_search_term)
        {
            ParentService.SetTableSearchTerm(_table, new_search_term, delegate(bool search_term_applied)
            {
                if (search_term_applied)
                    OnChanged();
            });
        }

        public override string UniqueNonLocalizedName_NoSpaces
        {
            get
            {
                // Produces "Outlook_" followed by the MD5 of the table entry ID's string form,
                // encoded with the system default code page and written as 32 lowercase hex
                // digits, two per byte; the same table always gives the same 40-character name.
                StringBuilder sb = new StringBuilder();
                
                sb.Append("Outlook_");
                byte[] hash = MD5.Create().ComputeHash(Encoding.Default.GetBytes(_table.EntryID.ToString()));
                for (int i = 0; i < hash.Length; i++)
			    {
			        sb.Append(hash[i].ToString("x2"));
			    }
                
                return sb.ToString();
            }
        }

        public override string Name 
        { 
            get 
            { 
                return _table.FolderName; 
            } 
        }

        public override int Count 
        { 
            get 
            { 
                return _table.Count; 
            } 
        }

        /// <summary>
        /// Fetching a single contact is a one-row range fetch, so the result comes back through the
        /// same callback.
        /// </summary>
        public override void GetContactAt(int index)
        {
            GetContactsAt(index, 1);
        }
        public override void GetContactsAt(int index, int count)
        {
            // The term is captured now because the callback may run later; each response is tagged
            // with the term in force at request time, not at reply time.
            string search_term_now = SearchTerm;

            ParentService.GetContactsFromTable(_table, index, count, 
            delegate(IEnumerable<KeyValuePair<int, OutlookIntermediateContact>> contacts)
            {
                foreach (KeyValuePair<int, OutlookIntermediateContact> con in contacts)
                {
                    MAPI33.ENTRYID entry_id = con.Value.EntryID;

                    OutlookContact outlookContact = OutlookContact.FromOutlookIntermediateContact(
                        _parentProvider,
                        con.Value,
                        ParentService.IsPresenceEligible(entry_id),
                        ParentService.IsBeingMinedForPresence(entry_id));

                    OnGetContactAt_Response(con.Key, search_term_now, outlookContact);
                }
            }
            );
        }
        #endregion

        #region Implementations of _handle_*_
        private void _handleTableInvalidate(object sender, EventArgs e)
        {
            OnChanged();
        }

        /// <summary>
        /// Hides the base property and casts it to IOutlookService, the type the constructor passes
        /// to Constructor.
        /// </summary>
        protected IOutlookService ParentService { get { return (IOutlookService)base.ParentService; } }

        private void _handleIncludedContactsOperation(object sender, ListEventArgs<IContact> e)
        {
            // Any operation other than Added, such as a removal, is sent to the service as an
            // exclusion from this table.
            if (e.Operation == ListOperation.Added)
            {
                ParentService.Include(_table, MAPI33.ENTRYID.Create(e.Item.UniqueIdentifier));
            }
            else
            {
                ParentService.Exclude(_table, MAPI33.ENTRYID.Create(e.Item.UniqueIdentifier));
            }
        }

        protected override void _handleIncludedContactIdsLoaded(object sender, EventArgs e)
        {
            List<string> ids;

            // The ids are copied while the lock is held and the service is called after it is
            // released, so no service call runs under the lock.
            lock (IncludedContactIds)
            {
                ids = new List<string>(IncludedContactIds);
            }

            foreach (string id in ids)
            {
                ParentService.Include(_table, MAPI33.ENTRYID.Create(id));
            }
        }

        private void _handleTableBeMoreSpecific(object sender, SearchRestrictionFailedArgs e)
        {
            // Passes the failed search string on with a fixed localization key.
            OnSearchFailed(e.SearchString, "Outlook_Contact_directory_Too_many_contacts");
        }
        #endregion

        #region Directory editing
        public override bool CreatesContacts { get { return _table.CanCreateContacts; } }
        public override void CreateContact()
        {
            // Returns without doing anything when the table cannot create contacts.
            if (!CreatesContacts) return;

            ParentService.NewContact(_table, 
            delegate(OutlookIntermediateContact contact)
            {
                // Inside the service callback, the new contact is included in this directory and
                // the included list is saved immediately afterwards.
                base.Include(OutlookContact.FromOutlookIntermediateContact(            
                    _parentProvider,
                    contact,
                    ParentService.IsPresenceEligible(contact.EntryID),
                    ParentService.IsBeingMinedForPresence(contact.EntryID)));
                SaveIncludedContacts();
            });
        }
        /// <summary>
        /// A contact counts as editable here only if it reports itself editable and is included in
        /// this directory.
        /// </summary>
        public override bool EditsContact(IContact contact) { return contact.IsEditable && IsIncluded(contact); }
        /// <summary>
        /// The cast requires every editable, included contact to be an OutlookContact.
        /// </summary>
        public override void EditContact(IContact contact) { if (EditsContact(contact)) ParentService.ShowContact(((OutlookContact)contact).EntryID); }
        #endregion

        public OutlookContactDirectory(IOutlookService parent_service, OutlookContactProvider parent_provider, MAPITableWrapper table) : base()
        {
            // Only the table is checked for null; the parent service and provider are not checked
            // here.
            if (table == null)
                throw new ArgumentNullException();

            _table = table;
            // The table handlers and the included-contacts handler are subscribed before
            // Constructor(parent_service) runs.
            _table.OnInvalidate += _handleTableInvalidate;
            _table.BeMoreSpecific += _handleTableBeMoreSpecific;

            _parentProvider = parent_provider;

            this.IncludedContactsOperation += new EventHandler<ListEventArgs<IContact>>(_handleIncludedContactsOperation);

            Constructor(parent_service);
        }
    }
}
