using System;
using System.Collections.Generic;
using System.Workflow.Runtime;
using System.Threading;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// WorkflowTimerService - 
    /// an implementation of a timer service using simple  
    /// .NET threading mechanisms (System.Threading.Timer).
    /// </summary>
    public class WorkflowTimerService : IWorkflowTimerService
    {
        /// <summary>
        /// Workflow runtime the timeout events are delivered to.
        /// </summary>    
        WorkflowRuntime _workflowRuntime;


        /// <summary>
        /// Dictionary of outstanding timers.
        /// </summary>
        Dictionary<IComparable, Timer> _timers = new Dictionary<IComparable, Timer>();



        /// <summary>
        /// The runtime must be the one hosting the workflows that call SetTimer, since the timer
        /// callback looks instances up in it by id.
        /// </summary>
        public WorkflowTimerService( WorkflowRuntime runtime )
        {
            _workflowRuntime = runtime;
        }



        /// <summary>
        /// Starts a timer that enqueues a timeout event to the calling workflow instance when it expires.
        /// </summary>
        /// <param name="queue_name"></param>
        /// <param name="duration"></param>
        public void SetTimer( IComparable queue_name, TimeSpan duration )
        {
            /// Get the current instance id. 
            /// Don't call WorkflowEnvironment.WorkflowInstanceId within timer thread - it throws an exception.
            Guid instance_id = WorkflowEnvironment.WorkflowInstanceId;
            /// No time means no timer - deliver the event immediately.

            if ( double.Epsilon < Math.Abs( duration.TotalMilliseconds ) )
            {
                /// Create new timer callback.
                TimerCallback callback = delegate( Object o )
                {
                    // Failures to find or enqueue to the instance are swallowed; the workflow then
                    // never sees the timeout, but the timer is still removed below.
                    try
                    {
                        /// Get the instance and use it to raise an event.                        
                        WorkflowInstance instance = _workflowRuntime.GetWorkflow( instance_id );
                        // The call whose step got no reply keeps that as its last error.
                        LANCTECall call = LANCTECall.GetCallByWorkflowInstanceId( instance_id );
                        if ( call != null )
                            call.DispatchCallUpdate( clr_CteApi.clr_CteError.me_RESPONSE_TIMEOUT );
                        // The timeout event goes to the queue named by queue_name, so the waiting
                        // activity must listen on that same queue.
                        instance.EnqueueItem( queue_name, new AsyncCallEventArgsTimeout(), null, null );
                    }
                    catch { }                    
                    finally
                    {
                        // Runs on a thread pool thread, so the dictionary is guarded by the same
                        // lock CancelTimer uses.
                        lock ( this )
                        {
                            /// Dispose the timer as we don't need it any longer, it has expired.                                
                            if ( _timers.ContainsKey( queue_name ) )
                            {
                                // If CancelTimer already removed this entry, nothing is disposed
                                // twice here.
                                _timers[ queue_name ].Dispose();
                                _timers.Remove( queue_name );
                            }
                        }
                    }
                };
                // Add throws if queue_name already has a live timer, so a second SetTimer on one
                // queue must wait for expiry or CancelTimer; that timer has already been started.
                // The timer is made under the lock, so its callback, which takes the same lock,
                // always finds it in the list.
                lock ( this )
                {
                    /// Create new timer
                    Timer timer = new Timer( callback, null, duration, new TimeSpan( -1 ) );
                    /// Add the timer to the list of active timers.
                    _timers.Add( queue_name, timer ); 
                }
            }
            else
            {
                /// Get the instance and use it to raise an event.
                WorkflowInstance instance = _workflowRuntime.GetWorkflow( instance_id );
                // A zero duration times out at once.
                instance.EnqueueItem( queue_name, new AsyncCallEventArgsTimeout(), null, null );
            }
            
        }




        /// <summary>
        /// Stops the timer...
        /// </summary>
        /// <param name="queue_name"></param>
        public void CancelTimer( IComparable queue_name )
        {
            // Cancelling an unknown or already expired queue name does nothing; a callback already
            // running may still enqueue its timeout.
            lock ( this )
            {
                /// Dispose the timer and forget it
                if ( _timers.ContainsKey( queue_name ) )
                {
                    // Disposing stops any later firing; the entry is removed so the same queue
                    // name can get a new timer.
                    _timers[ queue_name ].Dispose();
                    _timers.Remove( queue_name );
                }
            }
        }

    }



}
