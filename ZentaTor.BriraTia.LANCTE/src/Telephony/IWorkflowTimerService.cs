using System;
using System.Workflow.Activities;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// Timers serve as an awareness dependancy - dependance of process response
    /// upon an event timeout. For example, the first step in a dateflow described could
    /// be data recievement. The second step could be a data processment. If the first stage
    /// of the process - data reciever task doesn't recieved the data, but releases itself after
    /// some timeout - the process itself could continue in spite of the data unavailability.
    /// </summary>
    public interface IWorkflowTimerService
    {
        /// <summary>
        /// Sends a timeout to queue_name after duration; a zero duration delivers it immediately.
        /// </summary>
        void SetTimer( IComparable queue_name, TimeSpan duration );
        /// <summary>
        /// Stops a pending timer for that queue name.
        /// </summary>
        void CancelTimer( IComparable queue_name );
    }

}
