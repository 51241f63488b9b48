using System;
using System.Workflow.Activities;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    #region IFacilityWorkflowProxy

    /// <summary>
    /// Workflow contract for device wide features, not single calls.
    /// </summary>
    [ExternalDataExchange]
    public interface IFacilityWorkflowProxy
    {
        /// <summary>
        /// Acquire must come before the other dispatches; DispatchRelease ends it.
        /// </summary>
        void DispatchAcquire( Guid workflow_instance_id, IComparable queue_name );
        /// <summary>
        /// Should be at the and of acquiring workflow...
        /// </summary>
        /// <param name="workflow_instance_id"></param>
        /// <param name="queue_name"></param>
        void DispatchRelease( Guid workflow_instance_id, IComparable queue_name );




        /// <summary>
        /// Request DND from the switch...
        /// 
        /// XGUI States
        /// Which taks requests DND?
        /// 
        /// * ListenAndConnectActivity (applies to address book)
        /// * HistoryActivity (applies to history list)
        /// 
        /// When DND is request,
        /// before switching the address book, 
        /// the ListenAndConnectActivity waits for DND ACK.
        /// 
        /// DND service is just going to return an information about
        /// whether it's enabled or not
        /// </summary>
        /// <param name="workflow_instance_id"></param>
        /// <param name="queue_name"></param>
        void DispatchEnableDnd( Guid workflow_instance_id, IComparable queue_name );
        /// <summary>
        /// Replies arrive on the given queue, like DispatchEnableDnd.
        /// </summary>
        void DispatchDisableDnd( Guid workflow_instance_id, IComparable queue_name );


        /// <summary>
        /// Turns forwarding of all calls on or off for the device.
        /// </summary>
        void DispatchEnableCallForward( Guid workflow_instance_id, IComparable queue_name );
        void DispatchDisableCallForward( Guid workflow_instance_id, IComparable queue_name );
    }

    #endregion IFacilityWorkflowProxy











}
