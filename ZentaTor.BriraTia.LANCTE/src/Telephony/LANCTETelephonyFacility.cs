/*
 * Connects the telephony devices of a LancteService to call objects and to workflow instances that
 * carry out do-not-disturb and call-forward requests. The user's extension list decides which
 * devices are tracked: a device is tracked when its extension matches and it is authorized for
 * this user, and its call events are then routed into LANCTECall lookups and creations. A request
 * such as EnableDND starts a workflow and stores its extensions under the instance id. The
 * workflow calls back through IFacilityWorkflowProxy, and each device command's transaction id is
 * mapped to the workflow's queue until the device's Terminated event delivers the result. The
 * workflow runtime is started when the service becomes available and stopped when it stops being
 * available.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Contacts;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
	public class LANCTETelephonyFacility : ZentaTor.BriraTia.Model.Facilities.Telephony.ITelephony, IFacilityWorkflowProxy
	{
		/// <summary>
		/// Raw phone numbers the user has added, stored as given; its CollectionChanged event
		/// drives ExtensionListChanged.
		/// </summary>
		private ObservableCollection<String> _extensions = new ObservableCollection<string>();
		/// <summary>
		/// Devices currently subscribed to, keyed by device extension; changes are made under a
		/// lock on this dictionary, and the device event handlers read it under the same lock.
		/// </summary>
		private Dictionary<String, BcmDevice> _bcmDeviceList = new Dictionary<String, BcmDevice>();

		/// <summary>
		/// Records where a device transaction's completion must be delivered: the waiting workflow
		/// instance and the name of its queue.
		/// </summary>
		private class WfQueueNamePair
		{
			public readonly WorkflowInstance WorkflowInstance;
			public readonly IComparable QueueName;

			public WfQueueNamePair(WorkflowInstance instance, IComparable queue_name)
			{
				this.WorkflowInstance = instance;
				this.QueueName = queue_name;
			}
		}

		/// <summary>
		/// Pending asynchronous device transactions keyed by transaction id; an entry lives from
		/// _placeTransaction until the matching Terminated event or a failure removes it.
		/// </summary>
		private Dictionary<Int32, WfQueueNamePair> _transactionMap = new Dictionary<int, WfQueueNamePair>();
		/// <summary>
		/// Request arguments keyed by workflow instance id, so proxy callbacks that only get the id
		/// can find the extensions; entries are added before the workflow starts and removed by
		/// DispatchRelease.
		/// </summary>
		private Dictionary<Guid, Params> _facilityParams = new Dictionary<Guid, Params>();
		private LancteService _service;
		/// <summary>
		/// Holds one entry, "Proxy", mapped to this facility; every workflow is created with it, so
		/// the workflow type needs a property of that name to receive it.
		/// </summary>
		private Dictionary<String, Object> _proxyParam = new Dictionary<string, object>();
		/// <summary>
		/// Request arguments for one workflow; RemoteExt is null for do-not-disturb requests.
		/// </summary>
		private class Params
		{
			public readonly String LocalExt;
			public readonly String RemoteExt;

			public Params(String local_ext, String remote_ext)
			{
				this.LocalExt = local_ext;
				this.RemoteExt = remote_ext;
			}
		}

		private WorkflowRuntime _wfRuntime;
		/// <summary>
		/// Keeps the call-list subscription and the runtime setup to a single run per facility.
		/// </summary>
		private Boolean _subscribedToLANCTECall;

		/// <summary>
		/// Only the first call builds the runtime and subscribes; later calls keep the existing
		/// runtime, so a stopped runtime is started again rather than replaced.
		/// </summary>
		private void _subscribeToLANCTECall()
		{
			if (!_subscribedToLANCTECall)
			{
				_setupWorkflowRuntime();
				LANCTECall.CallListChanged += new LANCTECallListChangedEventHandler(_fireCallListChanged);
				_subscribedToLANCTECall = true;
			}
		}

		/// <summary>
		/// The data exchange service has LANCTECall.WorkflowProxy registered on it, which makes
		/// that proxy reachable from the workflows hosted by this runtime.
		/// </summary>
		private void _setupWorkflowRuntime()
		{
			_wfRuntime = new WorkflowRuntime();
			ExternalDataExchangeService dataService = new ExternalDataExchangeService();
			WorkflowTimerService timer_service = new WorkflowTimerService(_wfRuntime);
			_wfRuntime.AddService(timer_service);
			_wfRuntime.AddService(dataService);
			dataService.AddService(LANCTECall.WorkflowProxy);
		}

		#region PhoneStarTelephonyEvents
		/// <summary>
		/// The list-change events are raised through the service's main thread dispatcher, while
		/// the Error events are raised on the thread that handles the transaction's Terminated
		/// event.
		/// </summary>
		public event EventHandler<LANCTECallEventArgs> CallListChanged;
		public event EventHandler<BcmDeviceEventArgs> BcmDeviceListChanged;
		public event EventHandler<NotifyCollectionChangedEventArgs> ExtensionListChanged;
		public event EventHandler<ZentaTor.BriraTia.LANCTE.Telephony.Events.AsyncOperationResultEventArgs> ErrorEnablingDND;
		public event EventHandler<ZentaTor.BriraTia.LANCTE.Telephony.Events.AsyncOperationResultEventArgs> ErrorDisablingDND;
		public event EventHandler<ZentaTor.BriraTia.LANCTE.Telephony.Events.AsyncOperationResultEventArgs> ErrorEnablingCallForward;
		public event EventHandler<ZentaTor.BriraTia.LANCTE.Telephony.Events.AsyncOperationResultEventArgs> ErrorDisablingCallForward;
		#endregion

		/// <summary>
		/// Queues the ExtensionListChanged notification onto the main thread with BeginInvoke, so
		/// it runs later; when the queuing itself throws, the error is logged and no client is told
		/// of the change.
		/// </summary>
		private void _handleExtensionListChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			Exception unhandled_error = null;
			try
			{
				_service.MainThreadDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					try
					{
						if (this.ExtensionListChanged != null)
							this.ExtensionListChanged(this, e);
					}
					catch (Exception handler_error)
					{
						unhandled_error = handler_error;
					}
				}));
			}
			catch (Exception dispatch_error)
			{
				unhandled_error = dispatch_error;
			}
			if (unhandled_error != null)
			{
				ApplicationLog<LogCategories>.WriteEntry("An unhandled error has occurred in the LANCTE. The extensions list has been changed but no clients were notified! Error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Linear scan by MonitorDeviceId under the device-list lock; returns the first match, or
		/// null when no subscribed device has that id.
		/// </summary>
		private BcmDevice _getBcmDeviceById(Int32 device_id)
		{
			BcmDevice bd = null;
			lock (_bcmDeviceList)
			{
				foreach (BcmDevice b in _bcmDeviceList.Values)
				{
					if (b.MonitorDeviceId == device_id)
					{
						bd = b;
						break;
					}
				}
			}
			return bd;
		}

		/// <summary>
		/// Nothing is raised when the service has no main thread dispatcher; otherwise the event
		/// runs later on that dispatcher's thread.
		/// </summary>
		private void _fireCallListChanged(LANCTECall call)
		{
			if (_service.MainThreadDispatcher != null)
				_service.MainThreadDispatcher.BeginInvoke(new ThreadStart(() =>
					{
						if (this.CallListChanged != null)
							this.CallListChanged(this, new LANCTECallEventArgs(call));
					}));
		}

		/// <summary>
		/// A known call just receives the answer event. An unknown call id whose reason is TALK on
		/// a subscribed device is created as an active call with direction Conferenced; any other
		/// unknown call is ignored.
		/// </summary>
		private void _callAnswerEvent(Object sender, clr_CteApi.CteCPReasonEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchAnswerEvent();
				ApplicationLog<LogCategories>.WriteEntry("Answer event dispatched [call id:" + e.CallId + ",device id:" + e.DeviceId + "].", LogDetailLevel.Info, LogCategories.Telephony, 0, EventLogEntryType.Warning);
			}
			else if (e.Reason == (uint)clr_CteApi.CteReasons.TALK)
			{
				BcmDevice bd = _getBcmDeviceById(e.DeviceId);
				if (bd != null)
					LANCTECall.CreateAsActive(_wfRuntime, _service.MainThreadDispatcher, bd, e.CallId, CallDirection.Conferenced);
			}
		}

		/// <summary>
		/// Hangups for call ids that are not tracked are ignored.
		/// </summary>
		private void _hangupEvent(Object sender, clr_CteApi.CteCPReasonEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchHangupEvent();
			}
		}

		/// <summary>
		/// A call is created only when its id is new and the device is subscribed. The usual case
		/// is an alerting incoming call; when the reason is DND, the call is instead created as
		/// active, with its direction taken from the call info's Inbound flag.
		/// </summary>
		private void _offeredEvent(Object sender, clr_CteApi.CPOfferedEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			BcmDevice dev = _getBcmDeviceById(e.DeviceId);
			if (call == null && dev != null)
			{
				if (e.Reason != (Int32)clr_CteApi.CteReasons.REASON_DND)
					LANCTECall.CreateAsIncomingAlerting(_wfRuntime, _service.MainThreadDispatcher, dev, e.CallId);
				else
				{
					CallDirection call_direction = e.CallInfo.CallKind.Inbound ? CallDirection.Incoming : CallDirection.Outgoing;
					LANCTECall.CreateAsActive(_wfRuntime, _service.MainThreadDispatcher, dev, e.CallId, call_direction);
				}
			}
		}

		/// <summary>
		/// MakeCall creates its call with id -1. While such a call exists, an originated event with
		/// an unknown id is taken to belong to it, and no second outgoing call is created.
		/// </summary>
		private void _originatedEvent(Object sender, clr_CteApi.CteCPReasonAndCallInfoEventArgs e)
		{
			LANCTECall call_id_match = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call_id_match == null)
			{
				call_id_match = LANCTECall.GetCallByBcmCallId(-1);
			}
			BcmDevice dev = _getBcmDeviceById(e.DeviceId);
			if (call_id_match == null && dev != null)
			{
				LANCTECall.CreateAsOutgoing(_wfRuntime, _service.MainThreadDispatcher, dev, e.CallId);
			}
		}

		/// <summary>
		/// Passes the remote number, call number and far-end name to the tracked call; updates for
		/// unknown ids are dropped.
		/// </summary>
		private void _callUpdated(Object sender, CallUpdateEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchCallUpdate(e.RemotePhoneNumber, e.CallNumber, e.QueryCall.FarEnd.name);
			}
		}

		private void _unholdEvent(Object sender, clr_CteApi.CteCPCallIdEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchUnholdEvent();
				ApplicationLog<LogCategories>.WriteEntry("Unhold event dispatched [call id:" + e.CallId + ",device id:" + e.DeviceId + "].", LogDetailLevel.Info, LogCategories.Telephony, 0, EventLogEntryType.Warning);
			}
		}

		private void _holdEvent(Object sender, clr_CteApi.CteCPCallIdEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchHoldEvent();
				ApplicationLog<LogCategories>.WriteEntry("Hold event dispatched [call id:" + e.CallId + ",device id:" + e.DeviceId + "].", LogDetailLevel.Info, LogCategories.Telephony, 0, EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Hands the tracked call both the old and the new call id, so the call can continue under
		/// the id that the transfer produced.
		/// </summary>
		private void _tansferImmedEvent(Object sender, clr_CteApi.CteCPTwoCallIdEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				call.DispatchCallUpdate((Int32)e.CallId, (Int32)e.CallId2);
				InTouchApplicationLog.WriteCriticalEntry(string.Format("CP_TRANSFER_IMMED event dispatched [call id:{0},new call id:{1},device id:{2}",
																	   e.CallId,
																	   e.CallId2,
																	   e.DeviceId), LogDetailLevel.Info, InTouchLogCategory.Telephony_Call, InTouchEventIdOperation.Updated, EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Only a BUSY reason is passed on, as a BUSY error update; other far-end reasons are
		/// ignored.
		/// </summary>
		private void _farEndStatus(Object sender, clr_CteApi.CteCPReasonAndCallDnEventArgs e)
		{
			LANCTECall call = LANCTECall.GetCallByBcmCallId(e.CallId);
			if (call != null)
			{
				if (e.Reason == (Int32)clr_CteApi.CteReasons.BUSY)
				{
					call.DispatchCallUpdate(clr_CteApi.clr_CteError.BUSY);
				}
			}
		}

		/// <summary>
		/// Picks the error event by the failed workflow's definition type. Only the first event
		/// that has subscribers and a matching type is raised, and a workflow of any other type
		/// raises nothing. The instance id it reports is the Guid that EnableDND and the other
		/// request methods returned.
		/// </summary>
		private void _doWorkflowEncounteredError(WorkflowInstance AWorkflow, clr_CteApi.clr_CteError AReturncodeEncountered)
		{
			if (AWorkflow != null)
			{
				if (this.ErrorDisablingDND != null && AWorkflow.GetWorkflowDefinition() is DisableDndWorkflow)
					this.ErrorDisablingDND(this, new AsyncOperationResultEventArgs(AWorkflow.InstanceId, AReturncodeEncountered));
				else if (this.ErrorEnablingDND != null && AWorkflow.GetWorkflowDefinition() is EnableDndWorkflow)
					this.ErrorEnablingDND(this, new AsyncOperationResultEventArgs(AWorkflow.InstanceId, AReturncodeEncountered));
				else if (this.ErrorDisablingCallForward != null && AWorkflow.GetWorkflowDefinition() is DisableCallForwardWorkflow)
					this.ErrorDisablingCallForward(this, new AsyncOperationResultEventArgs(AWorkflow.InstanceId, AReturncodeEncountered));
				else if (this.ErrorEnablingCallForward != null && AWorkflow.GetWorkflowDefinition() is EnableCallForwardWorkflow)
					this.ErrorEnablingCallForward(this, new AsyncOperationResultEventArgs(AWorkflow.InstanceId, AReturncodeEncountered));
			}
		}

		/// <summary>
		/// Runs on the device's event thread. The entry is removed before the result is queued, so
		/// a failure while queuing cannot leave it behind. The workflow gets e.Success, and an
		/// error event also fires when the return code is not NONE. An id with no entry is ignored.
		/// </summary>
		private void _handleTransactionTerminated(Object sender, BcmDeviceTransactionEventArgs e)
		{
			lock (_transactionMap)
			{
				try
				{
					WfQueueNamePair qnp = null;
					if (_transactionMap.TryGetValue(e.TransactionId, out qnp))
					{
						// A finished transaction leaves the map, so its id can be used again.
						_transactionMap.Remove(e.TransactionId);
						qnp.WorkflowInstance.EnqueueItem(qnp.QueueName, new AsyncCallEventArgs(e.Success), null, null);
						if (e.ReturnCode != clr_CteApi.clr_CteError.NONE)
							_doWorkflowEncounteredError(qnp.WorkflowInstance, e.ReturnCode);
					}
				}
				catch (Exception unhandled_error)
				{
					if (_transactionMap.ContainsKey(e.TransactionId))
					{
						_transactionMap.Remove(e.TransactionId);
					}
					ApplicationLog<LogCategories>.WriteEntry("Unhandled error! Error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
				}
			}
		}

		/// <summary>
		/// Callers hold the _bcmDeviceList lock. A device whose extension is already present is
		/// skipped, so repeated initialization never attaches the handlers twice. Subscribers learn
		/// of the addition later, on the main dispatcher.
		/// </summary>
		private void _subscribeToBcmDevice(BcmDevice d)
		{
			if (!_bcmDeviceList.ContainsKey(d.Extension))
			{
				_bcmDeviceList.Add(d.Extension, d);
				d.AnswerEvent += new EventHandler<clr_CteApi.CteCPReasonEventArgs>(this._callAnswerEvent);
				d.HangupEvent += new EventHandler<clr_CteApi.CteCPReasonEventArgs>(this._hangupEvent);
				d.OfferedEvent += new EventHandler<clr_CteApi.CPOfferedEventArgs>(this._offeredEvent);
				d.OriginatedEvent += new EventHandler<clr_CteApi.CteCPReasonAndCallInfoEventArgs>(this._originatedEvent);
				d.CallUpdated += new EventHandler<ZentaTor.BriraTia.LANCTE.Service.CallUpdateEventArgs>(this._callUpdated);
				d.HoldEvent += new EventHandler<clr_CteApi.CteCPCallIdEventArgs>(this._holdEvent);
				d.UnHoldEvent += new EventHandler<clr_CteApi.CteCPCallIdEventArgs>(this._unholdEvent);
				d.Terminated += new EventHandler<ZentaTor.BriraTia.LANCTE.Service.BcmDeviceTransactionEventArgs>(this._handleTransactionTerminated);
				d.TransferImmedEvent += new EventHandler<clr_CteApi.CteCPTwoCallIdEventArgs>(this._tansferImmedEvent);
				d.FarEndStatus += new EventHandler<clr_CteApi.CteCPReasonAndCallDnEventArgs>(this._farEndStatus);
				_service.MainThreadDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					if (this.BcmDeviceListChanged != null)
						this.BcmDeviceListChanged(this, new BcmDeviceEventArgs(d, BcmDeviceListOperation.Added));
				}));
			}
		}

		/// <summary>
		/// Handler removal works with new delegate instances because delegates compare equal when
		/// they have the same target and method. Callers hold the _bcmDeviceList lock.
		/// </summary>
		private void _unSubscribeFromBcmDevice(BcmDevice d)
		{
			if (_bcmDeviceList.ContainsKey(d.Extension))
			{
				_bcmDeviceList.Remove(d.Extension);
				d.AnswerEvent -= new EventHandler<clr_CteApi.CteCPReasonEventArgs>(this._callAnswerEvent);
				d.HangupEvent -= new EventHandler<clr_CteApi.CteCPReasonEventArgs>(this._hangupEvent);
				d.OfferedEvent -= new EventHandler<clr_CteApi.CPOfferedEventArgs>(this._offeredEvent);
				d.OriginatedEvent -= new EventHandler<clr_CteApi.CteCPReasonAndCallInfoEventArgs>(this._originatedEvent);
				d.CallUpdated -= new EventHandler<ZentaTor.BriraTia.LANCTE.Service.CallUpdateEventArgs>(this._callUpdated);
				d.HoldEvent -= new EventHandler<clr_CteApi.CteCPCallIdEventArgs>(this._holdEvent);
				d.UnHoldEvent -= new EventHandler<clr_CteApi.CteCPCallIdEventArgs>(this._unholdEvent);
				d.Terminated -= new EventHandler<ZentaTor.BriraTia.LANCTE.Service.BcmDeviceTransactionEventArgs>(this._handleTransactionTerminated);
				d.TransferImmedEvent -= new EventHandler<clr_CteApi.CteCPTwoCallIdEventArgs>(this._tansferImmedEvent);
				d.FarEndStatus -= new EventHandler<clr_CteApi.CteCPReasonAndCallDnEventArgs>(this._farEndStatus);
				_service.MainThreadDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					if (this.BcmDeviceListChanged != null)
						this.BcmDeviceListChanged(this, new BcmDeviceEventArgs(d, BcmDeviceListOperation.Removed));
				}));
			}
		}

		/// <summary>
		/// Device subscription happens only while the runtime is not yet started. Each service
		/// device is matched against every extension, which is trimmed before the comparison, and
		/// only devices authorized for this user are kept.
		/// </summary>
		private void _initializeWorkflow()
		{
			_subscribeToLANCTECall();
			if (!_wfRuntime.IsStarted)
			{
				_wfRuntime.StartRuntime();
				BcmDevice[] list = _service.BcmDevices;
				// The device list is changed under its lock, as the device event threads read it
				// under that lock.
				lock (_bcmDeviceList)
				{
					foreach (BcmDevice d in list)
					{
						foreach (String e in _extensions)
						{
							if (e.Trim() == d.Extension && d.AuthorizedForThisUser)
							{
								_subscribeToBcmDevice(d);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stopping the runtime leaves subscribed devices and pending map entries as they are; a
		/// later _initializeWorkflow skips devices already in the list.
		/// </summary>
		private void _unInitializeWorkflow()
		{
			if (_wfRuntime.IsStarted)
			{
				LANCTECall[] all_calls = LANCTECall.AllCalls;
				_wfRuntime.StopRuntime();
			}
		}

		/// <summary>
		/// Only real transitions act. A move into Available initializes. A move out of Available,
		/// for example Available to Unavailable, uninitializes. A change between two other states
		/// does nothing.
		/// </summary>
		private void _serviceStatusChanged(ZentaTor.BriraTia.Model.Services.IThirdPartyService sender, ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus old_status, ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus new_status)
		{
			if (old_status != new_status)
			{
				if (new_status == ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus.Available)
				{
					_initializeWorkflow();
				}
				else if (old_status == ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus.Available)
				{
					_unInitializeWorkflow();
				}
			}
		}

		private void _bcmDeviceListChangedEventHandler(Object sender, BcmDeviceEventArgs e)
		{
			// Device changes matter only for extensions this user has added. Lost and gained are
			// checked separately, so a closed or unauthorized device is unsubscribed and never
			// re-added in the same pass. The device list is changed under its lock.
			lock (_bcmDeviceList)
			{
				// The match needs a stored extension equal to the trimmed device extension.
				if (_extensions.Contains(e.BcmDevice.Extension.Trim()))
				{
					//
					// Did service just lost a device?
					//
					if (e.BcmDevice.IsClosed || !e.BcmDevice.AuthorizedForThisUser)
					{
						if (_bcmDeviceList.ContainsKey(e.BcmDevice.Extension))
						{
							_unSubscribeFromBcmDevice(_bcmDeviceList[e.BcmDevice.Extension]);
						}
					}
					//
					// Did service just gain a device?
					//
					if (!e.BcmDevice.IsClosed && e.BcmDevice.AuthorizedForThisUser && !_bcmDeviceList.ContainsKey(e.BcmDevice.Extension))
					{
						_subscribeToBcmDevice(e.BcmDevice);
					}
				}
			}
		}

		/// <summary>
		/// The transaction id picks the path. Int32.MaxValue means the device already finished the
		/// command, so success is queued at once. Any other non-negative id is registered before
		/// Resume, so a Terminated event raised after the transaction resumes finds its workflow. A
		/// negative id queues failure at once. A thrown exception, such as an unknown workflow id
		/// or a duplicate transaction id, is only logged.
		/// </summary>
		private void _placeTransaction(ITransactionHandle transaction, Guid wf_inst_id, IComparable queue_name)
		{
			try
			{
				WorkflowInstance wf_instance = _wfRuntime.GetWorkflow(wf_inst_id);
				if (transaction.TransactionId >= 0)
				{
					//
					// Has the device executed the command synchronously?
					// If yes, then no event will be raised. We will simulate one by
					// queuing an event directly to the workflow.
					//
					if (transaction.TransactionId == Int32.MaxValue)
					{
						wf_instance.EnqueueItem(queue_name, new AsyncCallEventArgs(true), null, null);
					}
					else
					{
						//
						// No, command will be executed asynchronously.
						// Place a registered transaction.
						//
						WfQueueNamePair qnp = new WfQueueNamePair(wf_instance, queue_name);
						lock (_transactionMap)
						{
							_transactionMap.Add(transaction.TransactionId, qnp);
						}
						transaction.Resume();
					}
				}
				else
				{
					//
					// If transaction id is < 0 then this is an error and we are failing
					// the operation right away by queing an event directly.
					//
					wf_instance.EnqueueItem(queue_name, new AsyncCallEventArgs(false), null, null);
				}
			}
			catch (Exception unhandled_error)
			{
				ApplicationLog<LogCategories>.WriteEntry("Transaction could not be placed becase of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// The params are stored before Start, so proxy callbacks from the running workflow can
		/// find them. Guid.Empty is returned when creation or start throws; if only Start fails,
		/// the stored params stay behind.
		/// </summary>
		private Guid _createAndStartWorkflowByType(Type workflow_type, Params param)
		{
			Guid result = Guid.Empty;
			try
			{
				WorkflowInstance wf = _wfRuntime.CreateWorkflow(workflow_type, _proxyParam);
				lock (_facilityParams)
				{
					_facilityParams.Add(wf.InstanceId, param);
				}
				wf.Start();
				result = wf.InstanceId;
			}
			catch (Exception unhandled_error)
			{
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch user request because of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
			return result;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an unknown id; the Dispatch
		/// methods rely on this to take their failure path.
		/// </summary>
		private Params _getParamsSafely(Guid workflow_id)
		{
			Params p = null;
			lock (_facilityParams)
			{
				p = _facilityParams[workflow_id];
			}
			return p;
		}

		/// <summary>
		/// Throws for an extension that is not subscribed, so commands for untracked devices fail
		/// in the Dispatch methods' catch blocks.
		/// </summary>
		private BcmDevice _getBcmDeviceSafely(String ext)
		{
			BcmDevice d = null;
			lock (_bcmDeviceList)
			{
				d = _bcmDeviceList[ext];
			}
			return d;
		}

		#region IFacilityWorkflowProxy Members

		/// <summary>
		/// Each Dispatch method follows the same pattern: look up the params and the device, issue
		/// the device command, and route its transaction through _placeTransaction. On any
		/// exception, a failed handle is placed so the same path is used, and the error is logged.
		/// </summary>
		void IFacilityWorkflowProxy.DispatchAcquire(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				String local_ext = _getParamsSafely(workflow_instance_id).LocalExt;
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.Acquire((Int32)CalProtocol.CheckFacilities.AUDIO),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// The params are removed here, under the same lock as the lookup; Monitor locks are
		/// reentrant, so the nested lock in _getParamsSafely does not block. After this, later
		/// callbacks for this workflow cannot find their extension.
		/// </summary>
		void IFacilityWorkflowProxy.DispatchRelease(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				String local_ext = null;
				lock (_facilityParams)
				{
					local_ext = _getParamsSafely(workflow_instance_id).LocalExt;
					_facilityParams.Remove(workflow_instance_id);
				}
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.Release((Int32)CalProtocol.Release.USER),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		void IFacilityWorkflowProxy.DispatchEnableDnd(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				String local_ext = _getParamsSafely(workflow_instance_id).LocalExt;
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.EnableDND((Int32)CalProtocol.CheckFacilities.AUDIO),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		void IFacilityWorkflowProxy.DispatchDisableDnd(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				String local_ext = _getParamsSafely(workflow_instance_id).LocalExt;
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.DisableDND((Int32)CalProtocol.CheckFacilities.AUDIO),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Both call-forward dispatches pass the stored RemoteExt as the forwarding target.
		/// </summary>
		void IFacilityWorkflowProxy.DispatchEnableCallForward(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				Params p = _getParamsSafely(workflow_instance_id);
				String local_ext = p.LocalExt;
				String remote_ext = p.RemoteExt;
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.EnableCallForward((Int32)CalProtocol.CheckFacilities.AUDIO, remote_ext),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		void IFacilityWorkflowProxy.DispatchDisableCallForward(Guid workflow_instance_id, IComparable queue_name)
		{
			try
			{
				Params p = _getParamsSafely(workflow_instance_id);
				String local_ext = p.LocalExt;
				String remote_ext = p.RemoteExt;
				BcmDevice bcm_dev = _getBcmDeviceSafely(local_ext);
				this._placeTransaction(bcm_dev.DisableCallForward((Int32)CalProtocol.CheckFacilities.AUDIO, remote_ext),
									   workflow_instance_id,
									   queue_name);
			}
			catch (Exception unhandled_error)
			{
				this._placeTransaction(TransactionHandle.FailedTransactionHandle,
									   workflow_instance_id,
									   queue_name);
				ApplicationLog<LogCategories>.WriteEntry("Could not dispatch workflow request becasue of unhandled error: " + unhandled_error, LogDetailLevel.Medium, LogCategories.Other, 0, EventLogEntryType.Error);
			}
		}

		#endregion

		/// <summary>
		/// Returns the workflow instance id, or Guid.Empty when the workflow could not be started;
		/// the result arrives later, and failures show up through ErrorEnablingDND with the same
		/// id.
		/// </summary>
		public Guid EnableDND(IPhoneNumberContactEntry local_ext)
		{
			Params p = new Params(local_ext.RawPhoneNumber, null);
			return _createAndStartWorkflowByType(typeof(EnableDndWorkflow), p);
		}

		public Guid DisableDND(IPhoneNumberContactEntry local_ext)
		{
			Params p = new Params(local_ext.RawPhoneNumber, null);
			return _createAndStartWorkflowByType(typeof(DisableDndWorkflow), p);
		}

		/// <summary>
		/// Both RawPhoneNumbers are stored; the workflow later uses the local one to find the
		/// device and the remote one as the target.
		/// </summary>
		public Guid EnableCallForward(IPhoneNumberContactEntry local_ext, IPhoneNumberContactEntry remote_ext)
		{
			Params p = new Params(local_ext.RawPhoneNumber, remote_ext.RawPhoneNumber);
			return _createAndStartWorkflowByType(typeof(EnableCallForwardWorkflow), p);
		}

		public Guid DisableCallForward(IPhoneNumberContactEntry local_ext, IPhoneNumberContactEntry remote_ext)
		{
			Params p = new Params(local_ext.RawPhoneNumber, remote_ext.RawPhoneNumber);
			return _createAndStartWorkflowByType(typeof(DisableCallForwardWorkflow), p);
		}

		/// <summary>
		/// Only subscribed devices can place calls: the dictionary indexer throws for other
		/// extensions, and that exception is wrapped. The call is created with id -1 until
		/// _originatedEvent sees the device's real id.
		/// </summary>
		public ILANCTECall MakeCall(IPhoneNumberContactEntry local_ext, IPhoneNumberContactEntry remote_ext)
		{
			BcmDevice bd = null;
			try
			{
				bd = this._bcmDeviceList[local_ext.RawPhoneNumber];
			}
			catch (Exception ex)
			{
				throw new PhoneStarModelException("Could not make call because an invalid local extension has been specified. Please refer to the inner exception for more details.", ex);
			}
			return LANCTECall.CreateAsOutgoingAndDial(_wfRuntime, _service.MainThreadDispatcher, bd, -1, remote_ext);
		}

		/// <summary>
		/// Builds a fresh snapshot of entries, with no name and the stored raw number, each time it
		/// is read.
		/// </summary>
		public IPhoneNumberContactEntry[] Extensions
		{
			get
			{
				List<IPhoneNumberContactEntry> pnce_list = new List<IPhoneNumberContactEntry>();
				lock (_extensions)
				{
					foreach (String e in _extensions)
					{
						pnce_list.Add(new PhoneNumberContactEntry(null, e));
					}
				}
				return pnce_list.ToArray();
			}
		}

		/// <summary>
		/// Null or empty input throws. A number already in the list is ignored. The first
		/// authorized device whose extension equals the trimmed number is subscribed. The number is
		/// stored even when no device matches, so a later device-list change can still pick it up.
		/// </summary>
		public void AddLocalExtension(IPhoneNumberContactEntry ext)
		{
			if (ext == null || String.IsNullOrEmpty(ext.RawPhoneNumber))
				throw new PhoneStarModelException("The extension specified is either null or empty string!");

			lock (this._bcmDeviceList)
			{
				if (!_extensions.Contains(ext.RawPhoneNumber))
				{
					BcmDevice[] list = _service.BcmDevices;
					foreach (BcmDevice d in list)
					{
						if (d.Extension == ext.RawPhoneNumber.Trim() && d.AuthorizedForThisUser)
						{
							_subscribeToBcmDevice(d);
							break;
						}
					}
					this._extensions.Add(ext.RawPhoneNumber);
				}
			}
		}

		/// <summary>
		/// Unlike AddLocalExtension, null or empty input is silently ignored. The device is
		/// unsubscribed before the extension leaves the list, both under the device-list lock.
		/// </summary>
		public void RemoveExtension(IPhoneNumberContactEntry ext)
		{
			if (ext != null && !String.IsNullOrEmpty(ext.RawPhoneNumber))
			{
				lock (_bcmDeviceList)
				{
					if (_bcmDeviceList.ContainsKey(ext.RawPhoneNumber))
					{
						this._unSubscribeFromBcmDevice(_bcmDeviceList[ext.RawPhoneNumber]);
					}
					if (_extensions.Contains(ext.RawPhoneNumber))
					{
						_extensions.Remove(ext.RawPhoneNumber);
					}
				}
			}
		}

		/// <summary>
		/// Prefers a subscribed device; otherwise it falls back to any service device with exactly
		/// that extension, authorized or not. Returns null when neither exists.
		/// </summary>
		public BcmDevice GetBcmDevice(IPhoneNumberContactEntry ext)
		{
			BcmDevice bd = null;
			if (ext == null)
				throw new NullReferenceException();

			lock (_bcmDeviceList)
			{
				if (_bcmDeviceList.ContainsKey(ext.RawPhoneNumber))
				{
					bd = _bcmDeviceList[ext.RawPhoneNumber];
				}
			}
			if (bd == null)
			{
				BcmDevice[] bcmdevices = this._service.BcmDevices;
				foreach (BcmDevice d in bcmdevices)
				{
					if (d.Extension == ext.RawPhoneNumber)
					{
						bd = d;
						break;
					}
				}
			}
			return bd;
		}

		#region ITelephony Members

		public ZentaTor.BriraTia.Model.Services.IThirdPartyService Service
		{
			get { return this._service; }
		}

		/// <summary>
		/// True only for phone-number entries, and only while the service is Available.
		/// </summary>
		public Boolean Consumes(IContactEntry contact_entry)
		{
			return contact_entry is IPhoneNumberContactEntry && (this.Service.Status == ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus.Available);
		}

		#endregion

		/// <summary>
		/// The handlers are attached before the status check, so an availability change that occurs
		/// during construction is still seen. When the service is already Available, initialization
		/// runs right away; with no extensions yet, this starts the runtime but subscribes no
		/// devices.
		/// </summary>
		public LANCTETelephonyFacility(LancteService service)
		{
			if (service == null)
				throw new PhoneStarModelException("Service cannot be null! This is a bug!");

			this._proxyParam.Add("Proxy", this);
			this._service = service;
			this._service.ServiceAvailabilityChanged += new ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatusChanged(_serviceStatusChanged);
			this._service.BcmDeviceListChanged += new EventHandler<BcmDeviceEventArgs>(_bcmDeviceListChangedEventHandler);
			this._extensions.CollectionChanged += new NotifyCollectionChangedEventHandler(_handleExtensionListChanged);
			if (this._service.Status == ZentaTor.BriraTia.Model.Services.ServiceAvailabilityStatus.Available)
			{
				_initializeWorkflow();
			}
		}
	}
}
