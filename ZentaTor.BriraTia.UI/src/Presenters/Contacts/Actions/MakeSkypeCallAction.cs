/*
 * Offers a call to a contact entry through the Skype telephony facility, as either a
 * Skype-to-Skype call to a sign-in name or a SkypeOut call to a dialable phone number. The
 * description and Invoke test the entry's type in the same way, so the text shown matches the call
 * that is placed.
 */
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Skype.Telephony;
using ZentaTor.BriraTia.Skype.Contacts;


namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class MakeSkypeCallAction : ActionBase
    {


        #region ActionBase overrides

        protected override string OnGetLocalizedActionDescription()
        {
            ISkypeContactEntry skype_entry = this.ContactEntry as ISkypeContactEntry;
            IPhoneNumberContactEntry phone_entry = this.ContactEntry as IPhoneNumberContactEntry;
            // The phone test takes precedence, so an entry that is both a Skype entry and a phone
            // entry is described as a SkypeOut call.
            if (skype_entry != null && phone_entry == null)
            {
                return string.Format(Lang["Action_Description_IDMakeSkypeCall"], skype_entry.SigninName);
            }
            else if (phone_entry != null)
            {
                return string.Format(Lang["Action_Description_IDMakeSkypeOutCall"], phone_entry.DialablePhoneNumber);
            }
            // Reached only when the entry is neither a Skype entry nor a phone entry.
            return Lang["action_description_error"];
        }

        /// <summary>
        /// An entry that is both a Skype entry and a phone entry goes out as a SkypeOut call to the
        /// number, not as a Skype-to-Skype call.
        /// </summary>
        public override void Invoke()
        {
            SkypeTelephony skype_facility = this.Facility as SkypeTelephony;
            ISkypeContactEntry skype_entry = this.ContactEntry as ISkypeContactEntry;
            IPhoneNumberContactEntry phone_entry = this.ContactEntry as IPhoneNumberContactEntry;
            // If the facility is not the Skype telephony type, or the entry is neither kind, no
            // call is made and nothing is reported.
            if (skype_facility != null && skype_entry != null && phone_entry == null)
            {
                skype_facility.MakeCall(skype_entry);
            }
            else if (skype_facility != null && phone_entry != null)
            {
                skype_facility.MakeSkypeOutCall(phone_entry);
            }
        }


        #endregion


        #region Construction

        public MakeSkypeCallAction(ModelActionPair action_pair)
            : base(action_pair)
        {
            // nothing as yet!
        }


        #endregion


    }
}
