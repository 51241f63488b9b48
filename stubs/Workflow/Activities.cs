// Stands in for Windows Workflow Foundation 3's System.Workflow.Activities (state machine, event, delay,
// code and set-state activities, external data exchange), which Mono does not have. Only what the
// LANCTE workflows use is here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity { }

    /// <summary>The root of a sequential workflow: runs its children in order, then closes the workflow.</summary>
    public class SequentialWorkflowActivity : SequenceActivity { }

    public sealed class EventDrivenActivity : CompositeActivity { }

    public sealed class StateInitializationActivity : CompositeActivity { }

    public sealed class StateFinalizationActivity : CompositeActivity { }

    public class StateActivity : CompositeActivity { }

    public sealed class CodeActivity : Activity
    {
        public event EventHandler ExecuteCode;

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            if (ExecuteCode != null)
                ExecuteCode(this, EventArgs.Empty);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Names the state the machine moves to once the running branch has ended.</summary>
    public sealed class SetStateActivity : Activity
    {
        public string TargetStateName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ((StateMachineWorkflowActivity)Root).NextStateName = TargetStateName;
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// An activity that closes when an item is on its queue: as first child of an event-driven branch
    /// it is the event the branch waits for.
    /// </summary>
    public abstract class EventWaitActivity : Activity
    {
        internal EventWaitActivity() { }

        internal abstract IComparable QueueName { get; }

        /// <summary>Starts listening (called when a state holding this event is entered).</summary>
        internal virtual void Subscribe(WorkflowInstance instance) { }

        /// <summary>Stops listening (called when the state is left).</summary>
        internal virtual void Unsubscribe(WorkflowInstance instance) { }

        /// <summary>Takes the item that woke this activity.</summary>
        internal virtual void Consume(object item) { }

        internal override void Run(WorkflowInstance instance, Action<Exception> done)
        {
            Begin(done);
            Subscribe(instance);
            instance.Waiting.Add(this);
            TryConsume(instance);
        }

        /// <summary>Closes the activity if its queue holds an item; false while it has to go on waiting.</summary>
        internal bool TryConsume(WorkflowInstance instance)
        {
            object item;
            if (!instance.QueuingService.TryDequeue(QueueName, out item))
                return false;
            instance.Waiting.Remove(this);
            Exception fault = null;
            try
            {
                Consume(item);
            }
            catch (Exception e)
            {
                fault = e;
            }
            Unsubscribe(instance);
            Finish(instance, fault);
            return true;
        }
    }

    /// <summary>Waits TimeoutDuration; the timer puts an item on this activity's own queue.</summary>
    public sealed class DelayActivity : EventWaitActivity
    {
        readonly Guid _queueName = Guid.NewGuid();
        Timer _timer;

        public TimeSpan TimeoutDuration { get; set; }

        internal override IComparable QueueName { get { return _queueName; } }

        internal override void Subscribe(WorkflowInstance instance)
        {
            if (_timer != null)
                return;
            if (!instance.QueuingService.Exists(_queueName))
                instance.QueuingService.CreateWorkflowQueue(_queueName, false);
            _timer = new Timer(delegate
            {
                try { instance.EnqueueItem(_queueName, TimeoutDuration, null, null); }
                catch (InvalidOperationException) { } // the state was left or the instance ended meanwhile
            }, null, TimeoutDuration, TimeSpan.FromMilliseconds(-1));
            lock (instance.Timers)
                instance.Timers.Add(_timer);
        }

        internal override void Unsubscribe(WorkflowInstance instance)
        {
            if (_timer == null)
                return;
            _timer.Dispose();
            lock (instance.Timers)
                instance.Timers.Remove(_timer);
            _timer = null;
            if (instance.QueuingService.Exists(_queueName))
                instance.QueuingService.DeleteWorkflowQueue(_queueName);
        }
    }

    /// <summary>
    /// Waits for EventName of InterfaceType raised through the ExternalDataExchangeService, then
    /// hands the event's sender and e to the parameter bindings of the same name.
    /// </summary>
    public sealed class HandleExternalEventActivity : EventWaitActivity
    {
        readonly WorkflowParameterBindingCollection _parameterBindings = new WorkflowParameterBindingCollection();

        public Type InterfaceType { get; set; }
        public string EventName { get; set; }
        public WorkflowParameterBindingCollection ParameterBindings { get { return _parameterBindings; } }

        internal override IComparable QueueName { get { return ExternalDataExchangeService.QueueNameOf(InterfaceType, EventName); } }

        internal override void Consume(object item)
        {
            ExternalEventMessage message = (ExternalEventMessage)item;
            foreach (WorkflowParameterBinding binding in _parameterBindings)
            {
                binding.Owner = this;
                if (binding.ParameterName == "sender")
                    binding.SetValue(WorkflowParameterBinding.ValueProperty, message.Sender);
                else if (binding.ParameterName == "e")
                    binding.SetValue(WorkflowParameterBinding.ValueProperty, message.Args);
            }
        }
    }

    /// <summary>
    /// The root of a state-machine workflow. It enters InitialStateName (running the state's
    /// initialization), then runs one event-driven branch at a time, the one whose event arrived
    /// first; events that arrive meanwhile stay queued. A SetState in the branch moves the machine on
    /// when the branch ends: the old state's finalization runs, then the new state is entered (also
    /// when it is the same state). Entering CompletedStateName closes the workflow. A fault no
    /// handler takes terminates the instance.
    /// </summary>
    public class StateMachineWorkflowActivity : StateActivity
    {
        StateActivity _current;
        bool _busy;
        Action<Exception> _end;

        public string InitialStateName { get; set; }
        public string CompletedStateName { get; set; }
        public ActivityCondition DynamicUpdateCondition { get; set; }

        internal string NextStateName;

        internal override void Run(WorkflowInstance instance, Action<Exception> done)
        {
            Begin(done);
            _end = done;
            Enter(instance, InitialStateName);
        }

        StateActivity State(string name)
        {
            foreach (Activity a in Activities)
                if (a is StateActivity && a.Name == name)
                    return (StateActivity)a;
            throw new InvalidOperationException("No state named '" + name + "'.");
        }

        static T Child<T>(StateActivity state) where T : Activity
        {
            foreach (Activity a in state.Activities)
                if (a is T && a.Enabled)
                    return (T)a;
            return null;
        }

        void Enter(WorkflowInstance instance, string name)
        {
            _current = State(name);
            if (name == CompletedStateName)
            {
                _current = null;
                Finish(instance, null);
                return;
            }
            StateInitializationActivity init = Child<StateInitializationActivity>(_current);
            if (init == null)
            {
                Listen(instance);
                return;
            }
            _busy = true;
            init.Run(instance, delegate(Exception fault) { BranchEnded(instance, fault); });
        }

        void BranchEnded(WorkflowInstance instance, Exception fault)
        {
            _busy = false;
            if (fault != null)
            {
                Fail(fault);
                return;
            }
            string next = NextStateName;
            NextStateName = null;
            if (next == null)
            {
                Listen(instance);
                return;
            }
            foreach (EventDrivenActivity branch in Branches())
                ((EventWaitActivity)branch.Activities[0]).Unsubscribe(instance);
            StateFinalizationActivity leave = Child<StateFinalizationActivity>(_current);
            if (leave == null)
            {
                Enter(instance, next);
                return;
            }
            _busy = true;
            leave.Run(instance, delegate(Exception leaveFault)
            {
                _busy = false;
                if (leaveFault != null)
                    Fail(leaveFault);
                else
                    Enter(instance, next);
            });
        }

        void Fail(Exception fault)
        {
            _current = null;
            Status = ActivityExecutionStatus.Faulting;
            _end(fault);
        }

        IEnumerable<EventDrivenActivity> Branches()
        {
            foreach (Activity a in _current.Activities)
            {
                EventDrivenActivity branch = a as EventDrivenActivity;
                if (branch != null && branch.Enabled && branch.Activities.Count > 0
                    && branch.Activities[0] is EventWaitActivity && branch.Activities[0].Enabled)
                    yield return branch;
            }
        }

        void Listen(WorkflowInstance instance)
        {
            foreach (EventDrivenActivity branch in Branches())
                ((EventWaitActivity)branch.Activities[0]).Subscribe(instance);
            Dispatch(instance);
        }

        /// <summary>Starts the branch whose event came first, if the machine is idle in a state.</summary>
        internal void Dispatch(WorkflowInstance instance)
        {
            if (_busy || _current == null)
                return;
            EventDrivenActivity first = null;
            long firstSeq = long.MaxValue;
            foreach (EventDrivenActivity branch in Branches())
            {
                long seq = instance.QueuingService.HeadSequence(((EventWaitActivity)branch.Activities[0]).QueueName);
                if (seq < firstSeq)
                {
                    first = branch;
                    firstSeq = seq;
                }
            }
            if (first == null)
                return;
            _busy = true;
            first.Run(instance, delegate(Exception fault) { BranchEnded(instance, fault); });
        }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute { }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId) { InstanceId = instanceId; }

        public Guid InstanceId { get; set; }
        public bool WaitForIdle { get; set; }
    }

    internal sealed class ExternalEventMessage
    {
        internal object Sender;
        internal ExternalDataEventArgs Args;
    }

    /// <summary>
    /// Listens to the events of each [ExternalDataExchange] interface a registered service object
    /// implements, and queues each raised event to the workflow instance named by e.InstanceId.
    /// </summary>
    public class ExternalDataExchangeService
    {
        internal WorkflowRuntime Runtime;

        internal static IComparable QueueNameOf(Type interfaceType, string eventName)
        {
            return interfaceType.FullName + "." + eventName;
        }

        public void AddService(object service)
        {
            foreach (Type face in service.GetType().GetInterfaces())
            {
                if (!face.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                    continue;
                foreach (EventInfo ev in face.GetEvents())
                {
                    Route route = new Route(this, QueueNameOf(face, ev.Name));
                    ev.AddEventHandler(service, Delegate.CreateDelegate(ev.EventHandlerType, route, Route.Raised));
                }
            }
        }

        sealed class Route
        {
            readonly ExternalDataExchangeService _owner;
            readonly IComparable _queueName;
            internal static readonly MethodInfo Raised = typeof(Route).GetMethod("OnRaised", BindingFlags.Instance | BindingFlags.NonPublic);

            internal Route(ExternalDataExchangeService owner, IComparable queue_name)
            {
                _owner = owner;
                _queueName = queue_name;
            }

            // Throws to the raiser when the instance is unknown or ended, as WF3 does. A stopped
            // runtime leaves the event to the other runtimes the same service was added to.
            void OnRaised(object sender, ExternalDataEventArgs e)
            {
                if (!_owner.Runtime.IsStarted)
                    return;
                _owner.Runtime.GetWorkflow(e.InstanceId).EnqueueItem(_queueName,
                    new ExternalEventMessage { Sender = sender, Args = e }, null, null);
            }
        }
    }

    /// <summary>A handle on a running state-machine workflow.</summary>
    public sealed class StateMachineWorkflowInstance
    {
        readonly WorkflowRuntime _runtime;

        public StateMachineWorkflowInstance(WorkflowRuntime runtime, Guid instanceId)
        {
            _runtime = runtime;
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }

        public WorkflowInstance WorkflowInstance { get { return _runtime.GetWorkflow(InstanceId); } }
    }
}

namespace System.Workflow.Activities.Rules { internal static class NamespaceMarker { } }
