/*
 * Starts an Outlook e-mail to a contact's e-mail entry and describes the action by that address.
 * Invoke proceeds only when Facility is an OutlookEmail and ContactEntry an IEmailContactEntry,
 * and does nothing otherwise. The description falls back to the localized error text for entries
 * that are not e-mail entries.
 */
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Email;


using System.Collections.Generic;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class MakeOutlookEmailAction : ActionBase
    {

        #region ActionBase overrides

        protected override string OnGetLocalizedActionDescription()
        {
            IEmailContactEntry entry = this.ContactEntry as IEmailContactEntry;
            if (entry != null)
            {
                return string.Format(
                                    Lang["Action_Description_IDMakeOutlookEmail"],
                                    entry.EmailAddress);
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            OutlookEmail facility = this.Facility as OutlookEmail;
            IEmailContactEntry entry = this.ContactEntry as IEmailContactEntry;
            if (facility != null && entry != null)
            {
                // InitiateMessage works on a list of recipients, so the one entry becomes a
                // one-element list.
                IList<IEmailContactEntry> list = new List<IEmailContactEntry>();
                list.Add(entry);
                facility.InitiateMessage(list);
            }
        }


        #endregion


        #region Construction

        public MakeOutlookEmailAction(ModelActionPair action_pair)
            : base(action_pair)
        {
            // nothing as yet!
        }


        #endregion

    }
}
