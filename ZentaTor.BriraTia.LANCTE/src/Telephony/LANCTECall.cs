/*
 * Wraps one telephone call on a BCM device and ties it to a state-machine workflow instance that
 * decides what the call does next. Factory methods start a CallWorkflow, build the call, and then
 * send the workflow an init event. Building the call registers it in a static table keyed by the
 * workflow instance id and subscribes it to its device. Public commands go to the workflow through
 * one shared static proxy; when the workflow wants device work it raises a proxy event, the call
 * starts a device transaction and records which workflow queue waits, and the device's Terminated
 * event later enqueues success or failure on that queue. State changes reported by the proxy
 * update the call and are raised on the main-thread dispatcher, and a closed state removes the
 * call from the table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Activities;
using ZentaTor.BriraTia.LANCTE.Service;
using clr_CteApi;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.Model.Error;
using System.Security.Permissions;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// Each instance holds the device, workflow, remote party and BCM call id of one call; all
    /// instances share the proxy, the call table and the capability map, which are set up once in
    /// the static constructor.
    /// </summary>
    public class LANCTECall : ILANCTECall
    {
        /// <summary>
        /// Builds a call with a known remote party; throws PhoneStarModelException on a null
        /// dispatcher, workflow, remote entry or device, or on a blank raw number. The call's key
        /// in the static table is the workflow's InstanceId, so the workflow must be assigned
        /// before registration at the end.
        /// </summary>
        protected LANCTECall(StateMachineWorkflowInstance wf_instance, Dispatcher main_thread_dispatcher, BcmDevice device, 
            int call_id, CallDirection direction, IPhoneNumberContactEntry remote_number)
        {
            if (null == main_thread_dispatcher)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in main thread dispatcher is null.");
            }
            if (null == wf_instance)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in workflow instance is null.");
            }
            if (null == remote_number)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in remote IPhoneNumberContactEntry is null!");
            }
            if (String.IsNullOrEmpty(remote_number.RawPhoneNumber))
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in remote phone number is blank!");
            }
            if (null == device)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in BcmDevice is null!");
            }
            // The call starts with no recorded error; later failed transactions or
            // DispatchCallUpdate(clr_CteError) change it.
            this._lastError = clr_CteError.CTE_NO_ERROR;

            this._mainThreadDispatcher = main_thread_dispatcher;
            this._bcmDevice = device;
            this._workflowInstance = wf_instance;
            this._remotePhoneNumber = remote_number;
            this._callDirection = direction;
            this._callId = call_id;

            // Registration subscribes to the device's Terminated and Closed events, adds the call
            // to _calls and fires CallListChanged; it runs last because it reads WorkflowInstance.
            LANCTECall._addCall(this);
        }

        /// <summary>
        /// Same as the other constructor but without a remote party: _remotePhoneNumber stays null
        /// until DispatchCallUpdate supplies an extension, and ToString shows "querying..."
        /// meanwhile.
        /// </summary>
        protected LANCTECall(StateMachineWorkflowInstance wf_instance, Dispatcher main_thread_dispatcher, BcmDevice device,
            int call_id, CallDirection direction)
        {
            if (null == main_thread_dispatcher)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in main thread dispatcher is null.");
            }
            if (null == wf_instance)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in workflow instance is null.");
            }
            if (null == device)
            {
                throw new PhoneStarModelException("Could not create an instance of LANCTECall because the passed in BcmDevice is null!");
            }
            this._lastError = clr_CteError.CTE_NO_ERROR;

            this._mainThreadDispatcher = main_thread_dispatcher;
            this._bcmDevice = device;
            this._workflowInstance = wf_instance;
            this._callDirection = direction;
            this._callId = call_id;

            LANCTECall._addCall(this);
        }

        /// <summary>
        /// Each factory follows the same order: check that the runtime is started, log, create and
        /// start a CallWorkflow, construct the call (which registers it), then deliver the init
        /// event that picks the workflow's starting state. Delivering after construction means the
        /// proxy handlers can already find the call by its instance id when the workflow first asks
        /// for device work.
        /// </summary>
        public static ILANCTECall CreateAsIncomingAlerting(WorkflowRuntime runtime, Dispatcher main_thread_dispatcher, BcmDevice device, int call_id)
        {
            if ((null == runtime) || !runtime.IsStarted)
            {
                throw new PhoneStarModelException("LANCTECall.CreateAsIncomingAlerting(): WorkflowRuntime validation failed. The runtime must be initialized and started!");
            }
            InTouchApplicationLog.WriteTraceEntry("Creating incoming alerting LANCTECall, device: " + device + ", callId: " + call_id, LogDetailLevel.Normal,
                InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            StateMachineWorkflowInstance smwi = _createAndStartWorkflowInstance(runtime);
            LANCTECall call = new LANCTECall(smwi, main_thread_dispatcher, device, call_id, CallDirection.Incoming);
            _proxy.DeliverInitAsIncoming(smwi.InstanceId);
            return call;
        }

        /// <summary>
        /// Adopts a call already placed on the device as outgoing, with no remote party yet; unlike
        /// CreateAsOutgoingAndDial it sends the plain outgoing init event, so no MakeCall is
        /// requested for it.
        /// </summary>
        public static ILANCTECall CreateAsOutgoing(WorkflowRuntime runtime, Dispatcher main_thread_dispatcher, BcmDevice device, int call_id)
        {
            if ((null == runtime) || !runtime.IsStarted)
            {
                throw new PhoneStarModelException("LANCTECall.CreateAsOutgoingAlerting(): WorkflowRuntime validation failed. The runtime must be initialized and started!");
            }
            InTouchApplicationLog.WriteTraceEntry("Creating outgoing LANCTECall for existing call, device: " + device + ", callId: " + call_id, LogDetailLevel.Normal,
                InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            StateMachineWorkflowInstance smwi = _createAndStartWorkflowInstance(runtime);
            LANCTECall call = new LANCTECall(smwi, main_thread_dispatcher, device, call_id, CallDirection.Outgoing);
            _proxy.DeliverInitAsOutgoing(smwi.InstanceId);
            return call;
        }

        /// <summary>
        /// The remote entry is kept on the call; when the workflow raises DialRequested,
        /// _dialRequested cleans that number and passes it to MakeCall.
        /// </summary>
        public static ILANCTECall CreateAsOutgoingAndDial(WorkflowRuntime runtime, Dispatcher main_thread_dispatcher, BcmDevice device, int call_id,
            IPhoneNumberContactEntry remote_number)
        {
            if ((null == runtime) || !runtime.IsStarted)
            {
                throw new PhoneStarModelException("LANCTECall.CreateAsOutgoingAlerting(): WorkflowRuntime validation failed. The runtime must be initialized and started!");
            }
            InTouchApplicationLog.WriteTraceEntry("Creating outgoing LANCTECall to dial, device: " + device + ", callId: " + call_id + ", number: " + remote_number,
                LogDetailLevel.Normal, InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            StateMachineWorkflowInstance smwi = _createAndStartWorkflowInstance(runtime);
            LANCTECall call = new LANCTECall(smwi, main_thread_dispatcher, device, call_id, CallDirection.Outgoing, remote_number);
            _proxy.DeliverInitAsOutgoingAndDial(smwi.InstanceId);
            return call;
        }

        /// <summary>
        /// The caller picks the direction, since a held call may have started as either incoming or
        /// outgoing.
        /// </summary>
        public static ILANCTECall CreateAsHeld(WorkflowRuntime runtime, Dispatcher main_thread_dispatcher, BcmDevice device, int call_id,
            IPhoneNumberContactEntry remote_number, CallDirection direction)
        {
            if ((null == runtime) || !runtime.IsStarted)
            {
                throw new PhoneStarModelException("LANCTECall.CreateAsHeld(): WorkflowRuntime validation failed. The runtime must be initialized and started!");
            }
            InTouchApplicationLog.WriteTraceEntry("Creating held LANCTECall, device: " + device + ", callId: " + call_id + ", direction: " + direction,
                LogDetailLevel.Normal, InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            StateMachineWorkflowInstance smwi = _createAndStartWorkflowInstance(runtime);
            LANCTECall call = new LANCTECall(smwi, main_thread_dispatcher, device, call_id, direction, remote_number);
            _proxy.DeliverInitAsHeld(smwi.InstanceId);
            return call;
        }

        /// <summary>
        /// Uses the constructor without a remote party, so the remote number stays null until a
        /// call update supplies one.
        /// </summary>
        public static ILANCTECall CreateAsActive(WorkflowRuntime runtime, Dispatcher main_thread_dispatcher, BcmDevice device, int call_id,
            CallDirection direction)
        {
            if ((null == runtime) || !runtime.IsStarted)
            {
                throw new PhoneStarModelException("LANCTECall.CreateAsHeld(): WorkflowRuntime validation failed. The runtime must be initialized and started!");
            }
            InTouchApplicationLog.WriteTraceEntry("Creating active LANCTECall, device: " + device + ", callId: " + call_id + ", direction: " + direction,
                LogDetailLevel.Normal, InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            StateMachineWorkflowInstance smwi = _createAndStartWorkflowInstance(runtime);
            LANCTECall call = new LANCTECall(smwi, main_thread_dispatcher, device, call_id, direction);
            _proxy.DeliverInitAsActive(smwi.InstanceId);
            return call;
        }

        // we use this to keep track of the different async actions 
        // that the workflow might request by posting to one
        // of the proxy events.  when the transaction that 
        // a callback was received for terminates, we post
        // back to the appropriate workflow queue of the workflow
        // instance that requested the transaction and notify it of the
        // success or failure of the operation.  we need this per instance
        // because the Dictionary acts as a map from transaction id (which
        // BcmTranFactory gives out as unique ids) to workflow queue name
        // (which is a unique string for the workflow instance that requested
        // any async behavior b/c it is in a transition state)
        private Dictionary<int, IComparable> _transactionMap = new Dictionary<int, IComparable>();

        /// <summary>
        /// Holds command arguments between a public command and the workflow's later request for
        /// device work, keyed by command name ("Divert", "BlindTransfer", "ConsultativeTransfer",
        /// "DTMF"); each request handler removes the entry it reads.
        /// </summary>
        private ObjectBag _objectBag = new ObjectBag();

        private Dispatcher _mainThreadDispatcher;
        private StateMachineWorkflowInstance _workflowInstance;
        private CallDirection _callDirection;
        /// <summary>
        /// Starts at the enum's default value and is changed only by _stateChanged.
        /// </summary>
        private LANCTECallState _currentState;
        private IPhoneNumberContactEntry _remotePhoneNumber;
        private string _remoteName;
        private string _callNumber;
        /// <summary>
        /// BCM call id used in device requests and in matching Terminated events; it can change
        /// after construction through _handleTranTerminated and DispatchCallUpdate(int,int).
        /// </summary>
        private int _callId;
        private BcmDevice _bcmDevice;
        private clr_CteError _lastError;

        /// <summary>
        /// One proxy shared by every call; its events carry the workflow instance id, which the
        /// static handlers use to find the call.
        /// </summary>
        private static readonly IWfProxyLANCTESide _proxy;

        /// <summary>
        /// Registry of live calls keyed by workflow instance id; every read and write locks this
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<Guid, LANCTECall> _calls = new Dictionary<Guid, LANCTECall>();

        /// <summary>
        /// Filled once in the static constructor and only read afterwards; states without an entry
        /// get no capabilities.
        /// </summary>
        private static readonly Dictionary<LANCTECallState, TelephonyCapability[]> _capabilitiesMap 
            = new Dictionary<LANCTECallState, TelephonyCapability[]>();

        /// <summary>
        /// Called from _addCall and _remCall while _calls is locked, so handlers run synchronously
        /// under that lock: another thread reaching the registry waits until they return, while the
        /// same thread can re-enter it (AllCalls from a handler works).
        /// </summary>
        private static void _fireCallListChanged(LANCTECall call)
        {
            if (null != CallListChanged)
            {
                CallListChanged(call);
            }
        }

        /// <summary>
        /// Lookup by workflow instance id; returns null for an unknown or already removed call.
        /// </summary>
        private static LANCTECall _getCall(Guid wf_id)
        {
            LANCTECall result = null;

            lock (_calls)
            {
                if (_calls.ContainsKey(wf_id))
                {
                    result = _calls[wf_id];
                }
            }
            
            return result;
        }

        /// <summary>
        /// Linear scan by BCM call id that returns the first match, or null; BCM ids are not the
        /// table key, so this costs one pass over all calls.
        /// </summary>
        private static LANCTECall _getCall(int bcm_call_id)
        {
            LANCTECall result = null;

            lock (_calls)
            {
                foreach (LANCTECall call in _calls.Values)
                {
                    if (call.BcmCallId == bcm_call_id)
                    {
                        result = call;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the call only if its instance id is not yet present, and fires CallListChanged only
        /// when it was actually added.
        /// </summary>
        private static void _addCall(LANCTECall call)
        {
            call._subscribeToBcmDevice();
            lock (_calls)
            {
                if (!_calls.ContainsKey(call.WorkflowInstance.InstanceId))
                {
                    _calls.Add(call.WorkflowInstance.InstanceId, call);
                    _fireCallListChanged(call);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the device, then removes the call and fires CallListChanged only if it
        /// was still registered; _proxyStateChanged calls this when the workflow reaches
        /// ClosedState.
        /// </summary>
        private static void _remCall(LANCTECall call)
        {
            call._unSubscribeFromBcmDevice();
            lock (_calls)
            {
                if (_calls.ContainsKey(call.WorkflowInstance.InstanceId))
                {
                    _calls.Remove(call.WorkflowInstance.InstanceId);
                    _fireCallListChanged(call);
                }
            }
        }

        /// <summary>
        /// The _proxy...Requested handlers below are wired in the static constructor and share one
        /// pattern: find the call by workflow instance id and pass it the queue name the workflow
        /// waits on. Requests for unknown instance ids are dropped.
        /// </summary>
        private static void _proxyAcquireRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._acquireRequested(queue_name);
            }
        }

        private static void _proxyReleaseRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._releaseRequested(queue_name);
            }
        }

        private static void _proxyUnholdRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._unholdRequested(queue_name);
            }
        }

        private static void _proxyHoldRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._holdRequested(queue_name);
            }
        }

        private static void _proxyHoldAllCallsRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._holdAllCallsRequested(queue_name);
            }
        }

        private static void _proxyHangupRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._hangupRequested(queue_name);
            }
        }

        private static void _proxyHangupDialtoneCallRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._hangupDialtoneCallRequested(queue_name);
            }
        }

        private static void _proxyDivertRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._divertRequested(queue_name);
            }
        }

        private static void _proxyDialRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._dialRequested(queue_name);
            }
        }

        private static void _proxyConsultativeTransferRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._consultativeTransferRequested(queue_name);
            }
        }

        private static void _proxyBlindTransferRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._blindTransferRequested(queue_name);
            }
        }

        private static void _proxyAnswerRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._answerRequested(queue_name);
            }
        }

        private static void _proxyQueryCallRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._queryCallRequested(queue_name);
            }
        }

        private static void _proxyMonitorDeviceBeginRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._monitorDeviceBeginRequested(queue_name);
            }
        }

        private static void _proxyMonitorDeviceEndRequested(Guid wf_instance_id, IComparable queue_name)
        {
            LANCTECall call = _getCall(wf_instance_id);

            if (null != call)
            {
                call._monitorDeviceEndRequested(queue_name);
            }
        }

        /// <summary>
        /// Starts a device transaction and remembers which workflow queue waits for its outcome.
        /// The handle's id picks the path. A negative id means the request failed at once.
        /// int.MaxValue means it finished synchronously (or needed no request). Any other id is a
        /// real transaction that completes later through the Terminated event.
        /// </summary>
        private void _startTransaction(ITransactionHandle transaction_handle, IComparable queue_name)
        {
            // The lock covers both the map insert and Resume, so a Terminated event on another
            // thread, which _endTransaction handles under the same lock, cannot look up this id
            // before its queue name is stored.
            lock (_transactionMap)
            {
                // Example: a handle with id -3 enqueues AsyncCallEventArgs(false) through the
                // main-thread dispatcher, int.MaxValue enqueues (true) the same way, and id 17 is
                // stored as 17 mapped to queue_name before it is resumed; neither immediate case
                // touches the map.
                if(transaction_handle.TransactionId < 0)
                {
                    // the request could not be placed (TransactionHandle.FailedTransactionHandle)
                    _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
                    {
                        // fire a failure event on the workflow
                        _workflowInstance.WorkflowInstance.EnqueueItem(queue_name, new AsyncCallEventArgs(false), null, null);
                    }));
                }
                else if (transaction_handle.TransactionId == int.MaxValue)
                {
                    // synchronous success - nothing needed to be sent
                    // (see the Finished/Ignored/Unnecessary handles
                    // BcmDevice returns, e.g. from Release and
                    // TerminateDialtoneCall)
                    _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
                    {
                        // fire a success event on the workflow
                        _workflowInstance.WorkflowInstance.EnqueueItem(queue_name, new AsyncCallEventArgs(true), null, null);
                    }));
                }
                else if (!_transactionMap.ContainsKey(transaction_handle.TransactionId))
                {
                    // put the state in our cookie map
                    _transactionMap.Add(transaction_handle.TransactionId, queue_name);
                    // kick off the transaction
                    transaction_handle.Resume();
                }
            }
        }

        /// <summary>
        /// returns true if we know about the transaction, false if we didn't
        /// </summary>
        /// <param name="transaction_id"></param>
        /// <returns></returns>
        private bool _endTransaction(bool success, int transaction_id)
        {
            // Enqueues the outcome on the waiting workflow queue and forgets the id, so a second
            // Terminated event for the same transaction returns false and changes nothing.
            bool result = false;
            lock (_transactionMap)
            {
                if (_transactionMap.ContainsKey(transaction_id))
                {
                    _workflowInstance.WorkflowInstance.EnqueueItem(_transactionMap[transaction_id], new AsyncCallEventArgs(success), null, null);
                    _transactionMap.Remove(transaction_id);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A device close drives this call straight to ClosedState locally and raises StateChanged;
        /// this path itself touches neither the workflow nor the registry.
        /// </summary>
        private void _handleBcmDeviceClosed(object sender, EventArgs e)
        {
           _stateChanged(_currentState, LANCTECallState.ClosedState);
        }

        private void _handleTranTerminated(object sender, BcmDeviceTransactionEventArgs e)
        {
            // The filter passes events for this call's id, any event while this call's id is still
            // -1, and events that carry -1. Every call subscribed to the same device receives each
            // Terminated event, so _endTransaction's map lookup decides ownership. Example: a call
            // created with id -1 dials, MakeCall returns handle 17, and Terminated arrives with
            // CallId 42, TransactionId 17 and Success true; the queue gets success and _callId
            // becomes 42.
            if ((e.CallId == _callId) || (this._callId == -1) || (e.CallId == -1))
            {
                bool known = _endTransaction(e.Success, e.TransactionId);

                // The first event for a transaction this call started that carries a real id
                // fixes the id of a call created with -1. An event with -1 never overwrites a known id.
                if (known && (e.CallId != -1))
                {
                    this._callId = e.CallId;
                }

                // Only errors from failed transactions this call started are recorded (a step
                // that succeeds with a warning, e.g. me_ALREADY_MONITORED, is none).
                // CTE_FEATURE_ACTIVATION_DENIED is not treated as an error, so LastError keeps its
                // earlier value.
                if (known && !e.Success && ((e.ReturnCode != clr_CteError.CTE_NO_ERROR) && (e.ReturnCode != clr_CteError.CTE_FEATURE_ACTIVATION_DENIED)))
                {
                    this._lastError = e.ReturnCode;
                }
            }
        }

        private void _subscribeToBcmDevice()
        {
            this._bcmDevice.Terminated += new EventHandler<BcmDeviceTransactionEventArgs>(_handleTranTerminated);
            this._bcmDevice.Closed += new EventHandler(_handleBcmDeviceClosed);
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates compare equal when they wrap
        /// the same method on the same target.
        /// </summary>
        private void _unSubscribeFromBcmDevice()
        {
            this._bcmDevice.Terminated -= new EventHandler<BcmDeviceTransactionEventArgs>(_handleTranTerminated);
            this._bcmDevice.Closed -= new EventHandler(_handleBcmDeviceClosed);
        }

        /// <summary>
        /// The field changes at once on the calling thread, while subscribers hear of it later on
        /// the main-thread dispatcher; the log line uses ToString for direction, extension and
        /// remote number.
        /// </summary>
        private void _stateChanged(LANCTECallState old_state, LANCTECallState new_state)
        {
            this._currentState = new_state;
            InTouchApplicationLog.WriteTraceEntry("LANCTECall state changed from " + old_state + " to " + new_state + ":" + this, LogDetailLevel.Normal,
                InTouchLogCategory.TelephonyFacility, InTouchEventIdOperation.StateMachineStateChanged, EventLogEntryType.Information);
            _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                if (null != StateChanged)
                {
                    StateChanged(this, new CallStateChangedEventArgs(this._workflowInstance.InstanceId, old_state, new_state));
                }
            }
            ));
        }

        /// <summary>
        /// The request handlers below each start one device transaction, for this call's current
        /// _callId or for the device alone, and hand the waiting queue name to _startTransaction;
        /// each passes the same leading 0 argument to the device.
        /// </summary>
        private void _unholdRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.UnholdCall(0, _callId), queue_name);
        }

        private void _acquireRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.Acquire(0), queue_name);
        }

        private void _releaseRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.Release(0), queue_name);
        }

        private void _holdRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.HoldCall(0, _callId), queue_name);
        }

        private void _holdAllCallsRequested(IComparable queue_name)
        {
        }

        private void _hangupRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.TerminateCall(0, this._callId), queue_name);
        }

        private void _hangupDialtoneCallRequested(IComparable queue_name)
        {
            // Needs no call id; the device ends its dial-tone call on its own.
            _startTransaction(_bcmDevice.TerminateDialtoneCall(), queue_name);
        }

        /// <summary>
        /// Takes the target number that Divert placed and removes it from the bag, so each Divert
        /// command supplies the number for exactly one request.
        /// </summary>
        private void _divertRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.Divert(0, _callId, _objectBag.RemoveObject<IPhoneNumberContactEntry>("Divert").RawPhoneNumber), 
                queue_name);
        }

        /// <summary>
        /// Dials the remote entry given at construction, with spaces stripped by
        /// _cleanPhoneNumberForDialing; a null or blank entry becomes an empty string passed to
        /// MakeCall.
        /// </summary>
        private void _dialRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.MakeCall(0, _cleanPhoneNumberForDialing(_remotePhoneNumber)), queue_name);
        }

        /// <summary>
        /// The other call's BCM id is read now, at request time, not when ConsultativeTransfer was
        /// called, so any id change on that call in between is used when the two calls are joined
        /// on this device.
        /// </summary>
        private void _consultativeTransferRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.JoinCalls(0, _callId, _objectBag.RemoveObject<LANCTECall>("ConsultativeTransfer")._callId), 
                queue_name);
        }

        /// <summary>
        /// Same bag pattern as divert, keyed "BlindTransfer"; the entry is removed as it is read.
        /// </summary>
        private void _blindTransferRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.BlindTransfer(0, _callId, _objectBag.RemoveObject<IPhoneNumberContactEntry>("BlindTransfer").RawPhoneNumber), 
                queue_name);
        }

        private void _answerRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.AnswerCall(0, _callId), queue_name);
        }

        private void _queryCallRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.QueryCall(0, _callId), queue_name);
        }

        private void _monitorDeviceBeginRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.MonitorDeviceBegin(0), queue_name);
        }

        private void _monitorDeviceEndRequested(IComparable queue_name)
        {
            _startTransaction(_bcmDevice.MonitorDeviceEnd(0), queue_name);
        }

        /// <summary>
        /// Translates and cleans a number for dialing on the BCM.
        /// Some special cases occur when dialing numbers internally
        /// from the PhoneBook, as well as in the CallLog.
        /// </summary>
        /// <param name="phone_number"></param>
        /// <returns></returns>
        private string _cleanPhoneNumberForDialing(IPhoneNumberContactEntry phone_number)
        {
            // Returns an empty string for a null entry or an empty raw number, logging which case
            // occurred. Otherwise it returns the dialable form with every space removed (Replace
            // with null deletes matches), so "555 0100" becomes "5550100". The raw number is what
            // gets checked, but the dialable number is what gets dialled.
            string result = string.Empty;
            if (null != phone_number)
            {
                if (!string.IsNullOrEmpty(phone_number.RawPhoneNumber))
                {
                    result = phone_number.DialablePhoneNumber.Replace(" ", null);
                    InTouchApplicationLog.WriteEntry("Dialing '" + result + "'... (translated from '" + phone_number.RawPhoneNumber + "')",
                        LogDetailLevel.Normal, InTouchLogCategory.UiActionSourceLANCTE, InTouchEventIdOperation.LANCTEDialRequest, EventLogEntryType.Information);
                }
                else
                {
                    InTouchApplicationLog.WriteEntry("L7466 - Non-dialable number passed - empty PhoneNumber string",
                        LogDetailLevel.Normal, InTouchLogCategory.UiActionSourceLANCTE, InTouchEventIdOperation.LANCTEDialRequest, EventLogEntryType.Information);
                }
            }
            else
            {
                InTouchApplicationLog.WriteEntry("L7467 - Non-dialable number passed - null ContactEntry",
                   LogDetailLevel.Normal, InTouchLogCategory.UiActionSourceLANCTE, InTouchEventIdOperation.LANCTEDialRequest, EventLogEntryType.Information);
            }
            return result;
        }

        /// <summary>
        /// Exposes the shared proxy as ICallWorkflowProxy; the as cast yields null if the proxy
        /// does not implement that interface.
        /// </summary>
        public static ICallWorkflowProxy WorkflowProxy
        {
            get { return _proxy as ICallWorkflowProxy; }
        }

        #region ILANCTECall Members

        public StateMachineWorkflowInstance WorkflowInstance
        {
            get { return _workflowInstance; }
        }

        /// <summary>
        /// Copies the registry values into a new array under the lock, so callers get a snapshot
        /// that later adds and removals do not change.
        /// </summary>
        public static LANCTECall[] AllCalls
        {
            get
            {
                lock(_calls)
                {
                    LANCTECall[] result = new LANCTECall[_calls.Values.Count];
                    _calls.Values.CopyTo(result, 0);
                    return result;
                }
            }
        }

        public static LANCTECall GetCallByBcmCallId(int bcm_call_id)
        {
            return _getCall(bcm_call_id);
        }

        internal static LANCTECall GetCallByWorkflowInstanceId(Guid wf_id)
        {
            return _getCall(wf_id);
        }

        public static event LANCTECallListChangedEventHandler CallListChanged;

        /// <summary>
        /// The Dispatch...Event methods pass device-side news to this call's workflow through the
        /// proxy, addressed by instance id; the workflow then decides any state change.
        /// </summary>
        internal void DispatchAnswerEvent()
        {
            _proxy.DeliverAnswerEvent(_workflowInstance.InstanceId);
        }

        internal void DispatchHangupEvent()
        {

            _proxy.DeliverHangupEvent(_workflowInstance.InstanceId);
        }

        /// <summary>
        /// Empty arguments keep the earlier remote extension and name, but call_number is always
        /// overwritten, even with null or empty. A new remote entry replaces the old one only when
        /// MatchesPhoneNumber reports a difference, so an equivalent number keeps the existing
        /// entry object. Updated is raised on the main-thread dispatcher.
        /// </summary>
        internal void DispatchCallUpdate(string remote_ext, string call_number, string remote_name)
        {
            if(!String.IsNullOrEmpty(remote_ext))
            {
                // get the remote phone # and see if it matches the old one
                // if it doesn't match the old one, it is a different number and 
                // needs to be updated
                PhoneNumberContactEntry remote = new PhoneNumberContactEntry(null, remote_ext);
                if(!remote.MatchesPhoneNumber(_remotePhoneNumber))
                {
                    _remotePhoneNumber = remote;
                }

            }
            if(!String.IsNullOrEmpty(remote_name))
            {
                _remoteName = remote_name;
            }
            _callNumber = call_number;
            // update the UI
            _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                if (null != Updated)
                {
                    Updated(this, EventArgs.Empty);
                }
            }
            ));
           
        }

        /// <summary>
        /// Moves this call to a new BCM id only when current_call_id matches the id it holds;
        /// otherwise it logs a critical entry and keeps its id. Example: this call is 5, another
        /// registered call is 8, and an update (5, 8) arrives; call 8 gets an abort command, this
        /// call becomes Conferenced with an empty name and a null number, and its id becomes 8.
        /// </summary>
        internal void DispatchCallUpdate(int current_call_id, int new_bcm_call_id)
        {
            if (this._callId == current_call_id)
            {
                // see if this is a conferenced call coming in (join calls with more than 2 parties
                // on the bcm - we get an endpoint device call updated event with the new call id that
                // represents the conference call - in this special case the state (remote name and 
                // remote number change as well - firmware is so strange, isn't it? :) )
                LANCTECall other_call = LANCTECall.GetCallByBcmCallId(new_bcm_call_id);
                if( ( null != other_call ) && ( !object.ReferenceEquals(other_call, this) ) )
                {
                    other_call.AbortImmediately();

                    _callDirection = CallDirection.Conferenced;
                    _remoteName = String.Empty;
                    _remotePhoneNumber = null;
                }
                
                this._callId = new_bcm_call_id;
                
              
                // update the UI
                _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
                {
                    if (null != Updated)
                    {
                        Updated(this, EventArgs.Empty);
                    }
                }
                ));
            }
            else
            {
                InTouchApplicationLog.WriteCriticalEntry(String.Format("LANCTECall.DispatchCallUpdate({0},{1}) was dispatched but argument {0} does not match the current call id {2}! The call id was not updated! This is a bug.",
                    current_call_id, new_bcm_call_id, this._callId), LogDetailLevel.ContactDevAndZentaTorSupport, InTouchLogCategory.UiActionSourceLANCTE, 
                    InTouchEventIdOperation.LANCTEProcessCallEventFailed, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets LastError unconditionally, so passing CTE_NO_ERROR here clears a recorded error,
        /// unlike _handleTranTerminated, which only records failures.
        /// </summary>
        internal void DispatchCallUpdate(clr_CteError error_code)
        {
            this._lastError = error_code;

            // update the UI
            _mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                if (null != Updated)
                {
                    Updated(this, EventArgs.Empty);
                }
            }
            ));
        }

        internal void DispatchHoldEvent()
        {

            _proxy.DeliverHoldEvent(_workflowInstance.InstanceId);
        }

        internal void DispatchUnholdEvent()
        {
            _proxy.DeliverUnholdEvent(_workflowInstance.InstanceId);
        }

        /// <summary>
        /// Used in trace entries; shows "querying..." while the remote number is null.
        /// </summary>
        public override string ToString()
        {
            string remoteNum = (null != this._remotePhoneNumber) ? this._remotePhoneNumber.RawPhoneNumber : "querying...";
            return this._callDirection + " call [" + this._bcmDevice.Extension + "," + remoteNum + "]";
        }

        /// <summary>
        /// Public commands only deliver a request to the workflow; device work follows later if the
        /// workflow's current state asks for it through a proxy event.
        /// </summary>
        public void Answer()
        {
            _proxy.DeliverAnswerCommand(this._workflowInstance.InstanceId);
            ApplicationLog<LogCategories>.WriteEntry("Answer command dispatched [call id:" + this._callId + ",].",
                LogDetailLevel.Normal, LogCategories.UiActionSourceLANCTE, 0, EventLogEntryType.Warning);
        }

        public void Hangup()
        {
            _proxy.DeliverHangupCommand(_workflowInstance.InstanceId);
        }

        /// <summary>
        /// The target goes into the bag before the command is delivered, because
        /// _blindTransferRequested removes it from the bag when the workflow asks for the transfer.
        /// </summary>
        public void BlindTransfer(IPhoneNumberContactEntry to_number)
        {
            this._objectBag.PlaceObject("BlindTransfer",to_number);
            _proxy.DeliverBlindTransferCommand(_workflowInstance.InstanceId);
        }

        /// <summary>
        /// The target call is placed under "ConsultativeTransfer", and
        /// _consultativeTransferRequested later reads its BCM id when the workflow asks for the
        /// join.
        /// </summary>
        public void ConsultativeTransfer(ILANCTECall to_call)
        {
            this._objectBag.PlaceObject("ConsultativeTransfer", to_call);
            _proxy.DeliverConsultativeTransferCommand(_workflowInstance.InstanceId);
        }

        public void SendDTMF(char[] chars)
        {
            this._objectBag.PlaceObject("DTMF", chars);
        }

        public void Hold()
        {
            _proxy.DeliverHoldCommand(_workflowInstance.InstanceId);
            ApplicationLog<LogCategories>.WriteEntry("Hold command dispatched [call id:" + this._callId + "].",
                LogDetailLevel.Normal, LogCategories.UiActionSourceLANCTE, 0, EventLogEntryType.Warning);
        }

        public void Unhold()
        {
            _proxy.DeliverUnholdCommand(_workflowInstance.InstanceId);
            ApplicationLog<LogCategories>.WriteEntry("Unhold command dispatched [call id:" + this._callId + "].",
                LogDetailLevel.Normal, LogCategories.UiActionSourceLANCTE, 0, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Same bag-then-command order as BlindTransfer, keyed "Divert".
        /// </summary>
        public void Divert(IPhoneNumberContactEntry to_number)
        {
            this._objectBag.PlaceObject("Divert", to_number);
            _proxy.DeliverDivertCommand(_workflowInstance.InstanceId);
        }

        /// <summary>
        /// Also used by DispatchCallUpdate(int,int) to end a call merged into a conference.
        /// </summary>
        public void AbortImmediately()
        {
            _proxy.DeliverAbortCommand(_workflowInstance.InstanceId);
        }

        public event EventHandler<CallStateChangedEventArgs> StateChanged;

        public event EventHandler Updated;

        public IPhoneNumberContactEntry RemoteNumber
        {
            get { return _remotePhoneNumber; }
        }

        public string RemoteName
        {
            get { return _remoteName; }
        }

        public string CallNumber
        {
            get { return _callNumber; }
        }

        public CallDirection Direction
        {
            get { return _callDirection; }
        }

        public LANCTECallState State
        {
            get { return _currentState; }
        }

        public int BcmCallId
        {
            get { return _callId; }
        }

        /// <summary>
        /// Returns the capabilities for the current call state.
        /// </summary>
        public TelephonyCapability[] CurrentCapabilities
        {
            // Returns the shared array from the map for listed states and a new empty array
            // otherwise; the shared array is not copied, so changes to it would affect every call
            // in that state.
            get 
            {
                if (_capabilitiesMap.ContainsKey(_currentState))
                {
                    return _capabilitiesMap[_currentState];
                }
                return new TelephonyCapability[] { };
            }
        }

        public clr_CteError LastError
        {
            get { return _lastError; }
        }

        #endregion

        /// <summary>
        /// The state-machine wrapper is created before Start, and its InstanceId is the key under
        /// which the new call gets registered.
        /// </summary>
        private static StateMachineWorkflowInstance _createAndStartWorkflowInstance(WorkflowRuntime runtime)
        {
            WorkflowInstance wi =runtime.CreateWorkflow(typeof(CallWorkflow));
            StateMachineWorkflowInstance smwi = 
                new StateMachineWorkflowInstance(runtime, wi.InstanceId);
            wi.Start();
            return smwi;
        }

        /// <summary>
        /// Runs once before any call is created: builds the shared proxy, routes each request event
        /// to its static handler, and fills the capability table. Only the outgoing, incoming, held
        /// and active states get capabilities.
        /// </summary>
        static LANCTECall()
        {
            _proxy = new WorkflowProxy();
            _proxy.AcquireRequested += new AsyncCaller(_proxyAcquireRequested);
            _proxy.ReleaseRequested += new AsyncCaller(_proxyReleaseRequested);
            _proxy.AnswerRequested += new AsyncCaller(_proxyAnswerRequested);

            _proxy.BlindTransferRequested += new AsyncCaller(_proxyBlindTransferRequested);
            _proxy.ConsultativeTransferRequested += new AsyncCaller(_proxyConsultativeTransferRequested);
            _proxy.DialRequested += new AsyncCaller(_proxyDialRequested);
            _proxy.DivertRequested += new AsyncCaller(_proxyDivertRequested);

            _proxy.HangupDialtoneCallRequested += new AsyncCaller(_proxyHangupDialtoneCallRequested);
            _proxy.HangupRequested += new AsyncCaller(_proxyHangupRequested);
            _proxy.HoldAllCallsRequested += new AsyncCaller(_proxyHoldAllCallsRequested);
            _proxy.HoldRequested += new AsyncCaller(_proxyHoldRequested);
            _proxy.StateChanged += new EventHandler<CallStateChangedEventArgs>(_proxyStateChanged);
            _proxy.UnholdRequested += new AsyncCaller(_proxyUnholdRequested);
            _proxy.QueryCallRequested += new AsyncCaller(_proxyQueryCallRequested);

            _proxy.MonitorDeviceBeginRequested += new AsyncCaller(_proxyMonitorDeviceBeginRequested);
            _proxy.MonitorDeviceEndRequested += new AsyncCaller(_proxyMonitorDeviceEndRequested);

            _capabilitiesMap.Add(LANCTECallState.OutgoingCallState, new TelephonyCapability[] { TelephonyCapability.SendDtmf, TelephonyCapability.Hangup });
            _capabilitiesMap.Add(LANCTECallState.IncomingCallState,
                    new TelephonyCapability[] { TelephonyCapability.Answer, TelephonyCapability.Hangup });
            _capabilitiesMap.Add(LANCTECallState.HeldCallState, new TelephonyCapability[] { TelephonyCapability.Unhold });
            _capabilitiesMap.Add(LANCTECallState.ActiveCallState,
                new TelephonyCapability[] {
                TelephonyCapability.Divert,
                TelephonyCapability.Park, 
                TelephonyCapability.SendDtmf,
                TelephonyCapability.Transfer, 
                TelephonyCapability.Hold,
                TelephonyCapability.Hangup }
                                );
        }

        /// <summary>
        /// The workflow's own state reports come through here: the call's state and subscribers are
        /// updated first, then ClosedState removes the call from the registry and unsubscribes it
        /// from its device.
        /// </summary>
        private static void _proxyStateChanged(object sender, CallStateChangedEventArgs e)
        {
            LANCTECall call = _getCall(e.WorkflowInstanceId);
            if (null != call)
            {
                call._stateChanged(e.OldState, e.NewState);

                switch (e.NewState)
                {
                    case LANCTECallState.ClosedState:

                        _remCall(call);
                        break;
                }
            }
        }
    }
    
}
