/*
 * Schedules a call-back in Outlook for a contact's phone-number entry after asking the user for
 * its details. Invoke checks that Facility is an OutlookScheduler and ContactEntry a phone entry,
 * then shows CallBackDialog modally. Only on OK does it hand the dialog's call time and subject to
 * the scheduler; cancelling schedules nothing.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Scheduler;


using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Controls;


namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class MakeOutlookScheduleAction :  ActionBase
    {


        #region ActionBase overrides


        protected override string OnGetLocalizedActionDescription()
        {
            IPhoneNumberContactEntry entry = this.ContactEntry as IPhoneNumberContactEntry;
            if (entry != null)
            {
                // The menu text names the dialable number, not the contact.
                return string.Format(
                                    Lang["Action_Description_IDMakeOutlookSchedule"],
                                    entry.DialablePhoneNumber
                                    );
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            OutlookScheduler facility = this.Facility as OutlookScheduler;
            IPhoneNumberContactEntry phone_entry = this.ContactEntry as IPhoneNumberContactEntry;
            if (facility != null && phone_entry != null)
            {
                CallBackDialog dialog = new CallBackDialog(phone_entry.ParentContact, phone_entry);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Schedule takes a map from each contact to the phone entry to call, so a
                    // one-pair dictionary keyed by the entry's parent contact is built. The last
                    // argument is passed as an empty string.
                    Dictionary<IContact, IPhoneNumberContactEntry> schedule_list = new Dictionary<IContact, IPhoneNumberContactEntry>();
                    schedule_list.Add(phone_entry.ParentContact, phone_entry);
                    facility.Schedule(schedule_list, dialog.CallTime, dialog.Subject, "");
                }
            }
        }


        #endregion


        #region Construction


        public MakeOutlookScheduleAction(ModelActionPair action_pair)
            : base(action_pair)
        {
            // nothing here yet!
        }


        #endregion
    }
}
