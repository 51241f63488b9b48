/*
 * Phone-number contact entry that adds an Outlook phone type to the base phone entry. The type
 * supplies PhoneNumberTypeID and selects the title localization key, and the number is stored
 * through the base RawPhoneNumber property.
 */
using System;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;

namespace ZentaTor.BriraTia.Outlook.Contacts
{    
    public class OutlookPhoneContactEntry : PhoneNumberContactEntry, IOutlookPhoneContactEntry
    {
        private OutlookPhoneType _type;

        /// <summary>
        /// The enum member's name, for example HOME_TELEPHONE_NUMBER.
        /// </summary>
        protected override string PhoneNumberTypeID { get { return _type.ToString(); } }

        public string EntryID
        {
            // All entries of one contact return the same value, the parent contact's identifier.
            get { return ParentContact.UniqueIdentifier; }
        }

        // Final 'Title' and 'Description' properties that will be displayed in the UI
        public override string EntryTitle_LocalizationID
        {
            get 
            { 
                // Each listed type maps to "Outlook_OutlookPhone" + type name + "ContactTitle";
                // any type not listed returns an empty string.
                switch(_type)
                {
                    case OutlookPhoneType.ASSISTANT_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneASSISTANT_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.BUSINESS_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneBUSINESS_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.BUSINESS2_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneBUSINESS2_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.CAR_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneCAR_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.COMPANY_MAIN_PHONE_NUMBER: { return "Outlook_OutlookPhoneCOMPANY_MAIN_PHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.HOME_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneHOME_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.HOME2_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneHOME2_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.OTHER_TELEPHONE_NUMBER: { return "Outlook_OutlookPhoneOTHER_TELEPHONE_NUMBERContactTitle"; }
                    case OutlookPhoneType.PRIMARY_TELEPHONE_NUMBER: { return "Outlook_OutlookPhonePRIMARY_TELEPHONE_NUMBERContactTitle"; }
                    default: { return ""; }
                }
            }
        }
        
        public override string EntryDescription_LocalizationID
        {
            get { return "Outlook_OutlookPhoneContactEntryDescription"; }
        }


        // Accessors
        public virtual OutlookPhoneType Type
        {
            // The title key is worked out from _type on every read, so setting Type takes effect
            // at once without a separate title field.
            get { return _type; }
            set { _type = value; }
        }
        #region Constructors

        public OutlookPhoneContactEntry(IUnassociatedContact parentContact, string phoneNumber, OutlookPhoneType type)
        {
            // The type and number are set before Constructor(parentContact) runs, so they are
            // already in place during that call.
            _type = type;
            RawPhoneNumber = phoneNumber;

            this.Constructor(parentContact);
        }
        /// <summary>
        /// Leaves the type at the enum's default value and sets no number or parent.
        /// </summary>
        public OutlookPhoneContactEntry()
        { }
        #endregion
    }
}
