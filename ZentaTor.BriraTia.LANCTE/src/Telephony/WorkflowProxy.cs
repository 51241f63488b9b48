/*
 * Relays calls in both directions between the LANCTE side and workflow instances. Each call
 * arriving through IWfProxyLANCTESide raises one matching event carrying ExternalDataEventArgs
 * tagged with the workflow instance id, and any exception a subscriber throws is discarded. Each
 * call arriving through ICallWorkflowProxy raises one matching AsyncCaller event with the instance
 * id and queue name, or StateChanged for a state transition, and those let subscriber exceptions
 * reach the caller. Every method does nothing when its event has no subscriber, and the class
 * keeps no state besides its subscriber lists.
 */
using System;
using System.Workflow.Activities;

using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// if you add a iface, add also a DeliverXYZ() function below
    /// </summary>
    [Serializable]
    internal class WorkflowProxy : ICallWorkflowProxy, IWfProxyLANCTESide
    {
        /// <summary>
        /// Builds fresh arguments for each delivery. The instance id is what the workflow runtime
        /// uses to route the event to one instance, and WaitForIdle set to true makes the runtime
        /// hold the event until that instance is idle instead of delivering it mid-execution.
        /// </summary>
        private ExternalDataEventArgs _createExtEventArgs(Guid wf_inst_id)
        {
            ExternalDataEventArgs e = new ExternalDataEventArgs(wf_inst_id);
            e.WaitForIdle = true;
            return e;
        }
        #region ---------- IWfProxyLANCTESide ------------
        /// <summary>
        /// Each of these events is raised only by the Deliver method of the same name, with this
        /// proxy as sender.
        /// </summary>
        public event EventHandler<ExternalDataEventArgs> AnswerEvent;
        public event EventHandler<ExternalDataEventArgs> AnswerCommand;
        public event EventHandler<ExternalDataEventArgs> HangupEvent;
        public event EventHandler<ExternalDataEventArgs> HangupCommand;
        public event EventHandler<ExternalDataEventArgs> HoldEvent;
        public event EventHandler<ExternalDataEventArgs> UnholdCommand;
        public event EventHandler<ExternalDataEventArgs> UnholdEvent;
        public event EventHandler<ExternalDataEventArgs> HoldCommand;
        public event EventHandler<ExternalDataEventArgs> DivertCommand;
        public event EventHandler<ExternalDataEventArgs> DivertEvent;
        public event EventHandler<ExternalDataEventArgs> BlindTransferCommand;
        public event EventHandler<ExternalDataEventArgs> BlindTransferEvent;
        public event EventHandler<ExternalDataEventArgs> ConsultativeTransferCommand;
        public event EventHandler<ExternalDataEventArgs> ConsultativeTransferEvent;
        public event EventHandler<ExternalDataEventArgs> AbortCommand;
        public event EventHandler<ExternalDataEventArgs> InitAsIncoming;
        public event EventHandler<ExternalDataEventArgs> InitAsOutgoing;
        public event EventHandler<ExternalDataEventArgs> InitAsOutgoingAndDial;
        public event EventHandler<ExternalDataEventArgs> InitAsActive;
        public event EventHandler<ExternalDataEventArgs> InitAsHeld;
        public event EventHandler<ExternalDataEventArgs> InitAsTerminated;
        /// <summary>
        /// Because this is an explicit interface implementation, this and every other Deliver
        /// method can be called only through an IWfProxyLANCTESide reference, not on a
        /// WorkflowProxy variable.
        /// </summary>
        void IWfProxyLANCTESide.DeliverAnswerEvent(Guid wf_instance_id)
        {
            // With no subscribers the delivery is skipped silently, so a call made before anything
            // subscribes is lost, not queued.
            if (AnswerEvent != null)
            {
                // Any exception from a subscriber is swallowed here, so the caller gets no sign
                // whether the event reached the workflow. Subscribers attached after a throwing
                // one are not invoked either, since multicast invocation stops at the first
                // exception.
                try
                {
                    AnswerEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Raises AnswerCommand, which is separate from AnswerEvent, so a subscriber to one never
        /// sees deliveries of the other.
        /// </summary>
        void IWfProxyLANCTESide.DeliverAnswerCommand(Guid wf_instance_id)
        {
            if (AnswerCommand != null)
            {
                try
                {
                    AnswerCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverHangupEvent(Guid wf_instance_id)
        {
            if (HangupEvent != null)
            {
                try
                {
                    HangupEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverHangupCommand(Guid wf_instance_id)
        {
            if (HangupCommand != null)
            {
                try
                {
                    HangupCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Only HoldEvent fires here; HoldCommand is raised solely by DeliverHoldCommand further
        /// down.
        /// </summary>
        void IWfProxyLANCTESide.DeliverHoldEvent(Guid wf_instance_id)
        {
            if (HoldEvent != null)
            {
                try
                {
                    HoldEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Raises UnholdCommand, not HoldCommand. The Hold and Unhold members alternate in this
        /// region, so pair each method with its event by name, not by position.
        /// </summary>
        void IWfProxyLANCTESide.DeliverUnholdCommand(Guid wf_instance_id)
        {
            if (UnholdCommand != null)
            {
                try
                {
                    UnholdCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverUnholdEvent(Guid wf_instance_id)
        {
            if (UnholdEvent != null)
            {
                try
                {
                    UnholdEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverHoldCommand(Guid wf_instance_id)
        {
            if (HoldCommand != null)
            {
                try
                {
                    HoldCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverDivertCommand(Guid wf_instance_id)
        {
            if (DivertCommand != null)
            {
                try
                {
                    DivertCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverDivertEvent(Guid wf_instance_id)
        {
            if (DivertEvent != null)
            {
                try
                {
                    DivertEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// The arguments carry only the instance id and WaitForIdle; no other call data travels
        /// with this event.
        /// </summary>
        void IWfProxyLANCTESide.DeliverBlindTransferCommand(Guid wf_instance_id)
        {
            if (BlindTransferCommand != null)
            {
                try
                {
                    BlindTransferCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverBlindTransferEvent(Guid wf_instance_id)
        {
            if (BlindTransferEvent != null)
            {
                try
                {
                    BlindTransferEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverConsultativeTransferCommand(Guid wf_instance_id)
        {
            if (ConsultativeTransferCommand != null)
            {
                try
                {
                    ConsultativeTransferCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverConsultativeTransferEvent(Guid wf_instance_id)
        {
            if (ConsultativeTransferEvent != null)
            {
                try
                {
                    ConsultativeTransferEvent(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverAbortCommand(Guid wf_instance_id)
        {
            if (AbortCommand != null)
            {
                try
                {
                    AbortCommand(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// The six InitAs methods from here on share the same pattern, and each raises only its own
        /// event, so a subscriber to one initial state receives none of the others.
        /// </summary>
        void IWfProxyLANCTESide.DeliverInitAsIncoming(Guid wf_instance_id)
        {
            if (InitAsIncoming != null)
            {
                try
                {
                    InitAsIncoming(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverInitAsOutgoing(Guid wf_instance_id)
        {
            if (InitAsOutgoing != null)
            {
                try
                {
                    InitAsOutgoing(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverInitAsOutgoingAndDial(Guid wf_instance_id)
        {
            if (InitAsOutgoingAndDial != null)
            {
                try
                {
                    InitAsOutgoingAndDial(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverInitAsActive(Guid wf_instance_id)
        {
            if (InitAsActive != null)
            {
                try
                {
                    InitAsActive(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverInitAsHeld(Guid wf_instance_id)
        {
            if (InitAsHeld != null)
            {
                try
                {
                    InitAsHeld(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        void IWfProxyLANCTESide.DeliverInitAsTerminated(Guid wf_instance_id)
        {
            if (InitAsTerminated != null)
            {
                try
                {
                    InitAsTerminated(this, _createExtEventArgs(wf_instance_id));
                }
                catch
                {
                }
            }
        }
        #endregion

        #region ---------- ICallWorkflowProxy --------
        /// <summary>
        /// Each is raised by the ICallWorkflowProxy method of the matching name, which passes the
        /// instance id and queue name through unchanged.
        /// </summary>
        public event AsyncCaller QueryCallRequested;
        public event AsyncCaller AcquireRequested;
        public event AsyncCaller ReleaseRequested;
        public event AsyncCaller HoldAllCallsRequested;
        public event AsyncCaller DialRequested;
        public event AsyncCaller HangupDialtoneCallRequested;
        public event AsyncCaller HangupRequested;
        public event AsyncCaller HoldRequested;
        public event AsyncCaller UnholdRequested;
        public event AsyncCaller BlindTransferRequested;
        public event AsyncCaller ConsultativeTransferRequested;
        public event AsyncCaller AnswerRequested;
        public event AsyncCaller DivertRequested;
        public event AsyncCaller MonitorDeviceBeginRequested;
        public event AsyncCaller MonitorDeviceEndRequested;
        /// <summary>
        /// Unlike the AsyncCaller events, this one uses the standard sender-and-arguments shape,
        /// with the proxy as sender.
        /// </summary>
        public event EventHandler<CallStateChangedEventArgs> StateChanged;
        /// <summary>
        /// Unlike the Deliver methods, this has no try/catch, so an exception from a subscriber
        /// propagates back to the caller. With no subscriber the request is silently dropped.
        /// </summary>
        void ICallWorkflowProxy.QueryCall(Guid wf_instance_id, IComparable queue_name)
        {
            if (QueryCallRequested != null)
            {
                // Delegate invocation is synchronous, so this call blocks until every subscriber
                // has returned.
                QueryCallRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// queue_name is passed on without inspection, so a null value reaches the subscriber as it
        /// is.
        /// </summary>
        void ICallWorkflowProxy.Acquire(Guid wf_instance_id, IComparable queue_name)
        {
            if (AcquireRequested != null)
            {
                AcquireRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.Release(Guid wf_instance_id, IComparable queue_name)
        {
            if (ReleaseRequested != null)
            {
                ReleaseRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// The only data passed is the requesting instance id and queue name; which calls get held
        /// is left wholly to the HoldAllCallsRequested subscriber.
        /// </summary>
        void ICallWorkflowProxy.HoldAllCalls(Guid wf_instance_id, IComparable queue_name)
        {
            if (HoldAllCallsRequested != null)
            {
                HoldAllCallsRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.Dial(Guid wf_instance_id, IComparable queue_name)
        {
            if (DialRequested != null)
            {
                DialRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.HangupDialtoneCall(Guid wf_instance_id, IComparable queue_name)
        {
            if (HangupDialtoneCallRequested != null)
            {
                HangupDialtoneCallRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.Hangup(Guid wf_instance_id, IComparable queue_name)
        {
            if (HangupRequested != null)
            {
                HangupRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// Forwards to HoldRequested only; HoldAllCalls above uses its own separate event.
        /// </summary>
        void ICallWorkflowProxy.Hold(Guid wf_instance_id, IComparable queue_name)
        {
            if(HoldRequested != null)
            {
                HoldRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.Unhold(Guid wf_instance_id, IComparable queue_name)
        {
            if (UnholdRequested != null)
            {
                UnholdRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.BlindTransfer(Guid wf_instance_id, IComparable queue_name)
        {
            if (BlindTransferRequested != null)
            {
                BlindTransferRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.ConsultativeTransfer(Guid wf_instance_id, IComparable queue_name)
        {
            if (ConsultativeTransferRequested != null)
            {
                ConsultativeTransferRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// AnswerRequested is distinct from the AnswerEvent and AnswerCommand events raised by the
        /// Deliver methods, and the proxy never links a request to either of them.
        /// </summary>
        void ICallWorkflowProxy.Answer(Guid wf_instance_id, IComparable queue_name)
        {
            if (AnswerRequested != null)
            {
                AnswerRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.Divert(Guid wf_instance_id, IComparable queue_name)
        {
            if (DivertRequested != null)
            {
                DivertRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// MonitorDeviceBegin and MonitorDeviceEnd raise separate events, so a subscriber must
        /// attach to both to see both calls.
        /// </summary>
        void ICallWorkflowProxy.MonitorDeviceBegin(Guid wf_instance_id, IComparable queue_name)
        {
            if (MonitorDeviceBeginRequested != null)
            {
                MonitorDeviceBeginRequested(wf_instance_id, queue_name);
            }
        }
        void ICallWorkflowProxy.MonitorDeviceEnd(Guid wf_instance_id, IComparable queue_name)
        {
            if (MonitorDeviceEndRequested != null)
            {
                MonitorDeviceEndRequested(wf_instance_id, queue_name);
            }
        }
        /// <summary>
        /// Packs the instance id with both states into one arguments object, so subscribers can
        /// compare old_state with new_state. No check is made that the two differ, so a call with
        /// equal states is still reported.
        /// </summary>
        void ICallWorkflowProxy.NotifyStateChanged(Guid wf_instance_id, LANCTECallState old_state, LANCTECallState new_state)
        {
            if (StateChanged != null)
            {
                StateChanged(this, new CallStateChangedEventArgs(wf_instance_id, old_state, new_state));
            }
        }
        #endregion
    }
}
