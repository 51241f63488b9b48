/*
 * Two workflow activities that start an asynchronous call and wait for its outcome on a workflow
 * queue of their own. Execute creates or reuses the queue, subscribes _queueItemAvailable, sets a
 * timer under the same name and invokes the ExecuteCode handler, then stays Executing. The first
 * item on the queue cancels the timer, unsubscribes, deletes the queue and either closes the
 * activity or throws UnsuccessfulAsyncCallException. The two classes differ in their proxy type.
 * Only AsynchronousMethodCallActivity catches exceptions from setup or the call so that it can
 * clean up before faulting.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Threading;

using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony.Activities
{
    #region AsynchronousMethodCallActivity

    /// <summary>
    /// Activity that stays open across an asynchronous call whose outcome is posted to its queue;
    /// its proxy is typed ICallWorkflowProxy.
    /// </summary>
    public class AsynchronousMethodCallActivity : Activity
    {
        public AsynchronousMethodCallActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets only the name; Timeout keeps TimeSpan.Zero until something assigns it.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "AsynchronousMethodCallActivity";
        }
        
        public static readonly DependencyProperty ExecuteCodeEvent = System.Workflow.ComponentModel.DependencyProperty.Register("ExecuteCode", typeof(AsyncCaller), typeof(AsynchronousMethodCallActivity));

        private AsyncCaller _executeCode;

        public event AsyncCaller ExecuteCode
        {
            // Synchronized on an instance accessor locks the activity object itself, so concurrent
            // adds and removes of ExecuteCode handlers do not overwrite each other's delegate
            // combination.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _executeCode += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _executeCode -= value;
            }
        }

        public static readonly DependencyProperty ProxyProperty = System.Workflow.ComponentModel.DependencyProperty.Register("Proxy", typeof(ICallWorkflowProxy), typeof(AsynchronousMethodCallActivity));

        /// <summary>
        /// BindUITypeEditor lets the workflow designer bind Proxy to another property; the value is
        /// kept in the dependency property store, not in a field.
        /// </summary>
        [DefaultValue(null)]
        [Editor(typeof(System.Workflow.ComponentModel.Design.BindUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public ICallWorkflowProxy Proxy
        {
            get
            {
                // The 'as' cast yields null for a missing or wrongly typed value, which Execute
                // treats as having no proxy and faults.
                return this.GetValue(ProxyProperty) as ICallWorkflowProxy;
            }
            set
            {
                this.SetValue(ProxyProperty, value);
            }
        }

        /// <summary>
        /// Passed unchanged to SetTimer each time Execute runs.
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }
        private TimeSpan _timeout;

        /// <summary>
        /// Each activity instance has its own queue name. The timer uses the same name, so a reply
        /// and a timeout arrive on one queue.
        /// </summary>
        Guid _queueName = Guid.NewGuid();

        /// <summary>
        /// Execute and the item handler both call this with _queueName; in the handler the queue
        /// already exists, so it returns the same queue that received the item.
        /// </summary>
        private WorkflowQueue _getQueue(IComparable queue_name, ActivityExecutionContext context)
        {
            WorkflowQueuingService qService = context.GetService<WorkflowQueuingService>();
            WorkflowQueue queue = null;
            if (qService.Exists(queue_name))
            {
                queue = qService.GetWorkflowQueue(queue_name);
            }
            else
            {
                // The queue is created transactional, so items are tied to the workflow's
                // persistence.
                queue = qService.CreateWorkflowQueue(queue_name, true);
            }
            return queue;
        }

        /// <summary>
        /// Returns null if the context offers no timer service; every caller dereferences the
        /// result directly, so one must be registered with the runtime.
        /// </summary>
        private IWorkflowTimerService _getTimerService(IServiceProvider service_provider)
        {
            return service_provider.GetService(typeof(IWorkflowTimerService)) as IWorkflowTimerService;
        }

        /// <summary>
        /// The Exists check makes deleting a queue that is already gone, or was never created, a
        /// no-op, and the catch path in Execute relies on that.
        /// </summary>
        private void _deleteQueue(IComparable queue_name,
                                  ActivityExecutionContext context)
        {
            WorkflowQueuingService qService = context.GetService<WorkflowQueuingService>();
            if (qService.Exists(queue_name))
            {
                qService.DeleteWorkflowQueue(queue_name);
            }
        }

        private void _queueItemAvailable(object sender, QueueEventArgs e)
        {
            // The workflow runtime passes the activity's execution context as the sender; it is
            // then used for the timer, the queue and CloseActivity.
            ActivityExecutionContext context = sender as ActivityExecutionContext;
            // Cancel first, so the timer cannot post a second item after the reply has been
            // handled.
            _getTimerService(context).CancelTimer(_queueName);
            WorkflowQueue queue = _getQueue(_queueName, context);
            // Unsubscribe before deleting the queue. The activity handles exactly one item per
            // execution.
            queue.QueueItemAvailable -= _queueItemAvailable;

            // Only one item is taken: with the handler removed and the queue deleted just after,
            // nothing later on this name reaches the activity.
            AsyncCallEventArgs async_call_args = queue.Dequeue() as AsyncCallEventArgs;
            // Deleting after the dequeue keeps the item; if Execute runs again, _getQueue finds no
            // queue and creates a new one under the same name.
            _deleteQueue(_queueName, context);

            if (async_call_args.Success)
            {
                // CloseActivity moves the activity from Executing to Closed, so the parent
                // workflow continues.
                context.CloseActivity();
            }
            else
            {
                // A failed call faults the activity through this exception instead of closing it.
                throw new UnsuccessfulAsyncCallException();
            }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ActivityExecutionStatus status = ActivityExecutionStatus.Closed;
            // Without a proxy the activity faults immediately and nothing is called.
            if (Proxy == null)
            {
                // Need the proxy to get the call id.
                status = ActivityExecutionStatus.Faulting;
            }
            else
            {
                try
                {
                    // With no handler, nothing is set up, so there is no queue or timer to clean
                    // up.
                    if (_executeCode != null)
                    {
                        // The queue, subscription and timer are set up before the call, so a reply
                        // arriving at once is not missed.
                        WorkflowQueue queue = _getQueue(_queueName, executionContext);
                        queue.QueueItemAvailable += _queueItemAvailable;
                        // Named after the queue, so an expired timer also arrives as an item here
                        // and goes through _queueItemAvailable like a reply.
                        _getTimerService(executionContext).SetTimer(_queueName, _timeout);

                        // The handler receives the workflow instance id and the queue name, which
                        // together address this activity's queue for the reply.
                        _executeCode(WorkflowInstanceId, _queueName);
                        // Executing keeps the activity open until _queueItemAvailable closes it or
                        // throws.
                        status = ActivityExecutionStatus.Executing;
                    }
                }
                catch (Exception)
                {
                    // Cleanup runs whichever setup step threw, so each step here must cope with
                    // state that was never created; the Exists check skips unsubscribing when no
                    // queue exists.
                    _getTimerService(executionContext).CancelTimer(_queueName);
                    WorkflowQueuingService qService = executionContext.GetService<WorkflowQueuingService>();
                    if (qService.Exists(_queueName))
                    {
                        qService.GetWorkflowQueue(_queueName).QueueItemAvailable -= _queueItemAvailable;
                    }
                    _deleteQueue(_queueName, executionContext);
                    // Faults as a failed reply does, so the workflow's fault handlers take over.
                    throw new UnsuccessfulAsyncCallException();
                }
            }
            // With no ExecuteCode handler the activity closes at once without waiting.
            return status;
        }

    }
    
    #endregion

    #region FacilityAsynchronousMethodCallActivity

    /// <summary>
    /// Same pattern as AsynchronousMethodCallActivity, with the proxy typed IFacilityWorkflowProxy;
    /// each instance keeps its own queue name, timeout and handler.
    /// </summary>
    public class FacilityAsynchronousMethodCallActivity : Activity
    {
        public FacilityAsynchronousMethodCallActivity()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Name = "FacilityAsynchronousMethodCallActivity";
        }
        
        public static readonly DependencyProperty ExecuteCodeEvent = System.Workflow.ComponentModel.DependencyProperty.Register("ExecuteCode", typeof(AsyncCaller), typeof(FacilityAsynchronousMethodCallActivity));

        private AsyncCaller _executeCode;

        public event AsyncCaller ExecuteCode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _executeCode += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _executeCode -= value;
            }
        }

        public static readonly DependencyProperty ProxyProperty = System.Workflow.ComponentModel.DependencyProperty.Register("Proxy", typeof(IFacilityWorkflowProxy), typeof(FacilityAsynchronousMethodCallActivity));

        [Editor(typeof(System.Workflow.ComponentModel.Design.BindUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(null)]
        public IFacilityWorkflowProxy Proxy
        {
            get 
            { 
                return this.GetValue(ProxyProperty) as IFacilityWorkflowProxy; 
            }
            set 
            { 
                this.SetValue(ProxyProperty, value); 
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }
        private TimeSpan _timeout;

        /// <summary>
        /// A new name for each activity instance, used by both the queue and the timer.
        /// </summary>
        Guid _queueName = Guid.NewGuid();

        private WorkflowQueue _getQueue(IComparable queue_name, ActivityExecutionContext context)
        {
            WorkflowQueuingService qService = context.GetService<WorkflowQueuingService>();
            WorkflowQueue queue = null;
            if (qService.Exists(queue_name))
            {
                queue = qService.GetWorkflowQueue(queue_name);
            }
            else
            {
                queue = qService.CreateWorkflowQueue(queue_name, true);
            }
            return queue;
        }

        private IWorkflowTimerService _getTimerService(IServiceProvider service_provider)
        {
            return service_provider.GetService(typeof(IWorkflowTimerService)) as IWorkflowTimerService;
        }

        private void _deleteQueue(IComparable queue_name,
                                  ActivityExecutionContext context)
        {
            WorkflowQueuingService qService = context.GetService<WorkflowQueuingService>();
            if (qService.Exists(queue_name))
            {
                qService.DeleteWorkflowQueue(queue_name);
            }
        }

        /// <summary>
        /// Same sequence as AsynchronousMethodCallActivity's handler: cancel the timer,
        /// unsubscribe, take one item, delete the queue, then close or throw.
        /// </summary>
        private void _queueItemAvailable(object sender, QueueEventArgs e)
        {
            ActivityExecutionContext context = sender as ActivityExecutionContext;
            _getTimerService(context).CancelTimer(_queueName);
            WorkflowQueue queue = _getQueue(_queueName, context);
            queue.QueueItemAvailable -= _queueItemAvailable;

            AsyncCallEventArgs async_call_args = queue.Dequeue() as AsyncCallEventArgs;
            _deleteQueue(_queueName, context);

            if (async_call_args.Success)
            {
                context.CloseActivity();
            }
            else
            {
                // Thrown from the queue callback, this faults the activity instead of closing it.
                throw new UnsuccessfulAsyncCallException();
            }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ActivityExecutionStatus status = ActivityExecutionStatus.Closed;
            // Same flow as AsynchronousMethodCallActivity, but exceptions from setup or the call
            // are not caught here; they fault the activity.
            if (Proxy == null)
            {
                // Need the proxy to get the call id.
                status = ActivityExecutionStatus.Faulting;
                  
            }
            else if (_executeCode != null)
            {
                // The subscription and timer are registered before _executeCode runs, so a fast
                // reply still finds the handler.
                WorkflowQueue queue = _getQueue(_queueName, executionContext);
                queue.QueueItemAvailable += _queueItemAvailable;
                _getTimerService(executionContext).SetTimer(_queueName, _timeout);

                _executeCode(WorkflowInstanceId, _queueName);
                // The activity stays Executing until an item arrives on the queue, either the
                // reply or the timer.
                status = ActivityExecutionStatus.Executing;
            }

            // Closed when there is no ExecuteCode handler, Faulting without a proxy, otherwise
            // Executing.
            return status;
   
        }

    }

    #endregion
}
