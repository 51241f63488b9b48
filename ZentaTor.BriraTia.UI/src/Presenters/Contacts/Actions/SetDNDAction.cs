/*
 * Switches do-not-disturb on or off for the first extension of the LANCTE telephony facility. The
 * direction and the menu text are fixed at construction, so enabling and disabling need separate
 * instances. Invoke writes an error to the application log instead of throwing when the facility
 * is of another type or has no extensions.
 */
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Host;


using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class SetDNDAction : ActionBase
    {
        private string _description;
        /// <summary>
        /// True makes Invoke call EnableDND and false makes it call DisableDND; the value is set
        /// only in the constructor.
        /// </summary>
        private bool _enableDnd;


        #region ActionBase overrides


        /// <summary>
        /// Returns the constructor's text unchanged.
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
                // Only the first extension is affected, even when the facility has several.
                if (facility.Extensions.Length > 0)
                {
                    if (_enableDnd)
                    {
                        facility.EnableDND(facility.Extensions[0]);
                    }
                    else
                    {
                        facility.DisableDND(facility.Extensions[0]);
                    }
                }
                else
                {
                    // Log attempt to invoke this action without having any extensions
                    InTouchApplicationLog.WriteEntry(
                        "Could not invoke SetDNDAction as the LANCTE facility has no configured extensions.",
                        LogDetailLevel.Basic,
                        InTouchLogCategory.UserInterface,
                        InTouchEventIdOperation.ApplicationMisconfigured,
                        EventLogEntryType.Error
                        );
                }
            }
            else
            {
                // Inconsistency error
                InTouchApplicationLog.WriteEntry(
                        "Wrong facility has been passed to SetDNDAction. Expected facility type is LANCTETelephonyFacility. Take a look at the action factoty!",
                        LogDetailLevel.Basic,
                        InTouchLogCategory.UserInterface,
                        InTouchEventIdOperation.ApplicationMisconfigured,
                        System.Diagnostics.EventLogEntryType.Error
                        );
            }
        }


        #endregion


        #region Construction


        public SetDNDAction(ModelActionPair model_action_pair, bool enable_dnd, string description)
            : base(model_action_pair)
        {
            _description = description;
            _enableDnd = enable_dnd;
        }


        #endregion
    }
}
