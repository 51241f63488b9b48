/*
 * Models one telephone call as a Windows Workflow Foundation state machine built in code, from
 * InitialState through the incoming, outgoing, outgoing-held, active, held and terminated states
 * to ClosedState, which completes the workflow. Events raised through ICallWorkflowProxy drive the
 * transitions. Command branches run asynchronous proxy calls bound to the Proxy property, usually
 * with Acquire before and Release after, and use fault handlers that clean up and pick a fallback
 * state. Each state's finalization code stores the state being left in _oldState, and the next
 * state's initialization reports the old and new state to the proxy; OnClosed sends the last
 * report. Proxy must be set before any of these steps run.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;

using ZentaTor.BriraTia.LANCTE.Telephony.Activities;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
	/// <summary>
	/// CallWorkflow execution.
	/// </summary>
    public class CallWorkflow : System.Workflow.Activities.StateMachineWorkflowActivity
	{
		#region Private Data Members

		/// <summary>
		/// State most recently left. It is written only by the StateFinalization code that every
		/// state except ClosedState has, and it is read by the next state's initialization code and
		/// by OnClosed to report a transition as an (old, new) pair.
		/// </summary>
		LANCTECallState _oldState;
		/// <summary>
		/// Backing field of Proxy. The forwarders and state-change notifications below dereference
		/// it directly, so a null proxy raises NullReferenceException at the first such step. Async
		/// call activities and external event handlers reach the same value through an ActivityBind
		/// on Proxy, not through this field.
		/// </summary>
		ICallWorkflowProxy _proxy;

		/// <summary>
        /// QueryCall event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _queryCall(Guid wf_instance_id, IComparable queue_name)
        {
            // Each forwarder below matches the AsyncCaller delegate that CreateAsyncCall attaches
            // to ExecuteCode. It passes the instance ID and queue name unchanged to the proxy
            // method of the same name, so the telephony work happens in the proxy, not in this
            // class.
            _proxy.QueryCall(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Acquire event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _acquire(Guid wf_instance_id, IComparable queue_name)
        {
            // In the command branches this runs first. Release follows both on the success path
            // and in the inner fault handler, so the two calls stay paired around the operation.
            _proxy.Acquire(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Release event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _release(Guid wf_instance_id, IComparable queue_name)
        {
            // Each command branch reaches this in two places: after its inner sequence succeeds,
            // and inside that sequence's fault handler before the fault is raised again. An
            // Acquire is therefore matched by a Release however the inner operation ends.
            _proxy.Release(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// HoldAllCalls event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _holdAllCalls(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.HoldAllCalls(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Dial event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _dial(Guid wf_instance_id, IComparable queue_name)
        {
            // Used only by the InitAsOutgoingAndDial branch, where it runs after
            // HangupDialtoneCall in the same faulted sequence.
            _proxy.Dial(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// HangupDialtoneCall event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _hangupDialtoneCall(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.HangupDialtoneCall(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Hangup event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _hangup(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.Hangup(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Answer event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _answer(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.Answer(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// BlindTransfer event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _blindTransfer(Guid wf_instance_id, IComparable queue_name)
        {
			_proxy.BlindTransfer(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// ConsultativeTransfer event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _consultativeTransfer(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.ConsultativeTransfer(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Hold event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _hold(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.Hold(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Unhold event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _unhold(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.Unhold(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// Divert event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _divert(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.Divert(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// MonitorDeviceBegin event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _monitorDeviceBegin(Guid wf_instance_id, IComparable queue_name)
        {
            // Used by the InitAsIncoming, InitAsActive and InitAsOutgoing branches. Each of them
            // runs MonitorDeviceEnd after QueryCall, both on success and inside QueryCall's fault
            // handler.
            _proxy.MonitorDeviceBegin(wf_instance_id, queue_name);
        }
        
        /// <summary>
        /// MonitorDeviceEnd event handler
        /// </summary>
        /// <param name="wf_instance_id">
        /// The workflow instance ID
        /// </param>
        /// <param name="queue_name">
        /// The workflow queue name
        /// </param>
        void _monitorDeviceEnd(Guid wf_instance_id, IComparable queue_name)
        {
            _proxy.MonitorDeviceEnd(wf_instance_id, queue_name);
        }

		/// <summary>
		/// Runs in InitialState's finalization, before the target state's initialization. The enter
		/// code of that state therefore reports InitialState as the old state; for example,
		/// InitAsIncoming leads to NotifyStateChanged(id, InitialState, IncomingCallState).
		/// </summary>
		void _initialStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.InitialState;
		}

		/// <summary>
		/// Enter handlers are the first child of each state's StateInitializationActivity. The
		/// notification therefore goes out before any other initialization step, and before the
		/// state starts listening for events.
		/// </summary>
		void _incomingStateEnter(object sender, EventArgs e) // State Enter
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.IncomingCallState);
		}

		void _incomingStateLeave(object sender, EventArgs e) // State Leave
		{
			// Each leave handler must assign the state it finalizes. Otherwise the next enter
			// handler, or OnClosed, reports the wrong old state.
			_oldState = LANCTECallState.IncomingCallState;
		}

		void _outgoingStateEnter(object sender, EventArgs e) // State Enter
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.OutgoingCallState);
		}

		/// <summary>
		/// Entered from OutgoingCallState on HoldEvent. Outgoing to OutgoingHeld reports
		/// (OutgoingCallState, OutgoingHeldCallState), and a later AnswerEvent to HeldCallState
		/// reports (OutgoingHeldCallState, HeldCallState).
		/// </summary>
		void _outgoingHeldStateEnter(object sender, EventArgs e) // State Enter
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.OutgoingHeldCallState);
		}
		
		void _outgoingStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.OutgoingCallState;
		}

		void _outgoingHeldStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.OutgoingHeldCallState;
		}
		void _activeStateEnter(object sender, EventArgs e) // State Enter
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.ActiveCallState);
		}
		void _activeStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.ActiveCallState;
		}
		void _heldStateEnter(object sender, EventArgs e) // State Enter
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.HeldCallState);
		}
		void _heldStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.HeldCallState;
		}
		void _terminatedStateEnter(object sender, EventArgs e) // State Enter
		{
			// TerminatedCallState is reached by hangup, divert and transfer events, by successful
			// hangup and transfer commands, and by several fallback fault handlers. The report
			// names whichever of those states was left last.
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.TerminatedCallState);
		}
		void _terminatedStateLeave(object sender, EventArgs e) // State Leave
		{
			_oldState = LANCTECallState.TerminatedCallState;
		}

		/// <summary>
		/// Reaching ClosedState, the CompletedStateName, closes the workflow and leads here.
		/// ClosedState has no finalization code, so _oldState still names the state left to reach
		/// it, for example TerminatedCallState after the 3-second delay.
		/// </summary>
		protected override void OnClosed(IServiceProvider provider)
		{
			_proxy.NotifyStateChanged(this.WorkflowInstanceId, _oldState, LANCTECallState.ClosedState);
			// The base implementation is called after the notification, so the proxy hears of
			// ClosedState before the base close handling runs.
			base.OnClosed(provider);
		}

        #endregion

		#region Public Properties

        /// <summary>
        /// The proxy that performs the call operations and raises the call events
        /// </summary>
		public ICallWorkflowProxy Proxy
		{
			get { return _proxy; }
			// Proxy is also the target of the ActivityBind built by CreateProxyBind. Async call
			// activities read the proxy through it, and external event handlers bind the event
			// sender to it.
			set { _proxy = value; }			
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Creates a call workflow.
		/// </summary>
		public CallWorkflow()
		{
			// InitializeComponent creates every state and adds it while CanModifyActivities is
			// raised, which the framework requires for adding children, and lowers the flag
			// afterwards. It names the root CallWorkflow, which CreateProxyBind depends on, and
			// sets InitialStateName and CompletedStateName. Those strings, and every SetState
			// target, must match a name given to Compose for a state.
			InitializeComponent();
		}
		#endregion

		#region Workflow Layout

		/// <summary>
		/// TimeSpan(hours, minutes, seconds), so 5 seconds. Some calls override it: 3 seconds for
		/// the initial Acquire and for HangupDialtoneCall on answer, 2 seconds for BlindTransfer,
		/// and TimeSpan(0, 10, 3), 10 minutes 3 seconds, for Divert.
		/// </summary>
		static readonly TimeSpan DefaultCallTimeout = new TimeSpan(0, 0, 5);

		/// <summary>
		/// Builds the state machine of the call.
		/// </summary>
		private void InitializeComponent()
		{
			this.CanModifyActivities = true;

			StateActivity incomingCallState = CreateIncomingCallState();
			StateActivity activeCallState = CreateActiveCallState();
			StateActivity heldCallState = CreateHeldCallState();
			StateActivity outgoingCallState = CreateOutgoingCallState();
			StateActivity terminatedCallState = CreateTerminatedCallState();
			StateActivity initialState = CreateInitialState();
			StateActivity closedState = Compose(new StateActivity(), "ClosedState");
			StateActivity outgoingHeldCallState = CreateOutgoingHeldCallState();

			this.Activities.Add(incomingCallState);
			this.Activities.Add(activeCallState);
			this.Activities.Add(heldCallState);
			this.Activities.Add(outgoingCallState);
			this.Activities.Add(terminatedCallState);
			this.Activities.Add(initialState);
			this.Activities.Add(closedState);
			this.Activities.Add(outgoingHeldCallState);

			this.CompletedStateName = "ClosedState";
			this.DynamicUpdateCondition = null;
			this.InitialStateName = "InitialState";
			this.Name = "CallWorkflow";
			this.CanModifyActivities = false;
		}

		/// <summary>
		/// InitialState tells the proxy nothing on entry. It waits for an init event stating the
		/// call's present situation. InitAsHeld, InitAsTerminated and AnswerEvent jump straight to
		/// a state, AbortCommand goes to ClosedState, and the other init events first run proxy
		/// calls.
		/// </summary>
		StateActivity CreateInitialState()
		{
			// The initialization's Acquire is created disabled and is skipped at run time. Trace
			// of InitAsIncoming: MonitorDeviceBegin, then QueryCall. If QueryCall faults with
			// UnsuccessfulAsyncCallException, MonitorDeviceEnd runs and the fault is raised again,
			// so the outer handler moves to TerminatedCallState and the SetState to
			// IncomingCallState never runs. InitAsOutgoingAndDial wraps HangupDialtoneCall and
			// Dial between Acquire and Release in the same way.
			return Compose(new StateActivity(), "InitialState",
				Compose(new StateInitializationActivity(), "initInitialState",
					CreateAsyncCall("Acquire", new TimeSpan(0, 0, 3), _acquire, false),
					CreateFaultHandlers("faultHandlersActivity9",
						CreateFaultHandler("faultHandlerActivity9",
							CreateSetState("setStateActivity22", "ClosedState")))),
				Compose(new EventDrivenActivity(), "initAsIncoming",
					CreateExternalEvent("handleExternalEventActivity1", "InitAsIncoming"),
					CreateAsyncCall("ics_MonitorDeviceBegin3", DefaultCallTimeout, _monitorDeviceBegin),
					Compose(new SequenceActivity(), "sequenceActivity1",
						CreateAsyncCall("ics_QueryCall", DefaultCallTimeout, _queryCall),
						CreateFaultHandlers("faultHandlersActivity15",
							CreateFaultHandler("faultHandlerActivity15",
								CreateAsyncCall("ics_MonitorDeviceEnd3b", DefaultCallTimeout, _monitorDeviceEnd),
								CreateThrow("throw_UnsuccessfulAsyncCallException3")))),
					CreateAsyncCall("ics_MonitorDeviceEnd3", DefaultCallTimeout, _monitorDeviceEnd),
					CreateSetState("setStateActivity1", "IncomingCallState"),
					CreateFaultHandlers("faultHandlersActivity11",
						CreateFaultHandler("faultHandlerActivity11",
							CreateSetState("setStateActivity36", "TerminatedCallState")))),
				Compose(new EventDrivenActivity(), "initAsOutgoingAndDial",
					CreateExternalEvent("handleExternalEventActivity2", "InitAsOutgoingAndDial"),
					CreateAsyncCall("is_Acquire", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity2",
						CreateAsyncCall("is_HangupDialtoneCall", DefaultCallTimeout, _hangupDialtoneCall),
						CreateAsyncCall("is_Dial", DefaultCallTimeout, _dial),
						CreateFaultHandlers("faultHandlersActivity16",
							CreateFaultHandler("faultHandlerActivity16",
								CreateAsyncCall("is_Release2", DefaultCallTimeout, _release),
								CreateThrow("throwUnsuccessfulAsyncCallException")))),
					CreateAsyncCall("is_Release", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity2", "OutgoingCallState"),
					CreateFaultHandlers("faultHandlersActivity1",
						CreateFaultHandler("faultHandlerActivity1",
							CreateSetState("setStateActivity26", "TerminatedCallState")))),
				Compose(new EventDrivenActivity(), "initAsActive",
					CreateExternalEvent("handleExternalEventActivity3", "InitAsActive"),
					CreateAsyncCall("ics_MonitorDeviceBegin4", DefaultCallTimeout, _monitorDeviceBegin),
					Compose(new SequenceActivity(), "sequenceActivity3",
						CreateAsyncCall("ics_QueryCall4", DefaultCallTimeout, _queryCall),
						CreateFaultHandlers("faultHandlersActivity17",
							CreateFaultHandler("faultHandlerActivity17",
								CreateAsyncCall("ics_MonitorDeviceEnd4b", DefaultCallTimeout, _monitorDeviceEnd),
								CreateThrow("throw_UnsuccessfulAsyncCallException4")))),
					CreateAsyncCall("ics_MonitorDeviceEnd4", DefaultCallTimeout, _monitorDeviceEnd),
					CreateSetState("setStateActivity3", "ActiveCallState"),
					CreateFaultHandlers("faultHandlersActivity14",
						CreateFaultHandler("faultHandlerActivity14",
							CreateSetState("setStateActivity34", "TerminatedCallState")))),
				Compose(new EventDrivenActivity(), "initAsHeld",
					CreateExternalEvent("handleExternalEventActivity4", "InitAsHeld"),
					CreateSetState("setStateActivity4", "HeldCallState")),
				Compose(new EventDrivenActivity(), "initAsTerminated",
					CreateExternalEvent("handleExternalEventActivity5", "InitAsTerminated"),
					CreateSetState("setStateActivity5", "TerminatedCallState")),
				Compose(new StateFinalizationActivity(), "leaveInitialState",
					CreateCode("codeActivity1", _initialStateLeave)),
				Compose(new EventDrivenActivity(), "initAsOutgoing",
					CreateExternalEvent("handleExternalEventActivity19", "InitAsOutgoing"),
					CreateAsyncCall("is_MonitorDeviceBegin", DefaultCallTimeout, _monitorDeviceBegin),
					Compose(new SequenceActivity(), "sequenceActivity4",
						CreateAsyncCall("is_QueryCall1", DefaultCallTimeout, _queryCall),
						CreateFaultHandlers("faultHandlersActivity18",
							CreateFaultHandler("faultHandlerActivity18",
								CreateAsyncCall("is_MonitorDeviceEnd_b", DefaultCallTimeout, _monitorDeviceEnd),
								CreateThrow("throw_UnsuccessfulAsyncCallException")))),
					CreateAsyncCall("is_MonitorDeviceEnd", DefaultCallTimeout, _monitorDeviceEnd),
					CreateSetState("setStateActivity24", "OutgoingCallState"),
					CreateFaultHandlers("faultHandlersActivity13",
						CreateFaultHandler("faultHandlerActivity13",
							CreateSetState("setStateActivity25", "TerminatedCallState")))),
				Compose(new EventDrivenActivity(), "initOnAnswerEvent",
					CreateExternalEvent("handleExternalEventActivity20", "AnswerEvent"),
					CreateSetState("setStateActivity35", "ActiveCallState")),
				Compose(new EventDrivenActivity(), "initAbort",
					CreateExternalEvent("handleExternalEventActivity33", "AbortCommand"),
					CreateSetState("setStateActivity48", "ClosedState")));
		}

		/// <summary>
		/// Answer and hangup arrive either as commands, which run proxy calls between Acquire and
		/// Release, or as events, which only change state.
		/// </summary>
		StateActivity CreateIncomingCallState()
		{
			// A failed HangupCommand or DivertCommand falls back to IncomingCallState, while a
			// failed AnswerCommand goes to TerminatedCallState. A successful DivertCommand also
			// stays in IncomingCallState; TerminatedCallState follows from DivertEvent. In
			// AnswerCommand, HangupDialtoneCall and HoldAllCalls are created disabled, so only
			// Answer runs between Acquire and Release. The fault handler containers given no
			// handlers hold nothing and catch no fault.
			return Compose(new StateActivity(), "IncomingCallState",
				Compose(new StateInitializationActivity(), "initIncomingCallState",
					CreateCode("codeActivity2", _incomingStateEnter)),
				Compose(new EventDrivenActivity(), "inOnHangupCommand",
					CreateExternalEvent("handleExternalEventActivity6", "HangupCommand"),
					CreateAsyncCall("ics_Acquire", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity5",
						CreateAsyncCall("ics_Hangup", DefaultCallTimeout, _hangup),
						CreateFaultHandlers("faultHandlersActivity19",
							CreateFaultHandler("faultHandlerActivity19",
								CreateAsyncCall("ics_Release_b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException19")))),
					CreateAsyncCall("ics_Release", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity6", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity3",
						CreateFaultHandler("faultHandlerActivity3",
							CreateSetState("setStateActivity28", "IncomingCallState")))),
				Compose(new EventDrivenActivity(), "inOnHangupEvent",
					CreateExternalEvent("handleExternalEventActivity7", "HangupEvent"),
					CreateSetState("setStateActivity7", "TerminatedCallState")),
				Compose(new EventDrivenActivity(), "inOnAnswerCommand",
					CreateExternalEvent("handleExternalEventActivity8", "AnswerCommand"),
					CreateAsyncCall("ics_Acquire1", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity6",
						CreateAsyncCall("ics_HangupDialtoneCall", new TimeSpan(0, 0, 3), _hangupDialtoneCall, false),
						CreateAsyncCall("ics_HoldAllCalls", DefaultCallTimeout, _holdAllCalls, false),
						CreateAsyncCall("ics_Answer", DefaultCallTimeout, _answer),
						CreateFaultHandlers("faultHandlersActivity20",
							CreateFaultHandler("faultHandlerActivity20",
								CreateAsyncCall("ics_Release1b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_20")))),
					CreateAsyncCall("ics_Release1", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity8", "ActiveCallState"),
					CreateFaultHandlers("faultHandlersActivity2",
						CreateFaultHandler("faultHandlerActivity2",
							CreateSetState("setStateActivity27", "TerminatedCallState")))),
				Compose(new EventDrivenActivity(), "inOnAnswerEvent",
					CreateExternalEvent("handleExternalEventActivity9", "AnswerEvent"),
					CreateSetState("setStateActivity9", "ActiveCallState")),
				Compose(new StateFinalizationActivity(), "leaveIncomingCallState",
					CreateCode("codeActivity3", _incomingStateLeave),
					CreateFaultHandlers("faultHandlersActivity30")),
				Compose(new EventDrivenActivity(), "inOnDivertCommand",
					CreateExternalEvent("handleExternalEventActivity10", "DivertCommand"),
					CreateAsyncCall("ics_Acquire2", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity7",
						CreateAsyncCall("ics_Divert", new TimeSpan(0, 10, 3), _divert),
						CreateFaultHandlers("faultHandlersActivity21",
							CreateFaultHandler("faultHandlerActivity21",
								CreateAsyncCall("ics_Release2b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_21")))),
					CreateAsyncCall("ics_Release2", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity17", "IncomingCallState"),
					CreateFaultHandlers("faultHandlersActivity4",
						CreateFaultHandler("faultHandlerActivity4",
							CreateSetState("setStateActivity29", "IncomingCallState")))),
				Compose(new EventDrivenActivity(), "inOnDivertEvent",
					CreateExternalEvent("handleExternalEventActivity11", "DivertEvent"),
					CreateSetState("setStateActivity18", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity28")),
				Compose(new EventDrivenActivity(), "inAbort",
					CreateExternalEvent("handleExternalEventActivity35", "AbortCommand"),
					CreateSetState("setStateActivity50", "ClosedState"),
					CreateFaultHandlers("faultHandlersActivity29")));
		}

		/// <summary>
		/// Hold, transfer and hangup are offered as commands and as events. Transfer commands and
		/// events both lead to TerminatedCallState, and a failed command falls back to
		/// ActiveCallState.
		/// </summary>
		StateActivity CreateActiveCallState()
		{
			// The SetState ending HoldCommand is created disabled. After a successful hold the
			// branch completes in ActiveCallState, and the move to HeldCallState comes from the
			// HoldEvent branch. BlindTransfer runs with a 2-second timeout instead of the default.
			return Compose(new StateActivity(), "ActiveCallState",
				Compose(new StateInitializationActivity(), "initActiveState",
					CreateCode("codeActivity6", _activeStateEnter)),
				Compose(new EventDrivenActivity(), "activeOnHangupCommand",
					CreateExternalEvent("handleExternalEventActivity12", "HangupCommand"),
					CreateAsyncCall("acs_Acquire1", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity10",
						CreateAsyncCall("acs_Hangup", DefaultCallTimeout, _hangup),
						CreateFaultHandlers("faultHandlersActivity24",
							CreateFaultHandler("faultHandlerActivity24",
								CreateAsyncCall("acs_Release1b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_24")))),
					CreateAsyncCall("acs_Release1", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity13", "ActiveCallState"),
					CreateFaultHandlers("faultHandlersActivity6",
						CreateFaultHandler("faultHandlerActivity6",
							CreateSetState("setStateActivity31", "ActiveCallState")))),
				Compose(new EventDrivenActivity(), "activeOnHangupEvent",
					CreateExternalEvent("handleExternalEventActivity13", "HangupEvent"),
					CreateSetState("setStateActivity14", "TerminatedCallState")),
				Compose(new EventDrivenActivity(), "activeOnHoldCommand",
					CreateExternalEvent("handleExternalEventActivity14", "HoldCommand"),
					CreateAsyncCall("acs_Acquire4", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity11",
						CreateAsyncCall("acs_Hold", DefaultCallTimeout, _hold),
						CreateFaultHandlers("faultHandlersActivity25",
							CreateFaultHandler("faultHandlerActivity25",
								CreateAsyncCall("acs_Release4b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_25")))),
					CreateAsyncCall("acs_Release4", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity15", "HeldCallState", false),
					CreateFaultHandlers("faultHandlersActivity7",
						CreateFaultHandler("faultHandlerActivity7",
							CreateSetState("setStateActivity32", "ActiveCallState")))),
				Compose(new EventDrivenActivity(), "activeOnHoldEvent",
					CreateExternalEvent("handleExternalEventActivity15", "HoldEvent"),
					CreateSetState("setStateActivity16", "HeldCallState")),
				Compose(new StateFinalizationActivity(), "leaveActiveState",
					CreateCode("codeActivity7", _activeStateLeave)),
				Compose(new EventDrivenActivity(), "activeBlindTransferCommand",
					CreateExternalEvent("handleExternalEventActivity26", "BlindTransferCommand"),
					CreateAsyncCall("acs_Acquire2", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity12",
						CreateAsyncCall("acs_BlindTransfer", new TimeSpan(0, 0, 2), _blindTransfer),
						CreateFaultHandlers("faultHandlersActivity26",
							CreateFaultHandler("faultHandlerActivity26",
								CreateAsyncCall("acs_Release2b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_26")))),
					CreateAsyncCall("acs_Release2", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity37", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity12",
						CreateFaultHandler("faultHandlerActivity12",
							CreateSetState("setStateActivity41", "ActiveCallState")))),
				Compose(new EventDrivenActivity(), "activeBlindTransferEvent",
					CreateExternalEvent("handleExternalEventActivity27", "BlindTransferEvent"),
					CreateSetState("setStateActivity38", "TerminatedCallState")),
				Compose(new EventDrivenActivity(), "activeConsultativeTransferCommand",
					CreateExternalEvent("handleExternalEventActivity28", "ConsultativeTransferCommand"),
					CreateAsyncCall("acs_Acquire3", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity13",
						CreateAsyncCall("acs_ConsultativeTransfer", DefaultCallTimeout, _consultativeTransfer),
						CreateFaultHandlers("faultHandlersActivity27",
							CreateFaultHandler("faultHandlerActivity27",
								CreateAsyncCall("acs_Release3b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_27")))),
					CreateAsyncCall("acs_Release3", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity39", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity32",
						CreateFaultHandler("faultHandlerActivity32",
							CreateSetState("setStateActivity54", "ActiveCallState")))),
				Compose(new EventDrivenActivity(), "activeConsultativeTrabsferEvent",
					CreateExternalEvent("handleExternalEventActivity29", "ConsultativeTransferEvent"),
					CreateSetState("setStateActivity40", "TerminatedCallState")),
				Compose(new EventDrivenActivity(), "activeAbort",
					CreateExternalEvent("handleExternalEventActivity38", "AbortCommand"),
					CreateSetState("setStateActivity53", "ClosedState")));
		}

		/// <summary>
		/// Only UnholdCommand runs proxy calls here. Hangup is accepted only as HangupEvent, with
		/// no command branch.
		/// </summary>
		StateActivity CreateHeldCallState()
		{
			// As with hold, the SetState ending UnholdCommand is created disabled. The return to
			// ActiveCallState comes from UnholdEvent, and a failed unhold falls back to
			// HeldCallState.
			return Compose(new StateActivity(), "HeldCallState",
				Compose(new StateInitializationActivity(), "initHeldState",
					CreateCode("codeActivity10", _heldStateEnter)),
				Compose(new EventDrivenActivity(), "heldOnUnholdCommand",
					CreateExternalEvent("handleExternalEventActivity16", "UnholdCommand"),
					CreateAsyncCall("hcs_Acquire1", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity9",
						CreateAsyncCall("hcs_Unhold", DefaultCallTimeout, _unhold),
						CreateFaultHandlers("faultHandlersActivity23",
							CreateFaultHandler("faultHandlerActivity23",
								CreateAsyncCall("hcs_Release1b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_23")))),
					CreateAsyncCall("hcs_Release1", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity19", "ActiveCallState", false),
					CreateFaultHandlers("faultHandlersActivity8",
						CreateFaultHandler("faultHandlerActivity8",
							CreateSetState("setStateActivity33", "HeldCallState")))),
				Compose(new EventDrivenActivity(), "heldOnUnholdEvent",
					CreateExternalEvent("handleExternalEventActivity17", "UnholdEvent"),
					CreateSetState("setStateActivity20", "ActiveCallState")),
				Compose(new EventDrivenActivity(), "heldOnHangupEvent",
					CreateExternalEvent("handleExternalEventActivity18", "HangupEvent"),
					CreateSetState("setStateActivity21", "TerminatedCallState")),
				Compose(new StateFinalizationActivity(), "leaveHeldState",
					CreateCode("codeActivity11", _heldStateLeave)),
				Compose(new EventDrivenActivity(), "heldAbort",
					CreateExternalEvent("handleExternalEventActivity37", "AbortCommand"),
					CreateSetState("setStateActivity52", "ClosedState")));
		}

		/// <summary>
		/// HangupCommand is the only command. AnswerEvent leads to ActiveCallState and HoldEvent to
		/// OutgoingHeldCallState, and a failed hangup falls back to OutgoingCallState.
		/// </summary>
		StateActivity CreateOutgoingCallState()
		{
			return Compose(new StateActivity(), "OutgoingCallState",
				Compose(new StateInitializationActivity(), "initOutgoingCallState",
					CreateCode("codeActivity4", _outgoingStateEnter)),
				Compose(new EventDrivenActivity(), "outOnHangupCommand",
					CreateExternalEvent("handleExternalEventActivity23", "HangupCommand"),
					CreateAsyncCall("ocs_Acquire", DefaultCallTimeout, _acquire),
					Compose(new SequenceActivity(), "sequenceActivity8",
						CreateAsyncCall("ocs_Hangup", DefaultCallTimeout, _hangup),
						CreateFaultHandlers("faultHandlersActivity22",
							CreateFaultHandler("faultHandlerActivity22",
								CreateAsyncCall("ocs_Release_b", DefaultCallTimeout, _release),
								CreateThrow("throw_UnsuccessfulAsyncCallException_22")))),
					CreateAsyncCall("ocs_Release", DefaultCallTimeout, _release),
					CreateSetState("setStateActivity10", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity5",
						CreateFaultHandler("faultHandlerActivity5",
							CreateSetState("setStateActivity30", "OutgoingCallState")))),
				Compose(new EventDrivenActivity(), "outOnHangupEvent",
					CreateExternalEvent("handleExternalEventActivity24", "HangupEvent"),
					CreateSetState("setStateActivity11", "TerminatedCallState"),
					CreateFaultHandlers("faultHandlersActivity31")),
				Compose(new EventDrivenActivity(), "outOnAnswerEvent",
					CreateExternalEvent("handleExternalEventActivity25", "AnswerEvent"),
					CreateSetState("setStateActivity12", "ActiveCallState")),
				Compose(new StateFinalizationActivity(), "leaveOutgoingCallState",
					CreateCode("codeActivity5", _outgoingStateLeave)),
				Compose(new EventDrivenActivity(), "outOnHoldEvent",
					CreateExternalEvent("handleExternalEventActivity21", "HoldEvent"),
					CreateSetState("setStateActivity43", "OutgoingHeldCallState")),
				Compose(new EventDrivenActivity(), "outAbort",
					CreateExternalEvent("handleExternalEventActivity32", "AbortCommand"),
					CreateSetState("setStateActivity47", "ClosedState")));
		}

		StateActivity CreateTerminatedCallState()
		{
			// A DelayActivity is an event activity, so it can open an EventDrivenActivity. Here it
			// keeps the call in TerminatedCallState for 3 seconds after entry and then moves to
			// ClosedState.
			DelayActivity keepInTerminatedStateTimeout = new DelayActivity();
			keepInTerminatedStateTimeout.Name = "KeepInTerminatedStateTimeout";
			keepInTerminatedStateTimeout.TimeoutDuration = new TimeSpan(0, 0, 3);

			EventDrivenActivity keepInTerminatedState = Compose(new EventDrivenActivity(), "KeepInTerminatedState",
				keepInTerminatedStateTimeout,
				CreateSetState("setStateActivity42", "ClosedState"));
			keepInTerminatedState.Description = "Waiting for delai timeout";

			// Initialization notifies first, then meets a Release created disabled, so in practice
			// only the notification runs. After that, the 3-second delay or an earlier
			// AbortCommand moves the machine to ClosedState, whichever fires first. Child order
			// within a state does not change this, because initialization always runs before any
			// event branch listens.
			return Compose(new StateActivity(), "TerminatedCallState",
				keepInTerminatedState,
				Compose(new StateInitializationActivity(), "initTerminatedState",
					CreateCode("codeActivity8", _terminatedStateEnter),
					CreateAsyncCall("Release", DefaultCallTimeout, _release, false),
					CreateFaultHandlers("faultHandlersActivity10",
						CreateFaultHandler("faultHandlerActivity10",
							CreateSetState("setStateActivity23", "ClosedState")))),
				Compose(new StateFinalizationActivity(), "leaveTerminatedCallState",
					CreateCode("codeActivity9", _terminatedStateLeave)),
				Compose(new EventDrivenActivity(), "terminatedAbort",
					CreateExternalEvent("handleExternalEventActivity36", "AbortCommand"),
					CreateSetState("setStateActivity51", "ClosedState")));
		}

		/// <summary>
		/// Has only event branches and no proxy calls. HangupEvent goes to TerminatedCallState,
		/// AnswerEvent to HeldCallState, UnholdEvent back to OutgoingCallState, and AbortCommand to
		/// ClosedState.
		/// </summary>
		StateActivity CreateOutgoingHeldCallState()
		{
			return Compose(new StateActivity(), "OutgoingHeldCallState",
				Compose(new StateInitializationActivity(), "initOutgoingHeldState",
					CreateCode("codeActivity12", _outgoingHeldStateEnter)),
				Compose(new EventDrivenActivity(), "outHeldOnHangupEvent",
					CreateExternalEvent("handleExternalEventActivity22", "HangupEvent"),
					CreateSetState("setStateActivity44", "TerminatedCallState")),
				Compose(new EventDrivenActivity(), "outHeldOnAnswerEvent",
					CreateExternalEvent("handleExternalEventActivity30", "AnswerEvent"),
					CreateSetState("setStateActivity45", "HeldCallState")),
				Compose(new StateFinalizationActivity(), "leaveOutgoingHeldState",
					CreateCode("codeActivity13", _outgoingHeldStateLeave)),
				Compose(new EventDrivenActivity(), "outHeldOnUnholdEvent",
					CreateExternalEvent("handleExternalEventActivity31", "UnholdEvent"),
					CreateSetState("setStateActivity46", "OutgoingCallState")),
				Compose(new EventDrivenActivity(), "outHeldAbort",
					CreateExternalEvent("handleExternalEventActivity34", "AbortCommand"),
					CreateSetState("setStateActivity49", "ClosedState")));
		}

		/// <summary>
		/// Adds the children to a composite activity and names it.
		/// </summary>
		static T Compose<T>(T composite, string name, params Activity[] children) where T : CompositeActivity
		{
			// Children are added in argument order, which is also execution order inside
			// sequence-like composites such as EventDrivenActivity and
			// StateInitializationActivity. The first child of an EventDrivenActivity must
			// therefore stay its event activity. With no children the composite stays empty, as
			// ClosedState and several fault handler containers do.
			foreach (Activity child in children)
			{
				composite.Activities.Add(child);
			}
			composite.Name = name;
			// Returning the same instance with its concrete type lets calls nest, and lets
			// CreateFaultHandler set FaultType on the result.
			return composite;
		}

		/// <summary>
		/// Creates a binding to the Proxy property of the workflow.
		/// </summary>
		static ActivityBind CreateProxyBind()
		{
			// A new binding is built for each use. Its Name must equal the root activity's Name,
			// CallWorkflow, and its Path the property name Proxy. Both are resolved by name at run
			// time, so renaming either one breaks every bound activity.
			ActivityBind bind = new ActivityBind();
			bind.Name = "CallWorkflow";
			bind.Path = "Proxy";
			return bind;
		}

		/// <summary>
		/// Creates an asynchronous call to the proxy.
		/// </summary>
		static AsynchronousMethodCallActivity CreateAsyncCall(string name, TimeSpan timeout, AsyncCaller caller, bool enabled = true)
		{
			// Enabled is written only when false, leaving the activity's default otherwise. A
			// disabled activity stays in the tree but is skipped when its parent runs.
			AsynchronousMethodCallActivity activity = new AsynchronousMethodCallActivity();
			if (!enabled)
			{
				activity.Enabled = false;
			}
			activity.Name = name;
			activity.Timeout = timeout;
			// The proxy is bound, not copied, so the activity uses whatever Proxy holds when it
			// executes rather than its value at construction.
			activity.SetBinding(AsynchronousMethodCallActivity.ProxyProperty, CreateProxyBind());
			activity.ExecuteCode += caller;
			return activity;
		}

		/// <summary>
		/// Creates a handler of a proxy event, passing the proxy as sender.
		/// </summary>
		static HandleExternalEventActivity CreateExternalEvent(string name, string eventName)
		{
			// The event name must name an event on ICallWorkflowProxy, the interface set as
			// InterfaceType, or the activity cannot subscribe to it.
			HandleExternalEventActivity activity = new HandleExternalEventActivity();
			activity.EventName = eventName;
			activity.InterfaceType = typeof(ICallWorkflowProxy);
			activity.Name = name;
			WorkflowParameterBinding sender = new WorkflowParameterBinding();
			sender.ParameterName = "sender";
			// Binding the handler's sender parameter to Proxy ties the sender of the received
			// event to the workflow's Proxy property.
			sender.SetBinding(WorkflowParameterBinding.ValueProperty, CreateProxyBind());
			activity.ParameterBindings.Add(sender);
			return activity;
		}

		/// <summary>
		/// Creates a transition to the given state.
		/// </summary>
		static SetStateActivity CreateSetState(string name, string targetStateName, bool enabled = true)
		{
			// Like CreateAsyncCall, this sets Enabled only when it is false. The target is a state
			// name string, checked against the states only when the state machine resolves it.
			SetStateActivity activity = new SetStateActivity();
			if (!enabled)
			{
				activity.Enabled = false;
			}
			activity.Name = name;
			activity.TargetStateName = targetStateName;
			return activity;
		}

		/// <summary>
		/// Creates an activity running the given code.
		/// </summary>
		static CodeActivity CreateCode(string name, EventHandler handler)
		{
			CodeActivity activity = new CodeActivity();
			activity.Name = name;
			// The handler is attached, not called; it runs when the CodeActivity executes inside
			// its state's initialization or finalization.
			activity.ExecuteCode += handler;
			return activity;
		}

		/// <summary>
		/// Creates an activity raising an UnsuccessfulAsyncCallException.
		/// </summary>
		static ThrowActivity CreateThrow(string name)
		{
			// Only FaultType is set, so the activity raises a new UnsuccessfulAsyncCallException.
			// It closes each inner fault handler after cleanup, passing the fault on to the
			// enclosing branch's handler, which then picks the fallback state.
			ThrowActivity activity = new ThrowActivity();
			activity.Description = "raise UnsuccessfulAsyncCallException";
			activity.FaultType = typeof(UnsuccessfulAsyncCallException);
			activity.Name = name;
			return activity;
		}

		/// <summary>
		/// Creates a handler of UnsuccessfulAsyncCallException.
		/// </summary>
		static FaultHandlerActivity CreateFaultHandler(string name, params Activity[] children)
		{
			FaultHandlerActivity handler = Compose(new FaultHandlerActivity(), name, children);
			// The handler catches UnsuccessfulAsyncCallException and its subclasses only; any
			// other fault passes by and propagates past this container.
			handler.FaultType = typeof(UnsuccessfulAsyncCallException);
			return handler;
		}

		/// <summary>
		/// Creates a fault handlers container.
		/// </summary>
		static FaultHandlersActivity CreateFaultHandlers(string name, params FaultHandlerActivity[] handlers)
		{
			// Handlers are added in argument order. Calling it with no handlers gives an empty
			// container that catches nothing.
			return Compose(new FaultHandlersActivity(), name, handlers);
		}

		#endregion
	}
}
