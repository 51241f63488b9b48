/*
 * Declares the LANCTE-facing half of the call workflow proxy. Its Deliver methods take only a
 * workflow instance id, and each name, after the Deliver prefix, matches an event of
 * ICallWorkflowProxy. Its AsyncCaller events each carry an instance id and a queue name, and are
 * named after that proxy's command methods.
 */
using System;
using System.Workflow.Activities;
using clr_CteApi;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    public interface IWfProxyLANCTESide
    {
        #region LANCTEProxy Side


        /// <summary>
        /// No queue name is passed here. The instance id alone identifies which workflow the
        /// delivery is for.
        /// </summary>
        void DeliverAnswerEvent( Guid wf_instance_id );
        void DeliverAnswerCommand( Guid wf_instance_id );
        void DeliverHangupEvent( Guid wf_instance_id );
        void DeliverHangupCommand( Guid wf_instance_id );
        void DeliverHoldEvent( Guid wf_instance_id );
        void DeliverUnholdCommand( Guid wf_instance_id );
        void DeliverUnholdEvent( Guid wf_instance_id );
        void DeliverHoldCommand( Guid wf_instance_id );
        void DeliverDivertCommand( Guid wf_instance_id );
        void DeliverDivertEvent( Guid wf_instance_id );
        void DeliverBlindTransferCommand( Guid wf_instance_id );
        void DeliverBlindTransferEvent( Guid wf_instance_id );
        void DeliverConsultativeTransferCommand( Guid wf_instance_id );
        void DeliverConsultativeTransferEvent( Guid wf_instance_id );
        void DeliverAbortCommand( Guid wf_instance_id );
        void DeliverInitAsIncoming( Guid wf_instance_id );
        void DeliverInitAsOutgoing( Guid wf_instance_id );
        void DeliverInitAsOutgoingAndDial( Guid wf_instance_id );
        void DeliverInitAsActive( Guid wf_instance_id );
        void DeliverInitAsHeld( Guid wf_instance_id );
        void DeliverInitAsTerminated( Guid wf_instance_id );

        #endregion WF side


        #region Command side


        /// <summary>
        /// Each of the fifteen Requested events has the same signature as the like-named command
        /// method on ICallWorkflowProxy, from QueryCall to Divert.
        /// </summary>
        event AsyncCaller QueryCallRequested;

        event AsyncCaller AcquireRequested;

        event AsyncCaller ReleaseRequested;

        event AsyncCaller HoldAllCallsRequested;

        event AsyncCaller DialRequested;

        event AsyncCaller HangupDialtoneCallRequested;

        event AsyncCaller HangupRequested;

        event AsyncCaller HoldRequested;

        event AsyncCaller UnholdRequested;

        event AsyncCaller BlindTransferRequested;

        event AsyncCaller ConsultativeTransferRequested;

        event AsyncCaller AnswerRequested;

        event AsyncCaller MonitorDeviceBeginRequested;


        event AsyncCaller MonitorDeviceEndRequested;
        

        event AsyncCaller DivertRequested;




        #endregion Command side



        #region Event side

        /// <summary>
        /// NotifyStateChanged on ICallWorkflowProxy has no Requested event here. This event, with
        /// CallStateChangedEventArgs, is the only state-change member.
        /// </summary>
        event EventHandler<CallStateChangedEventArgs> StateChanged;

        #endregion Event side


    }
}
