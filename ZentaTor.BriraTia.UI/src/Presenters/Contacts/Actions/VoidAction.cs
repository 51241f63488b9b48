/*
 * An action whose Invoke has no effect and whose description is the localized
 * Action_Description_IDVoid text.
 */
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.LogUtils;

using ZentaTor.BriraTia.UI.Dialogs;


using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class VoidAction : ActionBase
    {
        protected override string OnGetLocalizedActionDescription()
        {
            return Lang["Action_Description_IDVoid"];
        }

        /// <summary>
        /// Invoking it changes no state and logs nothing.
        /// </summary>
        public override void Invoke()
        {
            // do nothing
        }

        public VoidAction(ModelActionPair action_pair)
            : base(action_pair)
        {
            ;
        }
    }
}
