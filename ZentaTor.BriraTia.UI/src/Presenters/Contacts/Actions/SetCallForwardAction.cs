/*
 * Turns call forwarding on or off for the first extension of the LANCTE telephony facility. The
 * target number and the menu text are fixed at construction, though a subclass can change the
 * target through ForwardTarget before calling Invoke. An empty or null target means disable, and
 * any other value means enable to that number. A missing extension or a facility of another type
 * is written to the application log instead of throwing.
 */
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Host;


using ZentaTor.BriraTia.LogUtils;

using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class SetCallForwardAction : ActionBase
    {
        private string _description;
        private string _forwardTarget;


        /// <summary>
        /// Lets a subclass set the target after construction; SetCallForwardOtherAction fills it
        /// from a dialog just before calling Invoke here.
        /// </summary>
        protected string ForwardTarget
        {
            get
            {
                return _forwardTarget;
            }
            set
            {
                _forwardTarget = value;
            }
        }


        #region ActionBase overrides


        /// <summary>
        /// Returns the text given to the constructor unchanged.
        /// </summary>
        protected override string OnGetLocalizedActionDescription()
        {
            return _description;
        }


        public override void Invoke()
        {
            LANCTETelephonyFacility facility = this.Facility as LANCTETelephonyFacility;
            if (facility != null)
            {
                if (facility.Extensions.Length > 0)
                {
                    // For example, a target of "" disables forwarding and "1234" enables it
                    // towards 1234. The disable call still receives an entry built from the empty
                    // or null target.
                    if (string.IsNullOrEmpty(_forwardTarget))
                    {
                        facility.DisableCallForward(
                                facility.Extensions[0],
                                new PhoneNumberContactEntry(null, _forwardTarget));
                    }
                    else
                    {
                        facility.EnableCallForward(
                                facility.Extensions[0],
                                new PhoneNumberContactEntry(null, _forwardTarget));
                    }
                }
                else
                {
                    // Log attempt to invoke this action without having any extensions
                    InTouchApplicationLog.WriteEntry(
                        "Could not invoke SetCallForwardAction as the LANCTE facility has no configured extensions.",
                        LogDetailLevel.Basic,
                        InTouchLogCategory.UserInterface,
                        InTouchEventIdOperation.ApplicationMisconfigured,
                        System.Diagnostics.EventLogEntryType.Error
                        );
                }
            }
            else
            {
                // Inconsistency error
                InTouchApplicationLog.WriteEntry(
                        "Wrong facility has been passed to SetCallForwardAction. Expected facility type is LANCTETelephonyFacility. Take a look at the action factory!",
                        LogDetailLevel.Basic,
                        InTouchLogCategory.UserInterface,
                        InTouchEventIdOperation.ApplicationMisconfigured,
                        System.Diagnostics.EventLogEntryType.Error
                        );
            }
        }


        #endregion


        #region Construction


        /// <summary>
        /// forwardTarget decides whether Invoke enables or disables forwarding; description is the
        /// exact text shown for the action.
        /// </summary>
        public SetCallForwardAction(ModelActionPair model_action_pair, string forwardTarget, string description)
            : base(model_action_pair)
        {
            _forwardTarget = forwardTarget;
            _description = description;
        }


        #endregion
    }
}
