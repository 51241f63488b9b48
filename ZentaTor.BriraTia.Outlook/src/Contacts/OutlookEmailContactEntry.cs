/*
 * Contact entry that holds one typed email address for a parent contact. The type chooses the
 * title localization key, and the address drives search, identity comparison and hashing. The
 * parameterless constructor leaves the address, type and parent unset.
 */
using System;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    public class OutlookEmailContactEntry : ContactEntryBase, IOutlookEmailContactEntry
    {
        private string _emailAddress;
        private OutlookEmailType _type;

        /// <summary>
        /// The visitor's Outlook-specific visitor is cast to the Outlook visitor interface and
        /// passed this entry; the cast throws if that visitor does not implement the interface.
        /// </summary>
        protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
        {
            ((IOutlookAssembly_ContactEntryVisitor)AVisitor.OutlookAssemblyVisitor).Visit(this);
        }

        public string EntryID
        {
            // Returns the parent contact's identifier, so every entry of the same contact shares
            // one EntryID.
            get { return ParentContact.UniqueIdentifier; }
        }


        // Final 'Title' and 'Description' properties that will be displayed in the UI
        private string _titleID = "Outlook_OutlookEmailContactEntryTitle";

        // Accessors
        public OutlookEmailType Type
        {
            get { return _type; }
            set 
            {
                // Added here to allow for the serialiser
                _titleID = value.ToString();
                _type = value; 
            }
        }

        /// <summary>
        /// The key is built from the type name, so a type named X gives
        /// "Outlook_OutlookEmailXContactTitle"; if no type has been set, the default _titleID gives
        /// "Outlook_OutlookEmailOutlook_OutlookEmailContactEntryTitleContactTitle".
        /// </summary>
        public override string EntryTitle_LocalizationID
        {
            get { return "Outlook_OutlookEmail" + _titleID + "ContactTitle"; }
        }
        public override string EntryDescription_LocalizationID
        {
            get { return "Outlook_OutlookEmailContactEntryDescription"; }
        }

        public override bool ContainsSubstring(string searchString)
        {
            // Case-sensitive match against the address only, unlike the contact-level search,
            // which lowercases.
            return _emailAddress.Contains(searchString);
        }

        public string Field { get { return _emailAddress; } }

        public string EmailAddress 
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }

        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            if (AContactEntry is OutlookEmailContactEntry)
            {
                OutlookEmailContactEntry entry = (OutlookEmailContactEntry)AContactEntry;
                // Identical means the same address and the same type; an entry of any other class
                // is never identical.
                return (entry.EmailAddress == this.EmailAddress) && (entry.Type == Type);
            }
            else
            {
                return false;
            }
        }

        protected override int GetContactEntryDetailsHash()
        {
            // Hashes the address joined to the type name, the same two values IsIdenticalTo
            // compares, so identical entries hash alike.
            return (EmailAddress + Type).GetHashCode();
        }

        #region Constructors
        public OutlookEmailContactEntry(IUnassociatedContact parentContact, string emailAddress, OutlookEmailType type)
        {
            _emailAddress = emailAddress;
            // The Type setter is bypassed here, so _titleID is set directly to keep the title key
            // in step with the type.
            _titleID = type.ToString();
            _type = type;

            Constructor(parentContact);
        }

        public OutlookEmailContactEntry()
        { }
        #endregion
    }
}
