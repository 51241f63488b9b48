/*
 * Opens a Skype instant-message session with one contact entry and describes the action by the
 * entry's sign-in name. Invoke needs a SkypeInstantMessaging facility and an ISkypeContactEntry,
 * and does nothing for any other combination. The description uses the localized error text for
 * non-Skype entries.
 */
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Skype.IM;
using ZentaTor.BriraTia.Skype.Contacts;


using System.Collections.Generic;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    class MakeSkypeIMAction : ActionBase
    {


        #region ActionBase overrides


        protected override string OnGetLocalizedActionDescription()
        {
            ISkypeContactEntry entry = this.ContactEntry as ISkypeContactEntry;
            if (entry != null)
            {
                return string.Format(Lang["Action_Description_IDMakeSkypeIM"], entry.SigninName);
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            SkypeInstantMessaging facility = this.Facility as SkypeInstantMessaging;
            ISkypeContactEntry entry = this.ContactEntry as ISkypeContactEntry;
            if (facility != null && entry != null)
            {
                // InitiateMessage expects a list of IM entries, so the Skype entry is wrapped in a
                // one-element list.
                IList<IIMContactEntry> list = new List<IIMContactEntry>();
                list.Add(entry);
                facility.InitiateMessage(list);
            }
        }


        #endregion


        #region Construction


        public MakeSkypeIMAction(ModelActionPair actionPair)
            : base(actionPair)
        {
            // nothing as yet!
        }


        #endregion

    }
}
