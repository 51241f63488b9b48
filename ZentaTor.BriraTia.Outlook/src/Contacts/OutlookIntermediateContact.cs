using System;
using System.Collections.Generic;
using System.Linq;
using MAPI33;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Model.Contacts;
using System.Linq.Expressions;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// Encapsulates a "messy", MAPI-centric contact record, including information that is in the MAPI record but is not really relevant to contact management, including the store entry id, the entry id, the display name, etc. 
    /// The purpose is to allow us to easily create OutlookContact objects from IntermediateOutlookContact objects, as IntermediateOutlookContact API's are nice and simple and outlook MAPI APIs are not.
    /// This intermediate object allows us to easily compare different "events", etc.
    /// </summary>
    public class OutlookIntermediateContact
    {
        #region Public Stuff
        /// <summary>
        /// EntryID and ItemEntryID both start as the same id; only ItemEntryID is meant to differ,
        /// when it is set later.
        /// </summary>
        public ENTRYID EntryID;
        public ENTRYID ItemEntryID;
        public Boolean Editable = false;

        //Presence in meetings
        public IOutlookPresence[] Presence = new IOutlookPresence[0];

        /// <summary>
        /// String fields default to empty, never null, so the IsNullOrEmpty tests in ToString treat
        /// "unset" and "blank" the same.
        /// </summary>
        public string STORE_ENTRYID = string.Empty;
        public string DISPLAY_NAME = string.Empty;
        public string GIVEN_NAME = string.Empty;
        public string SURNAME = string.Empty;
        public string COMPANY_NAME = string.Empty;
        public string TITLE = string.Empty;

        public IDictionary<OutlookEmailType, string> EmailAddresses = new Dictionary<OutlookEmailType, string>();
        public IDictionary<OutlookPhoneType, string> PhoneNumbers = new Dictionary<OutlookPhoneType, string>();
        public IDictionary<OutlookSMSType, string> SMSPhoneNumbers = new Dictionary<OutlookSMSType, string>();

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="entry_id">The Outlook MAPI ENTRYID that uniquely identifies the contact in Outlook</param>
        public OutlookIntermediateContact(ENTRYID entry_id)
        {
            // A null id is rejected at once, because every lookup keys on EntryID.ToString().
            if (entry_id == null)
                throw new System.NullReferenceException();

            EntryID = entry_id;
            ItemEntryID = entry_id;
        } 


        #endregion
        public override string ToString()
        {
            string rtn = "";

            //name
            if (!string.IsNullOrEmpty(GIVEN_NAME) || !string.IsNullOrEmpty(SURNAME))
            {
                if (!string.IsNullOrEmpty(DISPLAY_NAME))
                    rtn += string.Format("Name: {0} {1} ({2})\r\n", GIVEN_NAME, SURNAME, DISPLAY_NAME);
                else
                    rtn += string.Format("Name: {0} {1}\r\n", GIVEN_NAME, SURNAME);
            }
            else if (!string.IsNullOrEmpty(DISPLAY_NAME))
                rtn += "Display Name: " + DISPLAY_NAME + "\r\n";

            //company name
            if (!string.IsNullOrEmpty(COMPANY_NAME))
                rtn += "Company: " + COMPANY_NAME + "\r\n";

            //tilte
            if (!string.IsNullOrEmpty(TITLE))
                rtn += "Title: " + TITLE + "\r\n"; ;

            //emails
            foreach (OutlookEmailType type in EmailAddresses.Keys)
            {
                rtn += String.Format("{0}: {1}\r\n", type.ToString(), EmailAddresses[type]);
            }

            //phones
            foreach (OutlookPhoneType type in PhoneNumbers.Keys)
            {
                rtn += String.Format("{0}: {1}\r\n", type.ToString(), PhoneNumbers[type]);
            }

            //sms
            foreach (OutlookSMSType type in SMSPhoneNumbers.Keys)
            {
                rtn += String.Format("{0}: {1}\r\n", type.ToString(), SMSPhoneNumbers[type]);
            }

            //presence
            foreach (IOutlookPresence presence in this.Presence)
            {
                rtn += "-----------------------------------------------\r\n";
                rtn += string.Format("Meeting:\r\n {0}\r\n", presence.ToString());
            }
            // A closing rule is always written, so a contact with no meetings still ends with one
            // separator.
            rtn += "-----------------------------------------------\r\n";

            return rtn;
        }


    }
}
