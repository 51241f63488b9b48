/*
 * Starts an MSN call to a contact's MSN entry, with a menu description built from the entry's
 * sign-in name. Invoke does nothing unless Facility is an MSNTelephony and ContactEntry an
 * IMSNContactEntry. The description falls back to the localized error text when the entry is of
 * another kind.
 */
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.Telephony;
using ZentaTor.BriraTia.MSN.Contacts;


using ZentaTor.BriraTia.UI.Controls;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    class MakeMSNCallAction : ActionBase
    {

        #region ActionBase overrides

        protected override string OnGetLocalizedActionDescription()
        {
            IMSNContactEntry entry = this.ContactEntry as IMSNContactEntry;
            if (entry != null)
            {
                return string.Format(
                    Lang["Action_Description_IDMakeMSNCall"],
                    entry.SigninName
                );
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            MSNTelephony telephony_facility = this.Facility as MSNTelephony;
            IMSNContactEntry entry = this.ContactEntry as IMSNContactEntry;
            // If either cast fails, the action is a no-op and nothing is logged.
            if (telephony_facility != null && entry != null)
            {
                telephony_facility.MakeCall(entry);
            }
        }


        #endregion


        #region Construction

        public MakeMSNCallAction(ModelActionPair actionPair)
            : base(actionPair)
        {
            // nothing as yet!
        }


        #endregion
    }
}
