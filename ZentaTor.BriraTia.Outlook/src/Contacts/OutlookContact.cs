/*
 * Builds the model's contact from an intermediate contact record and adds company name, job title,
 * the MAPI entry ID and an editable flag. FromOutlookIntermediateContact creates a new contact and
 * hangs one entry on it for each email, phone and SMS value, plus a presence entry when asked.
 * UpdateFromOutlookIntermediateContact overwrites an existing contact in place, rebuilds all its
 * entries and then raises the change notification. Search and equality extend the base behaviour
 * with the two extra text fields.
 */
using System;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Types;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    public class OutlookContact : UnassociatedContact, IOutlookContact
    {
        private string _companyName;
        private string _jobTitle;
        private MAPI33.ENTRYID _entryid;
        private bool _editable;

        public string CompanyName { get { return _companyName; } set { _companyName = value; } }
        public string JobTitle { get { return _jobTitle; } set { _jobTitle = value; } }
        public MAPI33.ENTRYID EntryID { get { return _entryid; } }

        /// <summary>
        /// Company name and job title are matched case-insensitively first, and the base search
        /// runs only when neither matches; both fields must be non-null strings, which the
        /// parameterless constructor provides as empty strings.
        /// </summary>
        public override bool ContainsSubstring(string ASearchString)
        {
            string search = ASearchString.ToLowerInvariant();

            if (_companyName.ToLowerInvariant().Contains(search) || _jobTitle.ToLowerInvariant().Contains(search))
            {
                return true;
            }
            else
            {
                return base.ContainsSubstring(ASearchString);
            }
        }
        public override bool IsEditable
        {
            get { return _editable; }
        }
        
        /// <summary>
        /// Equal only when the base comparison succeeds and the other object is also an
        /// OutlookContact with the same company name and job title.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool r = base.Equals(obj);

            if (r)
            {
                OutlookContact self = obj as OutlookContact;

                if (self == null)
                    return false;

                r =
                    (CompanyName == self.CompanyName) &&
                    (JobTitle == self.JobTitle);
            }

            return r;
        }

        /// <summary>
        /// Equality only adds conditions on top of the base comparison, so the base hash alone
        /// still gives equal contacts equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A null entry ID gives the base an empty identifier; otherwise the base identifier is the
        /// entry ID's string form.
        /// </summary>
        public OutlookContact(MAPI33.ENTRYID entry_id, IContactProvider contactProvider, string company, string jobTitle, bool editable)
            : base(contactProvider, entry_id == null ? "" : entry_id.ToString())
        {
            _entryid = entry_id;

            _companyName = company;
            _jobTitle = jobTitle;
            _editable = editable;
        }

        public OutlookContact() : this(null, null, string.Empty, string.Empty, false) 
        { }

        public static OutlookContact FromOutlookIntermediateContact(OutlookContactProvider provider, OutlookIntermediateContact outlookContact, bool is_presence_eligable, bool is_being_mined_for_presence)
        {
            OutlookContact c = new OutlookContact(
                outlookContact.EntryID, 
                provider, 
                outlookContact.COMPANY_NAME, 
                outlookContact.TITLE,
                outlookContact.Editable);

            c.Name.FirstName = outlookContact.GIVEN_NAME;
            c.Name.Surname = outlookContact.SURNAME;
            c.Name.Alias = outlookContact.DISPLAY_NAME;

            foreach (OutlookEmailType type in outlookContact.EmailAddresses.Keys)
            {
                // The entry is not kept here; c is handed to its constructor as the parent
                // contact, which passes it on to Constructor.
                new OutlookEmailContactEntry(c, outlookContact.EmailAddresses[type], type);
            }
            foreach (OutlookPhoneType type in outlookContact.PhoneNumbers.Keys)
            {
                new OutlookPhoneContactEntry(c, outlookContact.PhoneNumbers[type], type);
            }
            foreach (OutlookSMSType type in outlookContact.SMSPhoneNumbers.Keys)
            {
                new OutlookSMSContactEntry(c, outlookContact.SMSPhoneNumbers[type], type);
            }
            // A presence entry is added only when the contact is both presence-eligible and being
            // mined for presence.
            if (is_presence_eligable)
            {
                if (is_being_mined_for_presence)
                {
                    new OutlookPresenceContactEntry(c);
                }
            }

            return c;
        }

        public void UpdateFromOutlookIntermediateContact(OutlookIntermediateContact outlookContact, bool is_being_mined_for_presence)
        {
            Name.FirstName = outlookContact.GIVEN_NAME;
            Name.Surname = outlookContact.SURNAME;
            Name.Alias = outlookContact.DISPLAY_NAME;

            CompanyName = outlookContact.COMPANY_NAME;
            JobTitle = outlookContact.TITLE;
            _editable = outlookContact.Editable;

            // Old entries are cleared first so that entries from the previous data do not sit
            // alongside the rebuilt ones.
            Entries.Clear();

            foreach (OutlookEmailType type in outlookContact.EmailAddresses.Keys)
            {
                new OutlookEmailContactEntry(this, outlookContact.EmailAddresses[type], type);
            }
            foreach (OutlookPhoneType type in outlookContact.PhoneNumbers.Keys)
            {
                new OutlookPhoneContactEntry(this, outlookContact.PhoneNumbers[type], type);
            }
            foreach (OutlookSMSType type in outlookContact.SMSPhoneNumbers.Keys)
            {
                new OutlookSMSContactEntry(this, outlookContact.SMSPhoneNumbers[type], type);
            }
            // This path checks only the mining flag and does not look at presence eligibility.
            if (is_being_mined_for_presence)
            {
                new OutlookPresenceContactEntry(this);
            }
            
            // Raised once, after every field and entry has been replaced, so listeners see the
            // finished state.
            OnChanged();
        }
    }
}
