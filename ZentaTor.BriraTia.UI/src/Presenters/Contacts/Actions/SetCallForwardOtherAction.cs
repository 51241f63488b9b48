/*
 * Lets the user type any forwarding destination and then runs the base forwarding logic with it.
 * The action starts with an empty target, and Invoke fills ForwardTarget from CallForwardForm only
 * when the dialog returns OK. An empty destination entered there makes the base class disable
 * forwarding.
 */
using ZentaTor.Localization;

using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.UI.Dialogs;

using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class SetCallForwardOtherAction : SetCallForwardAction
    {

        #region ActionBase overrides


        public override void Invoke()
        {
            CallForwardForm form = new CallForwardForm();
            if (form.ShowDialog() == DialogResult.OK)
            {
                ForwardTarget = form.FowardDestination;
                base.Invoke();
            }
        }


        protected override string OnGetLocalizedActionDescription()
        {
            // Reads the current language directly, so the empty description given to the base
            // constructor is never shown.
            return LanguageManager.Instance.CurrentLanguage["UI_SetCallForwardOtherAction_Description"];
        }


        #endregion
        

        #region Construction

        public SetCallForwardOtherAction(ModelActionPair model_action_pair)
            : base(model_action_pair, string.Empty, string.Empty)
        {
            // nothing as yet!
        }


        #endregion
    }
}
