// Stands in for Windows Workflow Foundation 3's System.Workflow.ComponentModel (activity model, bindings,
// fault handling), which Mono does not have. Only the members the LANCTE workflows use are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed, Compensating, Faulting }

    public abstract class ActivityCondition { }

    public sealed class DependencyProperty
    {
        readonly string _name;
        DependencyProperty(string name) { _name = name; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty(ownerType.FullName + "." + name);
        }

        public override string ToString() { return _name; }
    }

    /// <summary>Holds property values; a value that is an ActivityBind is read and written through the bind.</summary>
    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        /// <summary>The activity from which a bind on this object is resolved.</summary>
        internal abstract Activity BindOwner { get; }

        public object GetValue(DependencyProperty property)
        {
            object value;
            _values.TryGetValue(property, out value);
            ActivityBind bind = value as ActivityBind;
            return bind != null ? bind.GetRuntimeValue(BindOwner) : value;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            object current;
            _values.TryGetValue(property, out current);
            ActivityBind bind = current as ActivityBind;
            if (bind != null)
                bind.SetRuntimeValue(BindOwner, value);
            else
                _values[property] = value;
        }

        public void SetBinding(DependencyProperty property, ActivityBind bind)
        {
            _values[property] = bind;
        }
    }

    /// <summary>Points at a property (Path) of the activity called Name in the same workflow.</summary>
    public sealed class ActivityBind
    {
        public string Name { get; set; }
        public string Path { get; set; }

        object Target(Activity from, out System.Reflection.PropertyInfo property)
        {
            object target = from.Root.Find(Name);
            if (target == null)
                throw new InvalidOperationException("ActivityBind: no activity named '" + Name + "'.");
            string[] parts = Path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
                target = target.GetType().GetProperty(parts[i]).GetValue(target, null);
            property = target.GetType().GetProperty(parts[parts.Length - 1]);
            return target;
        }

        internal object GetRuntimeValue(Activity from)
        {
            System.Reflection.PropertyInfo property;
            object target = Target(from, out property);
            return property.GetValue(target, null);
        }

        internal void SetRuntimeValue(Activity from, object value)
        {
            System.Reflection.PropertyInfo property;
            object target = Target(from, out property);
            property.SetValue(target, value, null);
        }
    }

    /// <summary>Binds one parameter of a handled event (sender or e) to a value or an ActivityBind.</summary>
    public sealed class WorkflowParameterBinding : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        internal Activity Owner;
        internal override Activity BindOwner { get { return Owner; } }

        public string ParameterName { get; set; }
    }

    public sealed class WorkflowParameterBindingCollection : Collection<WorkflowParameterBinding> { }

    public sealed class ActivityCollection : Collection<Activity>
    {
        readonly CompositeActivity _owner;
        internal ActivityCollection(CompositeActivity owner) { _owner = owner; }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Passed to an activity while it runs: gives the workflow's services and closes the activity.
    /// </summary>
    public sealed class ActivityExecutionContext : IServiceProvider
    {
        readonly WorkflowInstance _instance;
        readonly Activity _activity;

        internal ActivityExecutionContext(WorkflowInstance instance, Activity activity)
        {
            _instance = instance;
            _activity = activity;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(WorkflowQueuingService))
                return _instance.QueuingService;
            return _instance.Runtime.GetService(serviceType);
        }

        public T GetService<T>() { return (T)GetService(typeof(T)); }

        public void CloseActivity() { _activity.Finish(_instance, null); }
    }

    public class Activity : DependencyObject
    {
        Action<Exception> _done;
        internal ActivityExecutionStatus Status = ActivityExecutionStatus.Initialized;
        internal WorkflowInstance Instance; // set on the root only

        public Activity() { Enabled = true; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public CompositeActivity Parent { get; internal set; }

        internal override Activity BindOwner { get { return this; } }

        internal Activity Root
        {
            get { Activity a = this; while (a.Parent != null) a = a.Parent; return a; }
        }

        internal virtual Activity Find(string name) { return Name == name ? this : null; }

        protected Guid WorkflowInstanceId { get { return Root.Instance.InstanceId; } }

        protected virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        protected virtual void OnClosed(IServiceProvider provider) { }

        /// <summary>
        /// Runs the activity; done gets null once it closes, or the fault it raised. An activity that
        /// returns Executing stays open until its context's CloseActivity or a fault from its queue handler.
        /// </summary>
        internal virtual void Run(WorkflowInstance instance, Action<Exception> done)
        {
            Begin(done);
            ActivityExecutionStatus status;
            try
            {
                status = Execute(new ActivityExecutionContext(instance, this));
            }
            catch (Exception fault)
            {
                Finish(instance, fault);
                return;
            }
            if (status == ActivityExecutionStatus.Closed)
                Finish(instance, null);
            else if (status != ActivityExecutionStatus.Executing)
                Finish(instance, new InvalidOperationException("Activity '" + Name + "' returned " + status + " from Execute."));
        }

        internal void Begin(Action<Exception> done)
        {
            Status = ActivityExecutionStatus.Executing;
            _done = done;
        }

        /// <summary>Closes the activity (a late call on an activity no longer running does nothing).</summary>
        internal void Finish(WorkflowInstance instance, Exception fault)
        {
            if (Status != ActivityExecutionStatus.Executing)
                return;
            Status = ActivityExecutionStatus.Closed;
            Action<Exception> done = _done;
            _done = null;
            OnClosed(new ActivityExecutionContext(instance, this));
            done(fault);
        }
    }

    /// <summary>Runs its enabled children in order; a child's fault goes to this activity's fault handlers.</summary>
    public class CompositeActivity : Activity
    {
        readonly ActivityCollection _activities;

        public CompositeActivity() { _activities = new ActivityCollection(this); }

        public ActivityCollection Activities { get { return _activities; } }

        protected bool CanModifyActivities { get; set; }

        internal override Activity Find(string name)
        {
            if (Name == name)
                return this;
            foreach (Activity child in _activities)
            {
                Activity found = child.Find(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override void Run(WorkflowInstance instance, Action<Exception> done)
        {
            Begin(done);
            RunFrom(instance, 0);
        }

        void RunFrom(WorkflowInstance instance, int index)
        {
            while (index < _activities.Count && (!_activities[index].Enabled || _activities[index] is FaultHandlersActivity))
                index++;
            if (index == _activities.Count)
            {
                Finish(instance, null);
                return;
            }
            _activities[index].Run(instance, delegate(Exception fault)
            {
                if (fault == null)
                    RunFrom(instance, index + 1);
                else
                    HandleFault(instance, fault);
            });
        }

        /// <summary>The first enabled handler whose FaultType the fault is runs; unhandled faults go to the parent.</summary>
        internal void HandleFault(WorkflowInstance instance, Exception fault)
        {
            foreach (Activity child in _activities)
            {
                FaultHandlersActivity handlers = child as FaultHandlersActivity;
                if (handlers == null || !handlers.Enabled)
                    continue;
                foreach (Activity h in handlers.Activities)
                {
                    FaultHandlerActivity handler = h as FaultHandlerActivity;
                    if (handler != null && handler.Enabled && handler.FaultType != null && handler.FaultType.IsInstanceOfType(fault))
                    {
                        handler.Fault = fault;
                        handler.Run(instance, delegate(Exception next) { Finish(instance, next); });
                        return;
                    }
                }
            }
            Finish(instance, fault);
        }
    }

    public sealed class FaultHandlersActivity : CompositeActivity { }

    public sealed class FaultHandlerActivity : CompositeActivity
    {
        public Type FaultType { get; set; }
        public Exception Fault { get; internal set; }
    }

    /// <summary>Raises Fault, or a new FaultType when no Fault is given.</summary>
    public sealed class ThrowActivity : Activity
    {
        public Type FaultType { get; set; }
        public Exception Fault { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            throw Fault ?? (Exception)Activator.CreateInstance(FaultType);
        }
    }
}

namespace System.Workflow.ComponentModel.Design
{
    /// <summary>Designer editor named by an [Editor] attribute; never used at run time.</summary>
    public class BindUITypeEditor { }
}

// Namespaces the code imports without using a type from them.
namespace System.Workflow.ComponentModel.Compiler { internal static class NamespaceMarker { } }
namespace System.Workflow.ComponentModel.Serialization { internal static class NamespaceMarker { } }
