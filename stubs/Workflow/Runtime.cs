// Stands in for Windows Workflow Foundation 3's System.Workflow.Runtime (runtime, instances, services,
// workflow queues), which Mono does not have. No persistence, tracking, validation or designer support:
// instances live in memory, each one runs on pool threads one work item at a time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime
    {
        readonly List<object> _services = new List<object>();
        readonly Dictionary<Guid, WorkflowInstance> _instances = new Dictionary<Guid, WorkflowInstance>();

        public bool IsStarted { get; private set; }

        public void AddService(object service)
        {
            ExternalDataExchangeService exchange = service as ExternalDataExchangeService;
            if (exchange != null)
                exchange.Runtime = this;
            lock (_services)
                _services.Add(service);
        }

        internal object GetService(Type serviceType)
        {
            lock (_services)
                foreach (object service in _services)
                    if (serviceType.IsInstanceOfType(service))
                        return service;
            return null;
        }

        /// <summary>
        /// Here this only sets the flag, while WF3's StartRuntime also starts the runtime services
        /// that were added and raises the Started event.
        /// </summary>
        public void StartRuntime() { IsStarted = true; }

        /// <summary>Stops the runtime; the instances in memory are dropped.</summary>
        public void StopRuntime()
        {
            // In this stub the instances are aborted and forgotten, whereas WF3 unloads each
            // instance, persisting it when a persistence service has been added.
            List<WorkflowInstance> all;
            lock (_instances)
            {
                all = new List<WorkflowInstance>(_instances.Values);
                _instances.Clear();
            }
            foreach (WorkflowInstance instance in all)
                instance.Abort();
            IsStarted = false;
        }

        public WorkflowInstance CreateWorkflow(Type workflowType)
        {
            return CreateWorkflow(workflowType, null);
        }

        /// <summary>Builds a new instance of the workflow type; each named parameter sets the root's property of that name.</summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            if (!IsStarted)
                StartRuntime();
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            if (namedArgumentValues != null)
                foreach (KeyValuePair<string, object> arg in namedArgumentValues)
                    workflowType.GetProperty(arg.Key).SetValue(root, arg.Value, null);
            WorkflowInstance instance = new WorkflowInstance(this, root);
            lock (_instances)
                _instances.Add(instance.InstanceId, instance);
            return instance;
        }

        public WorkflowInstance GetWorkflow(Guid instanceId)
        {
            lock (_instances)
            {
                WorkflowInstance instance;
                if (_instances.TryGetValue(instanceId, out instance))
                    return instance;
            }
            throw new InvalidOperationException("Workflow instance " + instanceId + " is not running.");
        }

        internal void Remove(WorkflowInstance instance)
        {
            lock (_instances)
                _instances.Remove(instance.InstanceId);
        }
    }

    public static class WorkflowEnvironment
    {
        [ThreadStatic]
        static WorkflowInstance _current;

        internal static WorkflowInstance Current { set { _current = value; } }

        /// <summary>The instance whose activity runs on this thread; throws elsewhere.</summary>
        public static Guid WorkflowInstanceId
        {
            get
            {
                if (_current == null)
                    throw new InvalidOperationException("No workflow instance runs on this thread.");
                return _current.InstanceId;
            }
        }
    }

    /// <summary>
    /// One running workflow. Everything it does (start, queue notifications) is a work item; the items
    /// run one after another on pool threads, never two at once.
    /// </summary>
    public sealed class WorkflowInstance
    {
        readonly Activity _root;
        readonly Queue<Action> _work = new Queue<Action>();
        bool _draining;
        bool _ended;

        internal readonly WorkflowRuntime Runtime;
        internal readonly WorkflowQueuingService QueuingService = new WorkflowQueuingService();
        internal readonly List<EventWaitActivity> Waiting = new List<EventWaitActivity>();
        internal readonly List<Timer> Timers = new List<Timer>();

        internal WorkflowInstance(WorkflowRuntime runtime, Activity root)
        {
            Runtime = runtime;
            _root = root;
            InstanceId = Guid.NewGuid();
            root.Instance = this;
            CreateEventQueues(root);
        }

        public Guid InstanceId { get; private set; }

        public Activity GetWorkflowDefinition() { return _root; }

        // Every external event the definition handles has its queue from the start, so an event
        // raised before a state listens for it waits there.
        void CreateEventQueues(Activity activity)
        {
            if (!activity.Enabled)
                return;
            HandleExternalEventActivity handler = activity as HandleExternalEventActivity;
            if (handler != null && !QueuingService.Exists(handler.QueueName))
                QueuingService.CreateWorkflowQueue(handler.QueueName, false);
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities)
                    CreateEventQueues(child);
        }

        public void Start()
        {
            Post(delegate { _root.Run(this, Ended); });
        }

        /// <summary>Adds an item to the named queue and schedules its delivery. Throws if there is no such queue.</summary>
        public void EnqueueItem(IComparable queueName, object item, object pendingWork, object workItem)
        {
            // The pendingWork and workItem arguments are ignored in this stub; in WF3 the runtime
            // hands workItem to pendingWork's Commit when the instance commits its work batch.
            QueuingService.GetWorkflowQueue(queueName).Add(item);
            Post(delegate { Deliver(queueName); });
        }

        void Deliver(IComparable queueName)
        {
            WorkflowQueue queue;
            if (!QueuingService.TryGet(queueName, out queue))
                return;
            foreach (EventHandler<QueueEventArgs> handler in queue.Subscribers())
            {
                Activity owner = handler.Target as Activity;
                try
                {
                    handler(new ActivityExecutionContext(this, owner), new QueueEventArgs(queueName));
                }
                catch (Exception fault)
                {
                    if (owner != null)
                        owner.Finish(this, fault);
                }
            }
            foreach (EventWaitActivity waiting in Waiting.ToArray())
                if (Equals(waiting.QueueName, queueName) && waiting.TryConsume(this))
                    break;
            StateMachineWorkflowActivity machine = _root as StateMachineWorkflowActivity;
            if (machine != null)
                machine.Dispatch(this);
        }

        void Ended(Exception fault)
        {
            if (fault != null)
                Trace.TraceError("Workflow " + InstanceId + " terminated: " + fault);
            Runtime.Remove(this);
            Abort();
        }

        internal void Abort()
        {
            lock (_work)
            {
                _ended = true;
                _work.Clear();
            }
            lock (Timers)
                foreach (Timer timer in Timers)
                    timer.Dispose();
        }

        void Post(Action action)
        {
            lock (_work)
            {
                if (_ended)
                    return;
                _work.Enqueue(action);
                if (_draining)
                    return;
                _draining = true;
            }
            ThreadPool.QueueUserWorkItem(Drain);
        }

        void Drain(object unused)
        {
            WorkflowEnvironment.Current = this;
            try
            {
                while (true)
                {
                    Action action;
                    lock (_work)
                    {
                        if (_work.Count == 0 || _ended)
                        {
                            _draining = false;
                            return;
                        }
                        action = _work.Dequeue();
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception fault)
                    {
                        Ended(fault);
                    }
                }
            }
            finally
            {
                WorkflowEnvironment.Current = null;
            }
        }
    }

    public class QueueEventArgs : EventArgs
    {
        internal QueueEventArgs(IComparable queueName) { QueueName = queueName; }

        public IComparable QueueName { get; private set; }
    }

    public class WorkflowQueue
    {
        readonly Queue<KeyValuePair<long, object>> _items = new Queue<KeyValuePair<long, object>>();
        static long _sequence;

        public event EventHandler<QueueEventArgs> QueueItemAvailable;

        internal void Add(object item)
        {
            lock (_items)
                _items.Enqueue(new KeyValuePair<long, object>(Interlocked.Increment(ref _sequence), item));
        }

        public object Dequeue()
        {
            lock (_items)
            {
                if (_items.Count == 0)
                    throw new InvalidOperationException("The workflow queue is empty.");
                return _items.Dequeue().Value;
            }
        }

        /// <summary>Arrival number of the oldest item, long.MaxValue when empty.</summary>
        internal long HeadSequence
        {
            get { lock (_items) return _items.Count > 0 ? _items.Peek().Key : long.MaxValue; }
        }

        internal EventHandler<QueueEventArgs>[] Subscribers()
        {
            EventHandler<QueueEventArgs> handlers = QueueItemAvailable;
            if (handlers == null)
                return new EventHandler<QueueEventArgs>[0];
            return Array.ConvertAll(handlers.GetInvocationList(), d => (EventHandler<QueueEventArgs>)d);
        }
    }

    /// <summary>The named queues of one workflow instance.</summary>
    public class WorkflowQueuingService
    {
        readonly Dictionary<IComparable, WorkflowQueue> _queues = new Dictionary<IComparable, WorkflowQueue>();

        public bool Exists(IComparable queueName)
        {
            lock (_queues)
                return _queues.ContainsKey(queueName);
        }

        public WorkflowQueue GetWorkflowQueue(IComparable queueName)
        {
            WorkflowQueue queue;
            if (!TryGet(queueName, out queue))
                throw new InvalidOperationException("Workflow queue '" + queueName + "' does not exist.");
            return queue;
        }

        public WorkflowQueue CreateWorkflowQueue(IComparable queueName, bool transactional)
        {
            WorkflowQueue queue = new WorkflowQueue();
            lock (_queues)
                _queues.Add(queueName, queue);
            return queue;
        }

        public void DeleteWorkflowQueue(IComparable queueName)
        {
            lock (_queues)
                _queues.Remove(queueName);
        }

        internal bool TryGet(IComparable queueName, out WorkflowQueue queue)
        {
            lock (_queues)
                return _queues.TryGetValue(queueName, out queue);
        }

        internal bool TryDequeue(IComparable queueName, out object item)
        {
            WorkflowQueue queue;
            item = null;
            if (!TryGet(queueName, out queue))
                return false;
            // Only the instance's own work items dequeue, so the head cannot go away in between.
            if (queue.HeadSequence == long.MaxValue)
                return false;
            item = queue.Dequeue();
            return true;
        }

        internal long HeadSequence(IComparable queueName)
        {
            WorkflowQueue queue;
            return TryGet(queueName, out queue) ? queue.HeadSequence : long.MaxValue;
        }
    }
}

// Namespaces the code imports without using a type from them.
namespace System.Workflow.Runtime.Hosting { internal static class NamespaceMarker { } }
namespace System.Workflow.Runtime.Tracking { internal static class NamespaceMarker { } }
