/*
 * Places a LANCTE telephony call to a contact's phone-number entry and builds the menu text naming
 * that entry. Both members read ContactEntry and Facility from ActionBase and check their types
 * first. When the types don't match, the description falls back to the localized error text and
 * Invoke does nothing.
 */
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LANCTE.Telephony;

using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class MakeLANCTECallAction : ActionBase
    {

        #region ActionBase overrides


        /// <summary>
        /// Fills the localized template with the localized title of the entry and its dialable
        /// number.
        /// </summary>
        protected override string OnGetLocalizedActionDescription()
        {
            IPhoneNumberContactEntry phone_entry = this.ContactEntry as IPhoneNumberContactEntry;
            if (phone_entry != null)
            {
                return string.Format(
                    Lang["Action_Description_IDMakeLANCTECall"],
                    Lang[phone_entry.EntryTitle_LocalizationID],
                    phone_entry.DialablePhoneNumber
                    );
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            LANCTETelephonyFacility facility = this.Facility as LANCTETelephonyFacility;
            IPhoneNumberContactEntry entry = this.ContactEntry as IPhoneNumberContactEntry;
            if (facility != null && entry != null)
            {
                // The call always goes out from the first configured extension; with no
                // extensions, or with the wrong facility or entry type, the action does nothing
                // and logs nothing.
                if (facility.Extensions.Length > 0)
                {
                    facility.MakeCall(facility.Extensions[0], entry);
                }
            }
        }


        #endregion


        #region Construction


        public MakeLANCTECallAction(ModelActionPair action_pair)
            : base(action_pair)
        {
            // nothing here yet
        }


        #endregion
    }
}
