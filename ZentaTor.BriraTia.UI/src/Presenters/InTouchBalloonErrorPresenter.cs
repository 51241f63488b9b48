/*
 * Turns LANCTE telephony failures into popup notifications. The constructor looks up the telephony
 * facility on the host and, if it exists, subscribes to call-list changes and call-forward errors.
 * Each call reported as not closed or terminated gets a state-change handler, which shows a
 * dial-failed popup when the call's last error is CteCauseDn. Dispose removes the facility
 * subscriptions.
 */
using System;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.UI.Forms;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Presenters
{
    public class InTouchBalloonErrorPresenter : IDisposable
    {
        LANCTETelephonyFacility _lancteFacility;
        UserNotificationPopupManager _popupManager;


        void _call_StateChanged(object sender, CallStateChangedEventArgs e)
        {
            LANCTECall call = sender as LANCTECall;
            if (call != null &&
                call.LastError == clr_CteApi.clr_CteError.CteCauseDn)
            {
                // The handler unsubscribes before showing the popup, so one call raises the
                // dial-failed message at most once even if more state changes follow.
                call.StateChanged -= _call_StateChanged;

                _popupManager.NewMessage(LanguageManager.Instance.CurrentLanguage["BalloonNotification_DialFailed_Title"], 
                    LanguageManager.Instance.CurrentLanguage["BalloonNotification_DialFailed_Body"], 5000);
            }
        }

        void _lancteFacility_ErrorEnablingCallForward(object sender, AsyncOperationResultEventArgs e)
        {
            if (e.ReturnCode == clr_CteApi.clr_CteError.CteOprBadDevice)
            {
                _popupManager.NewMessage(LanguageManager.Instance.CurrentLanguage["BalloonNotification_ForwardBadDn_Title"],
                        LanguageManager.Instance.CurrentLanguage["BalloonNotification_ForwardBadDn_Body"], 0);
            }
            else if (e.ReturnCode == clr_CteApi.clr_CteError.CteAccessDn)
            {
                // Both forward error codes show the same bad-number title and body; any other
                // return code shows nothing.
                _popupManager.NewMessage(LanguageManager.Instance.CurrentLanguage["BalloonNotification_ForwardBadDn_Title"], 
                        LanguageManager.Instance.CurrentLanguage["BalloonNotification_ForwardBadDn_Body"], 0);
            }
        }


        void _lancteFacility_CallListChanged(object sender, LANCTECallEventArgs e)
        {
            if (e.Call.State == LANCTECallState.ClosedState ||
                e.Call.State == LANCTECallState.TerminatedCallState)
            {
                // Removing a handler that was never added is a no-op, so closed calls can be
                // detached without checking first.
                e.Call.StateChanged -= _call_StateChanged;
            }
            else
            {
                e.Call.StateChanged += _call_StateChanged;
            }
        }

        public InTouchBalloonErrorPresenter(IPhoneStarHost model)
        {
            if (model == null) throw new ArgumentNullException();

            _popupManager = new UserNotificationPopupManager();

            // The facility may be absent; the as cast then yields null, nothing is subscribed, and
            // Dispose skips the removal.
            _lancteFacility = model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;
            if (_lancteFacility != null)
            {
                _lancteFacility.CallListChanged += _lancteFacility_CallListChanged;
                _lancteFacility.ErrorEnablingCallForward += _lancteFacility_ErrorEnablingCallForward;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_lancteFacility != null)
            {
                _lancteFacility.CallListChanged -= _lancteFacility_CallListChanged;
                _lancteFacility.ErrorEnablingCallForward -= _lancteFacility_ErrorEnablingCallForward;
            }
        }

        #endregion
    }
}
