/*
 * Reports calls that ended without ever being answered as missed-call events. The constructor
 * hooks the facility's call-list notification, and each call that arrives still live gets a
 * state-change handler. When a call reaches the terminated or closed state, the handler detaches
 * itself. If the state it left was incoming, the handler logs the number and raises MissedCall.
 */
using System;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.MissedCalls
{
    public class LANCTEMissedCallsListener : IMissedCallListener
    {
        private LANCTETelephonyFacility _LANCTETelephonyFacility;

        /// <summary>
        /// A call counts as missed only when it moves straight from incoming to an end state; a
        /// call that passes through some other state first has that state as OldState and is not
        /// reported.
        /// </summary>
        private void _LANCTECall_StateChanged(object sender, CallStateChangedEventArgs e)
        {
            if (sender is LANCTECall)
            {
                try
                {
                    if ((e.NewState == LANCTE.Telephony.LANCTECallState.TerminatedCallState) || (e.NewState == LANCTE.Telephony.LANCTECallState.ClosedState))
                    {
                        LANCTE.Telephony.LANCTECall ACall = (LANCTE.Telephony.LANCTECall)sender;
                        // Detaching here, before any reporting, keeps a later terminated-to-closed
                        // transition from reaching this handler again through the same
                        // subscription.
                        _unSubscribeFromCallEvents(ACall);
                        if (e.OldState == LANCTE.Telephony.LANCTECallState.IncomingCallState)
                        {
                            // the call was never answered:
                            String RemoteNumber = null;
                            // An empty raw number is treated like a missing one, so the log shows
                            // Unknown and the event receives null.
                            if ((ACall.RemoteNumber != null) && (!string.IsNullOrEmpty(ACall.RemoteNumber.RawPhoneNumber)))
                            {
                                RemoteNumber = ACall.RemoteNumber.RawPhoneNumber;
                            }
                            InTouchApplicationLog.WriteEntry(@"Call missed: " + (RemoteNumber ?? @"Unknown"), LogDetailLevel.High, InTouchLogCategory.LACTE, InTouchEventIdOperation.LACTE, System.Diagnostics.EventLogEntryType.Information);
                            OnMissedCall(RemoteNumber, ACall.RemoteName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, including any thrown by MissedCall subscribers, are logged here
                    // instead of propagating into the call's own event raising.
                    InTouchApplicationLog.WriteEntry(@"LANCTEMissedCallsListener _LANCTECall_StateChanged:" + ex.ToString(), LogDetailLevel.Low, InTouchLogCategory.LACTE, InTouchEventIdOperation.LACTE, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        private void _LANCTETelephonyFacility_CallListChanged(object sender, LANCTECallEventArgs e)
        {
            // Calls that are already in an end state when they appear are not subscribed.
            if ((e.Call.State != LANCTECallState.TerminatedCallState) && (e.Call.State != LANCTECallState.ClosedState))
            {
                _subscribeToCallEvents(e.Call);
            }
        }

        private void _subscribeToCallEvents(LANCTECall ACall)
        {
            ACall.StateChanged += new EventHandler<CallStateChangedEventArgs>(_LANCTECall_StateChanged);
        }

        private void _unSubscribeFromCallEvents(LANCTECall ACall)
        {
            ACall.StateChanged -= new EventHandler<CallStateChangedEventArgs>(_LANCTECall_StateChanged);
        }

        protected void OnMissedCall(String RemoteNumber, String RemoteName)
        {
            // Copying the delegate first means a subscriber detaching between the null check and
            // the call cannot cause a null invocation.
            EventHandler<MissedCallEventArgs> handler = MissedCall;
            if (handler != null) handler(this, new MissedCallEventArgs(RemoteNumber, RemoteName));
        }

        #region IMissedCallListener Members

        public event EventHandler<MissedCallEventArgs> MissedCall;

        #endregion

        public LANCTEMissedCallsListener(LANCTETelephonyFacility ATelephonyFacility)
        {
            if (ATelephonyFacility == null)
                throw new ArgumentNullException(@"ATelephonyFacility");
            _LANCTETelephonyFacility = ATelephonyFacility;
            _LANCTETelephonyFacility.CallListChanged += new EventHandler<LANCTECallEventArgs>(_LANCTETelephonyFacility_CallListChanged);
        }
    }
}
