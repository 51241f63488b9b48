/*
 * Represents one Outlook SMS number as a phone-number contact entry. Its OutlookSMSType supplies
 * both the phone type ID and part of the title localization key. The parameterised constructor
 * sets the type and number before handing the contact to the base Constructor.
 */
using System;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// Contact entry representing an outlook SMS address
    /// </summary>
    public class OutlookSMSContactEntry : PhoneNumberContactEntry, IOutlookSMSContactEntry
    {
        private OutlookSMSType _type;

        #region overridden base members

        //overridden
        protected override string PhoneNumberTypeID
        {
            get
            {
                // The enum member's name serves as the type ID.
                return _type.ToString();
            }
        }

        public string EntryID
        {
            get
            {
                // Returns the parent contact's unique identifier rather than an identifier of its
                // own.
                return ParentContact.UniqueIdentifier;
            }
        }

        //overridden
        public override string EntryTitle_LocalizationID
        {
            get
            {
                // Splices the enum member's name into the key, so every SMS type needs its own
                // localized title.
                return ("Outlook_OutlookSMS" + _type + "ContactTitle");
            }
        }
        //overridden
        public override string EntryDescription_LocalizationID
        {
            get { return "Outlook_OutlookSMSContactEntryDescription"; }
        }

        #endregion

        #region Implementation of IOutlookSMSContactEntry

        public OutlookSMSType Type
        {
            get { return _type; }
            set
            {
                // No change notification is raised here.
                _type = value;
            }
        }

        #endregion

        #region OutlookSMSContactEntry specifics

        public OutlookSMSContactEntry(IUnassociatedContact contact, String phoneNumber, OutlookSMSType type)
        {
            _type = type;
            // The type and number are set before Constructor so the base sees them when it takes
            // over.
            RawPhoneNumber = phoneNumber;

            // finally call into the base to let it take over
            Constructor(contact);
        }
        /// <summary>
        /// Leaves the type and number unset until deserialization fills them in.
        /// </summary>
        public OutlookSMSContactEntry()
        {
            // For Xml deserialization
        }
        #endregion
    }
}
