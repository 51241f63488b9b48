/*
 * Defines Windows Workflow sequences for device-wide facility requests, with four subclasses for
 * do-not-disturb and call forwarding. The base constructor builds the tree once: acquire, then the
 * operation inside a sequence, then release. If the operation faults with
 * UnsuccessfulAsyncCallException, its handler releases the device and throws again, and the empty
 * outer handler catches that and ends the workflow. The same fault from acquire or from the final
 * release also lands in the outer handler, with no release. Each step calls the proxy it finds
 * through its Proxy binding, so Proxy must be set before the workflow runs.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.Activities;

using ZentaTor.BriraTia.LANCTE.Telephony.Activities;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
	/// <summary>
	/// A device wide request made through the facility (IFacilityWorkflowProxy): Acquire, the
	/// operation, Release. If the operation fails, the device is released and the workflow ends;
	/// the facility reports the switch's error code through its Error* events.
	/// </summary>
	public abstract class FacilityWorkflow : SequentialWorkflowActivity
	{
		IFacilityWorkflowProxy _proxy;

		/// <summary>
		/// Set from the "Proxy" parameter the facility passes to CreateWorkflow.
		/// </summary>
		public IFacilityWorkflowProxy Proxy
		{
			get { return _proxy; }
			set { _proxy = value; }
		}

		/// <summary>
		/// Five seconds, given to every step as its reply timeout.
		/// </summary>
		static readonly TimeSpan DefaultCallTimeout = new TimeSpan(0, 0, 5);

		void _acquire(Guid wf_instance_id, IComparable queue_name)
		{
			_proxy.DispatchAcquire(wf_instance_id, queue_name);
		}

		void _release(Guid wf_instance_id, IComparable queue_name)
		{
			_proxy.DispatchRelease(wf_instance_id, queue_name);
		}

		/// <summary>
		/// The operation of this workflow.
		/// </summary>
		protected abstract void _dispatch(Guid wf_instance_id, IComparable queue_name);

		/// <summary>
		/// The name becomes both this workflow's Name and the target of each step's Proxy binding,
		/// so the bindings resolve to this workflow.
		/// </summary>
		protected FacilityWorkflow(string name)
		{
			// The tree can only be edited while this is true; setting it back to false afterwards
			// freezes it.
			this.CanModifyActivities = true;
			Compose(this, name,
				CreateAsyncCall("fa_Acquire", name, _acquire),
				Compose(new SequenceActivity(), "fa_Sequence",
					CreateAsyncCall("fa_Operation", name, _dispatch),
					Compose(new FaultHandlersActivity(), "fa_FaultHandlers",
						CreateFaultHandler("fa_FaultHandler",
							CreateAsyncCall("fa_Release_b", name, _release),
							CreateThrow("fa_Throw")))),
				CreateAsyncCall("fa_Release", name, _release),
				Compose(new FaultHandlersActivity(), "faultHandlers",
					CreateFaultHandler("faultHandler")));
			this.CanModifyActivities = false;
		}

		/// <summary>
		/// Adds the children in the order given and returns the composite, so the tree can be
		/// written as nested calls.
		/// </summary>
		static T Compose<T>(T composite, string name, params Activity[] children) where T : CompositeActivity
		{
			foreach (Activity child in children)
			{
				composite.Activities.Add(child);
			}
			composite.Name = name;
			return composite;
		}

		/// <summary>
		/// Creates an asynchronous call to the proxy, bound to the Proxy property of the workflow.
		/// </summary>
		static FacilityAsynchronousMethodCallActivity CreateAsyncCall(string name, string workflowName, AsyncCaller caller)
		{
			FacilityAsynchronousMethodCallActivity activity = new FacilityAsynchronousMethodCallActivity();
			activity.Name = name;
			activity.Timeout = DefaultCallTimeout;
			ActivityBind bind = new ActivityBind();
			bind.Name = workflowName;
			bind.Path = "Proxy";
			activity.SetBinding(FacilityAsynchronousMethodCallActivity.ProxyProperty, bind);
			// The delegate runs when the step executes and gets the workflow instance id and queue
			// name to pass on to the proxy.
			activity.ExecuteCode += caller;
			return activity;
		}

		static ThrowActivity CreateThrow(string name)
		{
			ThrowActivity activity = new ThrowActivity();
			// Both fault handlers filter on this type, so the rethrow reaches the outer handler.
			activity.FaultType = typeof(UnsuccessfulAsyncCallException);
			activity.Name = name;
			return activity;
		}

		static FaultHandlerActivity CreateFaultHandler(string name, params Activity[] children)
		{
			FaultHandlerActivity handler = Compose(new FaultHandlerActivity(), name, children);
			handler.FaultType = typeof(UnsuccessfulAsyncCallException);
			return handler;
		}
	}

	public class EnableDndWorkflow : FacilityWorkflow
	{
		public EnableDndWorkflow() : base("EnableDndWorkflow") { }

		/// <summary>
		/// Proxy is read when the step runs, not at construction.
		/// </summary>
		protected override void _dispatch(Guid wf_instance_id, IComparable queue_name)
		{
			Proxy.DispatchEnableDnd(wf_instance_id, queue_name);
		}
	}

	public class DisableDndWorkflow : FacilityWorkflow
	{
		public DisableDndWorkflow() : base("DisableDndWorkflow") { }

		protected override void _dispatch(Guid wf_instance_id, IComparable queue_name)
		{
			Proxy.DispatchDisableDnd(wf_instance_id, queue_name);
		}
	}

	public class EnableCallForwardWorkflow : FacilityWorkflow
	{
		public EnableCallForwardWorkflow() : base("EnableCallForwardWorkflow") { }

		protected override void _dispatch(Guid wf_instance_id, IComparable queue_name)
		{
			Proxy.DispatchEnableCallForward(wf_instance_id, queue_name);
		}
	}

	public class DisableCallForwardWorkflow : FacilityWorkflow
	{
		public DisableCallForwardWorkflow() : base("DisableCallForwardWorkflow") { }

		protected override void _dispatch(Guid wf_instance_id, IComparable queue_name)
		{
			Proxy.DispatchDisableCallForward(wf_instance_id, queue_name);
		}
	}
}
