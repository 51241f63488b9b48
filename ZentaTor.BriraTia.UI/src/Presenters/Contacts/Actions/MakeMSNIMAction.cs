/*
 * Opens an MSN instant-message session with one contact entry and describes the action by the
 * entry's sign-in name. Invoke needs an MSNInstantMessaging facility and an IMSNContactEntry, and
 * does nothing for any other combination. The description uses the localized error text for
 * non-MSN entries.
 */
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.IM;
using ZentaTor.BriraTia.MSN.Contacts;


using System.Collections.Generic;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    class MakeMSNIMAction : ActionBase
    {


        #region ActionBase overrides


        protected override string OnGetLocalizedActionDescription()
        {
            IMSNContactEntry entry = this.ContactEntry as IMSNContactEntry;
            if (entry != null)
            {
                return string.Format(Lang["Action_Description_IDMakeMSNIM"], entry.SigninName);
            }
            return Lang["action_description_error"];
        }


        public override void Invoke()
        {
            MSNInstantMessaging facility = this.Facility as MSNInstantMessaging;
            IMSNContactEntry entry = this.ContactEntry as IMSNContactEntry;
            if (facility != null && entry != null)
            {
                // InitiateMessage takes a list of IM entries, so the single entry is wrapped in a
                // one-element list.
                IList<IIMContactEntry> list = new List<IIMContactEntry>();
                list.Add(entry);
                facility.InitiateMessage(list);
            }
        }


        #endregion


        #region Construction


        public MakeMSNIMAction(ModelActionPair actionPair)
            : base(actionPair)
        {
            // nothing as yet!
        }


        #endregion

    }
}
