using System;
using System.Workflow.Activities;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// Workflow side contract for one call; events are delivered into a workflow instance, methods
    /// are called from it.
    /// </summary>
    [ExternalDataExchange]
    public interface ICallWorkflowProxy
    {
        /// <summary>
        /// Posted to notify about answer action for NOT wf-initiated calls. aka
        /// Not a command but an event indicating that
        /// a active call appeared.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> AnswerEvent;

        /// <summary>
        /// Command events are issued on the workflow's own request, Event ones report changes the
        /// workflow did not start.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> AnswerCommand;

        /// <summary>
        /// Posted to notify about hangup/termination/drop/ action for NOT wf-initiated calls. aka
        /// Not a command but an event indicating that
        /// a call should be aborted for immidiate and be gone forever.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> HangupEvent;


        event EventHandler<ExternalDataEventArgs> HangupCommand;



        /// <summary>
        /// Posted to notify about hang / hold acction at farend for NOT wf-initiated calls. aka
        /// Not a command but an event indicating that
        /// a call has been placed on hold, afregn party - not us.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> HoldEvent;


        /// <summary>
        /// Hold and unhold come as a command and an event pair, like the other operations.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> UnholdCommand;

        event EventHandler<ExternalDataEventArgs> UnholdEvent;

        event EventHandler<ExternalDataEventArgs> HoldCommand;


        /// <summary>
        /// Sends an offered call elsewhere without answering it.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> DivertCommand;

        /// <summary>
        /// Signalling endpoint
        /// </summary>
        event EventHandler<ExternalDataEventArgs> DivertEvent;

        event EventHandler<ExternalDataEventArgs> BlindTransferCommand;

        /// <summary>
        /// Signalling endpoint
        /// </summary>
        event EventHandler<ExternalDataEventArgs> BlindTransferEvent;



        event EventHandler<ExternalDataEventArgs> ConsultativeTransferCommand;

        /// <summary>
        /// Signalling endpoint
        /// </summary>
        event EventHandler<ExternalDataEventArgs> ConsultativeTransferEvent;




        /// <summary>
        /// Ends the call at once regardless of its state.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> AbortCommand;

        
        // init specific events to workflow



        event EventHandler<ExternalDataEventArgs> InitAsIncoming;

        /// <summary>
        /// The Init events set the starting state of a new call workflow to match the call found on
        /// the phone.
        /// </summary>
        event EventHandler<ExternalDataEventArgs> InitAsOutgoingAndDial;

        event EventHandler<ExternalDataEventArgs> InitAsOutgoing;          
        
        event EventHandler<ExternalDataEventArgs> InitAsActive;

        event EventHandler<ExternalDataEventArgs> InitAsHeld;

        event EventHandler<ExternalDataEventArgs> InitAsTerminated;




        // command side


        void QueryCall( Guid wf_instance_id, IComparable queue_name );




        /// <summary>
        /// Each command carries the workflow id and queue name so the reply reaches the waiting
        /// activity.
        /// </summary>
        void Acquire( Guid wf_instance_id, IComparable queue_name );




        /// <summary>
        /// Releasing the phone in LANCTE context actually means stop monitoring it.
        /// This would close related calls. And if any calls still exist on the phone,
        /// we shouldn't worry, since CTE implies that it aggregates calls together, so that
        /// a future MonitorDeviceBegin would fetch them by issuing ON_EXISTING_CALL Asynchronous events
        /// </summary>
        /// <param name="wf_instance_id"></param>
        /// <param name="queue_name"></param>
        void Release( Guid wf_instance_id, IComparable queue_name );


        /// <summary>
        /// Holds all calls on the device, for example before a new call.
        /// </summary>
        void HoldAllCalls( Guid wf_instance_id, IComparable queue_name );


        void Dial( Guid wf_instance_id, IComparable queue_name );



        /// <summary>
        /// Drops a call still at dial tone that was never connected.
        /// </summary>
        void HangupDialtoneCall( Guid wf_instance_id, IComparable queue_name );



        void Hangup( Guid wf_instance_id, IComparable queue_name );






        void Hold( Guid wf_instance_id, IComparable queue_name );

        void Unhold( Guid wf_instance_id, IComparable queue_name );




        void BlindTransfer( Guid wf_instance_id, IComparable queue_name );



        void ConsultativeTransfer( Guid wf_instance_id, IComparable queue_name );


        /// <summary>
        /// After receiving EventOffered
        /// When receiving, accept the call - change the state to answered call.
        /// </summary>
        /// <param name="wf_instance_id"></param>
        /// <param name="queue_name"></param>
        void Answer( Guid wf_instance_id, IComparable queue_name );

        /// <summary>
        /// Do we need to ack the offered call?
        /// </summary>
        /// <param name="wf_instance_id"></param>
        /// <param name="queue_name"></param>
        void Divert( Guid wf_instance_id, IComparable queue_name );



        /// <summary>
        /// Start and stop presence monitoring of the device.
        /// </summary>
        void MonitorDeviceBegin( Guid wf_instance_id, IComparable queue_name );

        
        void MonitorDeviceEnd( Guid wf_instance_id, IComparable queue_name );


        /// <summary>
        /// When entering any LANCTE call state the call should invoke this method to use it's proxy.
        /// Overkill probably becouse in xml we can bind every particular event to multiple endpoints.
        /// Other way (used here) would be to specify single endpoint and then differenciate using
        /// CallState - but that is bad since it binds this endpoint to the LANCTE.LANCTECallState enum
        /// which can be extended...
        /// </summary>
        /// <param name="wf_instance_id"></param>
        /// <param name="old_state"></param>
        /// <param name="new_state"></param>
        void NotifyStateChanged( Guid wf_instance_id, LANCTECallState old_state, LANCTECallState new_state );


    }

}
