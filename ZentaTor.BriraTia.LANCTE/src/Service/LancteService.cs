using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Error;
using ZentaTor.BriraTia.LANCTE.Service.Queue;

using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.LANCTE.Telephony.Activities;


using ZentaTor.BriraTia.Utils.Timers;

using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Runtime.Tracking;
using System.Threading;
using System.Collections.Specialized;
using System.Windows.Threading;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.LANCTE.Service.ApiCalls;


using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.LANCTE.Service
{
	#region BcmDeviceEventArgs

	/// <summary>
	/// Event Args to a O-List event for a device
	/// </summary>
	public class BcmDeviceEventArgs : EventArgs
	{
		/// <summary>
		/// Safe accesor for the device details
		/// </summary>
		public BcmDevice BcmDevice
		{
			get { return _bcmDevice; }
		}

		/// <summary>
		/// Safe accessor for the list operation
		/// </summary>
		public BcmDeviceListOperation ListOperatoin
		{
			get { return _listOperation; }
		}

		/// <summary>
		/// General Ctor.
		/// Throws NullReferenceException if device isn't valid
		/// </summary>
		/// <param name="device">the device</param>
		/// <param name="list_operation">the list operation</param>
		public BcmDeviceEventArgs(BcmDevice device, BcmDeviceListOperation list_operation)
		{
			if (device == null)
			{
				//something went too wrong if the device is null!
				throw new NullReferenceException();
			}
			_bcmDevice = device;
			_listOperation = list_operation;
		}

		/// <summary>
		/// Private member holds all the info on the device
		/// </summary>
		private BcmDevice                      _bcmDevice;

		/// <summary>
		/// Private member enum to specify which
		/// list operation was preformed on the device
		/// </summary>
		private BcmDeviceListOperation         _listOperation;
	}

	#endregion
	// END BcmDeviceEventArgs

	#region BcmDeviceTransactionEventArgs

	/// <summary>
	/// Event Args to a notification about the sucess/faliure of a transaction
	/// </summary>
	public class BcmDeviceTransactionEventArgs : EventArgs
	{
		/// <summary>
		/// Safe accessor for the non-available call id
		/// </summary>
		public int CallId
		{
			get
            {
                return _callId;
            }
		}

		public int TransactionId
		{
			get
			{
				return _tranId;
			}
		}
		/// <summary>
		/// Private member holds the Call Id that required an alternative call id
		/// </summary>
        private int _callId        = -1;

		private int _tranId;

        private clr_CteApi.clr_CteError _returnCode;

		private bool _isSuccess    = true;

		public BcmDeviceTransactionEventArgs(int tran_id)
		{
			_tranId	 = tran_id ;
		}

        public Boolean Success
        {
            get
            {
                return _isSuccess;
            }
        }

        public clr_CteApi.clr_CteError ReturnCode
        {
            get
            {
                return _returnCode;
            }
        }
        public BcmDeviceTransactionEventArgs(
			int                      tran_id,
			int                      call_id, 
			Boolean                  success, 
			clr_CteApi.clr_CteError   return_code)
		{
			_tranId      = tran_id;
			_callId      = call_id;
			_isSuccess   = success;
			_returnCode  = return_code;
		}
       
	}

    #endregion

    #region DeviceAcquireCounter

    internal class DeviceAcquireCounter
    {
        private object _critSection         = new object();
        private int    _referenceCounter;

        private bool   _wait;

        public DeviceAcquireCounter()
        {
        }
        private void _block()
        {
            _wait   = true;
            return;
        }

        private void _unblock()
        {
            _wait    = false;
                
            Monitor.Pulse(_critSection);

            return;
        }

        /// <summary>
        /// A new transaction is tarts, thus we need to prevent acquire for 
        /// running 
        /// 
        /// begin and end operations should always run in pairs!!, should be wrapped with try{}catch()
        /// </summary>
        /// <returns>acquire script has to be invoked</returns>
        public bool BeginAcquireTransaction()
        {
         
            bool wasZero          = false;

            lock(_critSection) 
            {
                while(_wait)
                {
                    // Wait releases the lock; the loop re-checks _wait because a wake-up does not
                    // prove the block was lifted.
                    Monitor.Wait(_critSection);
                }

                // Only the first acquirer, at a count of 0, gets true and must run the acquire
                // script. Later acquirers just add a reference and get false.
                if(_referenceCounter > 0)
                {
                    _referenceCounter++;
                }
                else
                {
                    // The count stays 0 here. It is raised only in EndAcquireTransaction, and only
                    // if the script succeeded, so a failed first acquire leaves the device
                    // unacquired.
                    wasZero    = true;
                    _block();
                }
            }
            return wasZero;
        }
        /// <summary>
        /// End an acquire transaction
        /// </summary>
        /// <returns>acquire script succeeded</returns>
        public void EndAcquireTransaction(bool success)
        {
            // Must follow every BeginAcquireTransaction, even one that returned false. Otherwise
            // waiters stay blocked if the first caller never ends.
            lock(_critSection)
            {
                if(success)
                {
                    _referenceCounter++;
                }

                // Pulse wakes one waiter. It re-checks _wait, sees it false and continues.
                _unblock();

                return;
            }
        }


        /// <summary>
        /// A transaction is about to end, thus we need to prevent acquire for 
        /// from starting.
        /// 
        /// begin and end operations should always run in pairs
        /// should be wrapped with try{}catch()
        /// </summary>
        /// <returns>release script has to be invoked</returns>
        public bool BeginReleaseTransaction()
        {
            bool mustInvoke    = false;
         
            lock(_critSection) 
            {
                while(_wait)
                {
                    Monitor.Wait(_critSection);
                }

                // A release without a matching acquire is rejected rather than driving the count
                // negative.
                if(_referenceCounter == 0)
                {
                    throw new LancteError("DeviceAcquireCounter validation failed!");
                }

                // Only the last holder, at a count of 1, must run the release script. The
                // decrement to 0 waits for EndReleaseTransaction(true).
                if(_referenceCounter == 1)
                {
                    mustInvoke    = true;
                    // Block until the release script ends, so no acquire can start against a
                    // device being released.
                    _block();
                }
                else
                {
                    mustInvoke    = false;
                    _referenceCounter--;
                }
            }

            return mustInvoke;
        }
        /// <summary>
        /// End an release transaction
        /// </summary>
        /// <returns>release script succeeded</returns>
        public void EndReleaseTransaction(bool success)
        {
            lock(_critSection)
            {
                if(success)
                {
                    _referenceCounter--;
                }

                // Guards against an End without a matching Begin. The throw happens before
                // _unblock, so waiters stay blocked.
                if(_referenceCounter < 0)
                {
                    throw new LancteError("DeviceAcquireCounter validation failed!");
                }

                _unblock();

                return;
            }
        }

        /// <summary>
        /// Try to quit the while() looping of Being__Transaction()
        /// </summary>
        public void ShutDown()
        {
            lock(_critSection)
            {
                // PulseAll wakes every waiter, and with _wait false they all leave their loops.
                // After this the count no longer guarantees pairing.
                _wait      = false;

                Monitor.PulseAll(_critSection);
            }
        }
    }
    #endregion
    // END DeviceAcquireCounter

    #region ConfiguredClassList
    /// <summary>
    /// This class collects the client lists of every remote client type
    /// and determines whether the client class list is configured.
    /// </summary>		 
    internal class ConfiguredClassList : ITimeoutable
    {
        private class ClientListTransaction
        {
            public int         DataId;
            
            public string      ListInfo;

            public uint        TransactionId;
        }

		public ConfiguredClassList(LancteService service)
		{
			if(service == null)
			{
				throw new ArgumentNullException();
			}

		    _service                            = service;

		    // Sized Max + 1 so the remote client type can be used directly as the index. Slots
		    // below Min stay null and are never read.
		    _remoteClistLists                   = new ClientListTransaction[clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE + 1];
		    
		    for(Int32 y = clr_CteApi.CteApiProvider.Min_REMOTE_CLIENT_TYPE;
		        y <= clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE;
		        y++)
            {
                _remoteClistLists[y]            = new ClientListTransaction();    
            }
		    _clientsWithPrivileges              = new List<String>();
            
            // The event arrives on a foreign thread. Close must remove this handler, or the
            // provider keeps this instance alive.
            clr_CteApi.CteApiProvider.Instance.System_ClientListInfo
                 += new EventHandler<clr_CteApi.ClientListInfoEventArgs>(_clientListInfo_ForeignThread);
            
		}

        static ConfiguredClassList()
        {
            _dataIdCounter = 0;
        }

        /// <summary>
        /// Garbage cleaning
        /// </summary>
        public void Close()
        {
            clr_CteApi.CteApiProvider.Instance.System_ClientListInfo
                 -= new EventHandler<clr_CteApi.ClientListInfoEventArgs>(_clientListInfo_ForeignThread);
        }

        /// <summary>
        /// Marks the client list as configured and raises the
        /// "Finished" event on the main thread.
        /// </summary>
        /// <returns></returns>
        public Boolean AskIfClientListConfigured()      
        {
            Boolean hasSucceeded                    = true;
            ClientListIsConfigured                  = true;

            // The event is raised through the dispatcher, so handlers always run on the main
            // thread and never on the caller's thread.
            _service.MainThreadDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
		    {
                if(_finished != null)
			    {
				    _finished(this, EventArgs.Empty);
			    }
		    }));

            return hasSucceeded;
        }


        /// <summary>
        /// Called by the timer thread, when the timeout expires.
        /// A query still in progress is discarded: the collected
        /// lists are cleared and the "Finished" event is raised.
        /// </summary>
        /// <param name="state"></param>
        void ITimeoutable.Timeout(Object state)
        {
            // Same lock as the packet handler, so a timeout cannot interleave with a packet being
            // appended.
            lock(_remoteClistLists)
            {
                // The check makes a late timeout a no-op once the query has finished normally.
                if(InProgress)
                {
                    InProgress                              = false;
                    // Null means "unknown", as opposed to false, which means "queried and nothing
                    // configured".
                    ClientListIsConfigured                  = null;
                    // The whole list is cleared
                    ClientsWithPrivileges.Clear();
                    for(int y = clr_CteApi.CteApiProvider.Min_REMOTE_CLIENT_TYPE; 
                        y <= clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE; 
                        y++)
                    {
                        _remoteClistLists[y].DataId	                = 0;
                        _remoteClistLists[y].TransactionId          = 0;
                        _remoteClistLists[y].ListInfo		        = String.Empty;
                    }
                    _service.MainThreadDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
					{
                        if(_finished != null)
						{
							_finished(this, EventArgs.Empty);
						}
					}));
                }
            }
        }

        bool ITimeoutable.IsOneShot
        {
            get
            {
                return true;
            }
        }

        object ITimeoutable.State
        {
            get
            {
                return null;
            }
        }

        private void _clientListInfo_ForeignThread(Object sender, clr_CteApi.ClientListInfoEventArgs e)
        {
            	// Packets for all client types are appended under this lock.
            	// _finishedRemoteClientType takes it again, which works because Monitor locks are
            	// re-entrant.
            	lock(_remoteClistLists)
		        {
                    // find the list belonging to the event
            		
                    for(Int32 y = clr_CteApi.CteApiProvider.Min_REMOTE_CLIENT_TYPE;
                        y <= clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE;
                        y++)
                    {
			            // The slot is found by DataId, not by client type. A packet whose DataId
			            // matches no slot is dropped.
			            if(_remoteClistLists[y].DataId == e.DataId)
			            {
                            if(!String.IsNullOrEmpty(e.ListInfo))
                            {   
                                // Packets are separated by '\0' characters
                                if(!String.IsNullOrEmpty(_remoteClistLists[y].ListInfo))
                                {
                                    // The separator is added only between packets, so joining "a"
                                    // and "b" gives "a\0b". Split later yields ["a","b"] with no
                                    // empty leading entry.
                                    _remoteClistLists[y].ListInfo                  += '\0';
                                }

			                    _remoteClistLists[y].ListInfo       += e.ListInfo;
                            }

                            // The slot is closed only on the packet reporting 0 left, even if that
                            // packet carries no list text.
                            if(e.PacketsLeft == 0)
                            {
                                // this was the last packet, the query is completed
                                _finishedRemoteClientType(y);
                            }
                            // Stop at the first match, so a packet updates at most one slot.
                            break;
                        }
                    }
                }
        }
		
        private EventHandler _finished            = null;

        public event EventHandler Finished
	    {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add 
            {
		        _finished += value;
	        }

                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
            {
		        _finished -= value;
	        }
	    }

        private Nullable<Boolean> _clientListIsConfigured = null;

        public Nullable<Boolean> ClientListIsConfigured
        {   
            get 
            {
                return _clientListIsConfigured;
            }
            private set
            {
                _clientListIsConfigured = value;
            }
            
        }

        public Boolean InProgress
        {
            get
            {
                return _inProgress;
            }
            private set
            {
                _inProgress = value;
            }
        
        }
        /// <summary>
        /// Finished for a specified remote client type
        /// </summary>
        /// <param name="ARemoteClientType"></param>
        private void _finishedRemoteClientType(Int32 ARemoteClientType)
        {
            lock(_remoteClistLists)
            {
                // -1 marks this type as done. The query counts as complete only once every slot's
                // DataId is negative.
                _remoteClistLists[ARemoteClientType].DataId  = -1;
                // Finished for all types??
                Boolean wasAllFinished   = true;
                // Check if all remote client types have finished
                for(Int32 y = clr_CteApi.CteApiProvider.Min_REMOTE_CLIENT_TYPE;
                    y <= clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE;
                    y++)
                {
                    if(_remoteClistLists[y].DataId >= 0)
                    {
                        wasAllFinished  = false;
                        break;
                    }
                }

                if(wasAllFinished)
                {
                    Boolean wasAllListInfoNull   = true;
                    for(Int32 y = clr_CteApi.CteApiProvider.Min_REMOTE_CLIENT_TYPE;
                        y <= clr_CteApi.CteApiProvider.Max_REMOTE_CLIENT_TYPE;
                        y++)
                    {
                        if(!(String.IsNullOrEmpty(_remoteClistLists[y].ListInfo)))
                        {
                            // The packets are split back on '\0'. Entries are appended to whatever
                            // the list already holds.
                            ClientsWithPrivileges.AddRange(_remoteClistLists[y].ListInfo.Split(new char[1] { '\0' }));
                            wasAllListInfoNull = false;
                        }
                    }
                    // True only if at least one client type returned a non-empty list.
                    ClientListIsConfigured   = !wasAllListInfoNull;
                    InProgress               = false;
                    _service.MainThreadDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
			        {
                        // The timer is unscheduled on the main thread before Finished is raised. A
                        // timeout already running finds InProgress false and does nothing.
                        MultiTimer.Instance.UnScheduleObject(this);
                        if(_finished != null)
				        {
					        _finished(this, EventArgs.Empty);
				        }
			        }));
                }
            }
        }

        private List<String> _clientsWithPrivileges;

        public List<String> ClientsWithPrivileges
        {
            get
            {
                return _clientsWithPrivileges;
            }
        }

        private LancteService               _service;

		/// <summary>
		/// Client list transactions, indexed by the remote client type
		/// </summary>
		private ClientListTransaction[]     _remoteClistLists;

        private bool						 _inProgress								= false;

		private static int					 _dataIdCounter;
	}

	#endregion
	// END ConfiguredClassList


	#region CallUpdateEventArgs

	/// <summary>
	/// Event Args to a call in updated
	/// </summary>
	public class CallUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// Private member holds the call-id
		/// </summary>
		private int                  _callId;

		/// <summary>
		/// Private member holds the query call holding thae call info
		/// </summary>
		private clr_CteApi.clr_QueryCall        _queryCall;

		/// <summary>
		/// Safe accesor for the Call ID
		/// </summary>
		public int CallId
		{
			get { return _callId; }
		}

		/// <summary>
		/// Safe accesor for the remote end's phone number
		/// </summary>
		public string RemotePhoneNumber
		{
			get { return _queryCall.FarEnd.dn; }
		}

		/// <summary>
		/// Safe accesor for the query call that holds the call info
		/// </summary>
		public clr_CteApi.clr_QueryCall QueryCall
		{
			get { return _queryCall; }
		}

		/// <summary>
		/// Safe accesor for the call number
		/// </summary>
		public string CallNumber
		{
			get { return _queryCall.FarEnd.callDn; }
		}

		/// <summary>
		/// General Ctor.
		/// </summary>
		/// <param name="call_id"></param>
		/// <param name="query_call"></param>
        public CallUpdateEventArgs(int					 call_id, 
								   clr_CteApi.clr_QueryCall   query_call)
		{
			_callId = call_id;
			_queryCall = query_call;
		}
	}

	#endregion
	// END CallUpdateEventArgs

	#region MonitorDeviceIdEventArgs

	/// <summary>
	/// Eventarguments with the monitor device id
	/// </summary>
	public class MonitorDeviceIdEventArgs : EventArgs
	{
		/// <summary>
		/// Private member holds the monitor device id
		/// </summary>
		private int                 _monitorDeviceId;

		/// <summary>
		/// Safe accessor for the monitor device id
		/// </summary>
		public int MonitorDeviceId
		{
			get { return _monitorDeviceId; }
		}

		/// <summary>
		/// General Ctor.
		/// </summary>
		/// <param name="monitor_device_id"></param>
		public MonitorDeviceIdEventArgs(int monitor_device_id)
		{
			_monitorDeviceId = monitor_device_id;
		}
	}

	#endregion

	#region LancteService

	/// <summary>
	/// The LANCTE service: one connection through the CTE API to the BCM at the address the LANCTE
	/// settings name, and one BcmDevice per extension the BCM lists or the settings configure. Each
	/// request returns a transaction handle; Resume() queues it by priority (lowest number first)
	/// and sends it. The reply, and every call-progress or device indication, comes back on the CTE
	/// API's thread and is handed to the device it concerns.
	/// </summary>
	public class LancteService : ILANCTEService
	{
		#region WorkItem

		internal enum Request
		{
			QueryCall, QueryDevice, MakeCall, EnableCallForward, DisableCallForward, SetDoNotDisturb,
			Acquire, Release, DisconnectCall, HoldCall, UnholdCall, RedirectCall, JoinCalls,
			TransferCall, AnswerCall, MonitorDeviceBegin, MonitorDeviceEnd, ToggleMonitorDeviceStatus
		}

		/// <summary>
		/// One request waiting in the queue or for its reply.
		/// </summary>
		internal class WorkItem : IPrioritizedItem
		{
			public readonly int TransactionId;
			public readonly Request Request;
			public readonly TelephonyCallArgs Args;
			private readonly int _priority;
			/// <summary>
			/// A toggle that was sent as MonitorDeviceEnd; its reply reports monitor id -1.
			/// </summary>
			public bool TogglesOff;

			public WorkItem(int priority, int transaction_id, Request request, TelephonyCallArgs args)
			{
				_priority = priority;
				TransactionId = transaction_id;
				Request = request;
				Args = args;
			}

			public int Priority
			{
				get { return _priority; }
			}

			public override string ToString()
			{
				return Request + "#" + TransactionId + " " + Args;
			}
		}

		#endregion

		private readonly Dispatcher _mainThreadDispatcher;
		private ServiceAvailabilityStatus _status = ServiceAvailabilityStatus.Unavailable;
		private ServiceAPIState _apiState = ServiceAPIState.ApiUnknownState;
		private LancteServiceError _lastInitializationError = LancteServiceError.NoError;
		private clr_CteApi.clr_SwitchInfo _switchInfo;
		private LANCTESection _section;
		private ConfiguredClassList _classList;
		private bool _connected;
		/// <summary>
		/// The extensions the BCM lists, asked for once connected; null until they arrive.
		/// </summary>
		private List<string> _listedExtensions;

		private readonly List<BcmDevice> _devices = new List<BcmDevice>();
		private readonly PrioritizedQueue<WorkItem> _queue = new PrioritizedQueue<WorkItem>();
		/// <summary>
		/// Sent requests by the CTE transaction id their reply will carry.
		/// </summary>
		private readonly Dictionary<uint, WorkItem> _sent = new Dictionary<uint, WorkItem>();
		/// <summary>
		/// Devices by the device id the BCM gave them, for routing indications.
		/// </summary>
		private readonly Dictionary<int, IBcmDeviceNotifications> _devicesById = new Dictionary<int, IBcmDeviceNotifications>();
		/// <summary>
		/// Device ids of the monitors that ToggleMonitorDeviceStatus holds.
		/// </summary>
		private readonly Dictionary<IBcmDeviceNotifications, int> _toggledMonitors = new Dictionary<IBcmDeviceNotifications, int>();
		private int _lastTransactionId;

		public LancteService(Dispatcher main_thread_dispatcher)
		{
			_mainThreadDispatcher = main_thread_dispatcher;
		}

		#region API start and stop

		/// <summary>
		/// Starts the CTE API; throws LancteError when it cannot start.
		/// </summary>
		public static void StartupApi()
		{
			clr_CteApi.clr_CteError code = clr_CteApi.CteApiProvider.Instance.Startup();
			if (code != clr_CteApi.clr_CteError.ms_OKAY)
				throw new LancteError("The CTE API could not be started: " + code);
		}

		public static void ShutdownApi()
		{
			clr_CteApi.CteApiProvider.Instance.Shutdown();
		}

		#endregion

		#region IThirdPartyService

		public ServiceAvailabilityStatus Status
		{
			get { return _status; }
		}

		public ServiceAPIState APIState
		{
			get { return _apiState; }
		}

		public Dispatcher MainThreadDispatcher
		{
			get { return _mainThreadDispatcher; }
		}

		public string InternalServiceName
		{
			get { return "LAN-CTE"; }
		}

		public event ServiceAvailabilityStatusChanged ServiceAvailabilityChanged;
		public event ServiceAPIStateChanged ServiceAPIStateChanged;

		/// <summary>
		/// Connects to the BCM and asks whether this client may use it; the service becomes
		/// Available once the answer and the BCM's device list arrive on the main thread, with one
		/// device per extension the BCM lists and per configured extension; with no extension
		/// configured (the first start) the user chooses among them. A failure leaves it Unavailable
		/// with LastInitializationError set.
		/// </summary>
		public void Initialize()
		{
			if (_status == ServiceAvailabilityStatus.Available)
				return;
			_disconnect();

			if (_section == null)
			{
				_section = (LANCTESection)PhoneStarConfiguration.Instance;
				((INotifyCollectionChanged)_section.Extensions).CollectionChanged += _handleExtensionsChanged;
			}

			clr_CteApi.clr_CteError code;
			try
			{
				StartupApi();
				_hookApi(true);
				code = clr_CteApi.CteApiProvider.Instance.Connect(_section.BcmIpAddress);
			}
			catch (LancteError)
			{
				code = clr_CteApi.clr_CteError.me_cte_NOT_READY;
			}
			if (code != clr_CteApi.clr_CteError.ms_OKAY)
			{
				_hookApi(false);
				_fail(code == clr_CteApi.clr_CteError.me_cte_NOT_READY ? LancteServiceError.CteApiCorrupted : LancteServiceError.BcmConnectionFailure);
				return;
			}
			_connected = true;

			uint tran_id;
			clr_CteApi.CteApiProvider.Instance.QuerySwitchInfo(out tran_id);

			_classList = new ConfiguredClassList(this);
			_classList.Finished += _handleClassListFinished;
			_classList.AskIfClientListConfigured();
		}

		public void UnInitialize()
		{
			_disconnect();

			BcmDevice[] devices;
			lock (_devices)
			{
				devices = _devices.ToArray();
				_devices.Clear();
			}
			foreach (BcmDevice d in devices)
			{
				d.Close();
				_fireBcmDeviceListChanged(d, BcmDeviceListOperation.Removed);
			}

			if (_status == ServiceAvailabilityStatus.Available)
				_setStatus(ServiceAvailabilityStatus.Unavailable);
		}

		#endregion

		#region ILANCTEService

		public LancteServiceError LastInitializationError
		{
			get { return _lastInitializationError; }
		}

		public BcmDevice[] BcmDevices
		{
			get
			{
				lock (_devices)
				{
					return _devices.ToArray();
				}
			}
		}

		public event EventHandler<BcmDeviceEventArgs> BcmDeviceListChanged;

		#endregion

		/// <summary>
		/// The switch's answer to the switch info query; null until it arrives.
		/// </summary>
		public clr_CteApi.clr_SwitchInfo SwitchInfo
		{
			get { return _switchInfo; }
		}

		#region Requests

		public ITransactionHandle QueryCall(int priority, CallArgsWithCallId args) { return _newTransaction(priority, Request.QueryCall, args); }
		public ITransactionHandle QueryDevice(int priority, CallArgsWithQueryMask args) { return _newTransaction(priority, Request.QueryDevice, args); }
		public ITransactionHandle MakeCall(int priority, CallArgsWithExtension args) { return _newTransaction(priority, Request.MakeCall, args); }
		public ITransactionHandle EnableCallForward(int priority, CallArgsWithExtension args) { return _newTransaction(priority, Request.EnableCallForward, args); }
		public ITransactionHandle DisableCallForward(int priority, CallArgsWithExtension args) { return _newTransaction(priority, Request.DisableCallForward, args); }
		public ITransactionHandle SetDoNotDisturb(int priority, CallArgsWithStatus args) { return _newTransaction(priority, Request.SetDoNotDisturb, args); }
		public ITransactionHandle Acquire(int priority, TelephonyCallArgs args) { return _newTransaction(priority, Request.Acquire, args); }
		public ITransactionHandle Release(int priority, CallArgsForAcquiredDevice args) { return _newTransaction(priority, Request.Release, args); }
		public ITransactionHandle DisconnectCall(int priority, CallArgsWithCallId args) { return _newTransaction(priority, Request.DisconnectCall, args); }
		public ITransactionHandle HoldCall(int priority, CallArgsWithCallId args) { return _newTransaction(priority, Request.HoldCall, args); }
		public ITransactionHandle UnholdCall(int priority, CallArgsWithCallId args) { return _newTransaction(priority, Request.UnholdCall, args); }
		public ITransactionHandle RedirectCall(int priority, CallArgsWithCallIdAndExtension args) { return _newTransaction(priority, Request.RedirectCall, args); }
		public ITransactionHandle JoinCalls(int priority, CallArgsWithCallIds args) { return _newTransaction(priority, Request.JoinCalls, args); }
		public ITransactionHandle TransferCall(int priority, CallArgsWithCallIdAndExtension args) { return _newTransaction(priority, Request.TransferCall, args); }
		public ITransactionHandle AnswerCall(int priority, CallArgsWithCallId args) { return _newTransaction(priority, Request.AnswerCall, args); }
		public ITransactionHandle MonitorDeviceBegin(int priority, TelephonyCallArgs args) { return _newTransaction(priority, Request.MonitorDeviceBegin, args); }
		public ITransactionHandle MonitorDeviceEnd(int priority, CallArgsForMonitoredDevice args) { return _newTransaction(priority, Request.MonitorDeviceEnd, args); }

		/// <summary>
		/// Brings the BCM's monitoring of the device in line with its IsDeviceMonitored. Nobody
		/// waits on this transaction, so it is sent at once.
		/// </summary>
		public ITransactionHandle ToggleMonitorDeviceStatus(int priority, TelephonyCallArgs args)
		{
			ITransactionHandle handle = _newTransaction(priority, Request.ToggleMonitorDeviceStatus, args);
			handle.Resume();
			return handle;
		}

		private ITransactionHandle _newTransaction(int priority, Request request, TelephonyCallArgs args)
		{
			WorkItem item = new WorkItem(priority, Interlocked.Increment(ref _lastTransactionId), request, args);
			return new TransactionHandle(item, _enqueue);
		}

		private void _enqueue(WorkItem item)
		{
			lock (_queue)
			{
				_queue.Enqueue(item);
			}
			while (true)
			{
				WorkItem next;
				lock (_queue)
				{
					if (_queue.Count == 0)
						break;
					next = _queue.Dequeue();
				}
				_send(next);
			}
		}

		/// <summary>
		/// Sends a request; one the API refuses is answered at once with the API's error code.
		/// </summary>
		private void _send(WorkItem item)
		{
			clr_CteApi.CteApiProvider api = clr_CteApi.CteApiProvider.Instance;
			TelephonyCallArgs a = item.Args;
			IBcmDeviceNotifications device = a.BcmDeviceNotifications;
			clr_CteApi.clr_CteError code = clr_CteApi.clr_CteError.me_NOT_REGISTERED;
			uint t = 0;
			bool skipped = false;

			// The reply may arrive on the API's thread before the request returns, so it waits
			// for this lock until the request is on record.
			lock (_sent)
			{
				if (_connected)
				{
					switch (item.Request)
					{
						case Request.Acquire: code = api.Acquire(device.Extension, out t); break;
						case Request.Release: code = api.Release(_id(a), out t); break;
						case Request.MonitorDeviceBegin: code = api.MonitorDeviceBegin(device.Extension, out t); break;
						case Request.MonitorDeviceEnd: code = api.MonitorDeviceEnd((ushort)((CallArgsForMonitoredDevice)a).MonitorId, out t); break;
						case Request.MakeCall: code = api.MakeCall(_id(a), ((CallArgsWithExtension)a).Extension, out t); break;
						case Request.AnswerCall: code = api.AnswerCall(_id(a), _callId(a), out t); break;
						case Request.DisconnectCall: code = api.DisconnectCall(_id(a), _callId(a), out t); break;
						case Request.HoldCall: code = api.HoldCall(_id(a), _callId(a), out t); break;
						case Request.UnholdCall: code = api.UnholdCall(_id(a), _callId(a), out t); break;
						case Request.RedirectCall: code = api.RedirectCall(_id(a), _callId(a), ((CallArgsWithCallIdAndExtension)a).Extension, out t); break;
						case Request.TransferCall: code = api.TransferCall(_id(a), _callId(a), ((CallArgsWithCallIdAndExtension)a).Extension, out t); break;
						case Request.JoinCalls: code = api.JoinCalls(_id(a), (ushort)((CallArgsWithCallIds)a).CallId1, (ushort)((CallArgsWithCallIds)a).CallId2, out t); break;
						case Request.SetDoNotDisturb: code = api.SetDoNotDisturb(_id(a), (ushort)((CallArgsWithStatus)a).Status, out t); break;
						case Request.EnableCallForward: code = api.EnableCallForward(_id(a), ((CallArgsWithExtension)a).Extension, out t); break;
						case Request.DisableCallForward: code = api.DisableCallForward(_id(a), out t); break;
						case Request.QueryCall: code = api.QueryCall(_id(a), _callId(a), out t); break;
						case Request.QueryDevice: code = api.QueryDevice(_id(a), ((CallArgsWithQueryMask)a).QueryMask, out t); break;
						case Request.ToggleMonitorDeviceStatus:
							int monitor_id;
							bool held = _toggledMonitors.TryGetValue(device, out monitor_id);
							if (device.IsDeviceMonitored == held)
							{
								// Nothing to change: answered as skipped without asking the BCM.
								code = clr_CteApi.clr_CteError.ms_OKAY;
								skipped = true;
								break;
							}
							item.TogglesOff = held;
							code = held ? api.MonitorDeviceEnd((ushort)monitor_id, out t) : api.MonitorDeviceBegin(device.Extension, out t);
							break;
					}
				}
				if (!skipped && code == clr_CteApi.clr_CteError.ms_OKAY)
					_sent[t] = item;
			}

			if (skipped)
				device.ToggleDeviceMonitorStatusResponseHandler(new ToggleMonitorDeviceStatusResponseArgs(code, item.TransactionId, true, device.MonitorDeviceId));
			else if (code != clr_CteApi.clr_CteError.ms_OKAY)
				_reply(item, code, -1, a is CallArgsWithCallId ? ((CallArgsWithCallId)a).CallId : -1, null);
		}

		private static ushort _id(TelephonyCallArgs args)
		{
			return (ushort)((CallArgsForAcquiredDevice)args).AcquireId;
		}

		private static ushort _callId(TelephonyCallArgs args)
		{
			return (ushort)((CallArgsWithCallId)args).CallId;
		}

		/// <summary>
		/// Hands a reply to the device that made the request.
		/// </summary>
		private void _reply(WorkItem item, clr_CteApi.clr_CteError code, int device_id, int call_id, object data)
		{
			IBcmDeviceNotifications d = item.Args.BcmDeviceNotifications;
			int t = item.TransactionId;
			switch (item.Request)
			{
				case Request.Acquire: d.AcquireResponseHandler(new DeviceInfoResponseArgs(code, t, device_id, data as string)); break;
				case Request.Release: d.ReleaseResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.MonitorDeviceBegin: d.MonitorDeviceBeginResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.MonitorDeviceEnd: d.MonitorDeviceEndResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.ToggleMonitorDeviceStatus:
					if (code == clr_CteApi.clr_CteError.ms_OKAY || code == clr_CteApi.clr_CteError.me_ALREADY_MONITORED)
					{
						if (item.TogglesOff)
						{
							_toggledMonitors.Remove(d);
							device_id = -1;
						}
						else
							_toggledMonitors[d] = device_id;
					}
					d.ToggleDeviceMonitorStatusResponseHandler(new ToggleMonitorDeviceStatusResponseArgs(code, t, false, device_id));
					break;
				case Request.MakeCall: d.MakeCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.AnswerCall: d.AnswerCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.DisconnectCall: d.DisconnectCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.HoldCall: d.HoldCallResponseHandler(new HoldCallResponseArgs(code, t, device_id, call_id, data is byte ? (short)(byte)data : (short)0)); break;
				case Request.UnholdCall: d.UnholdCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.RedirectCall: d.RedirectCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.TransferCall: d.TransferCallResponseHandler(new CallIdResponseArgs(code, t, device_id, call_id)); break;
				case Request.JoinCalls: d.JoinCallsResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.SetDoNotDisturb: d.SetDndResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.EnableCallForward: d.EnableCallForwardResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.DisableCallForward: d.DisableCallForwardResponseHandler(new DeviceIdResponseArgs(code, t, device_id)); break;
				case Request.QueryCall: d.QueryCallReponseHandler(new QueryCallResponseArgs(code, t, device_id, call_id, data as clr_CteApi.clr_QueryCall)); break;
				// The BCM's reply does not echo the query mask, so the request's mask goes with it.
				case Request.QueryDevice: d.QueryDeviceResponseHandler(new QueryDeviceResponseArgs(code, t, device_id, data as clr_CteApi.clr_DeviceInfo, ((CallArgsWithQueryMask)item.Args).QueryMask)); break;
			}
		}

		#endregion

		#region CTE API events (on the API's thread)

		private void _hookApi(bool on)
		{
			clr_CteApi.CteApiProvider api = clr_CteApi.CteApiProvider.Instance;
			if (on)
			{
				api.Telephony_AcquireResp += _onReply;
				api.Telephony_ReleaseResp += _onReply;
				api.Telephony_MonitorDeviceBeginResp += _onReply;
				api.Telephony_MonitorDeviceEndResp += _onReply;
				api.Telephony_MakeCallResp += _onReply;
				api.Telephony_AnswerCallResp += _onReply;
				api.Telephony_DisconnectCallResp += _onReply;
				api.Telephony_HoldCallResp += _onReply;
				api.Telephony_UnholdCallResp += _onReply;
				api.Telephony_RedirectCallResp += _onReply;
				api.Telephony_TransferCallResp += _onReply;
				api.Telephony_JoinCallsResp += _onReply;
				api.Telephony_SetDoNotDisturbResp += _onReply;
				api.Telephony_EnableCallForwardResp += _onReply;
				api.Telephony_DisableCallForwardResp += _onReply;
				api.Telephony_QueryCallResp += _onReply;
				api.Telephony_QueryDeviceResp += _onReply;
				api.Telephony_QuerySwitchInfoResp += _onSwitchInfo;
				api.Telephony_DeviceListExResp += _onDeviceList;
				api.CP_Originated += _onOriginated;
				api.CP_Offered += _onOffered;
				api.CP_Connected += _onConnected;
				api.CP_Disconnect += _onDisconnect;
				api.CP_Hold += _onHold;
				api.CP_Unhold += _onUnhold;
				api.CP_TransferImmed += _onTransferImmed;
				api.CP_CallForward += _onCallForward;
				api.CP_FarEndStatus += _onFarEndStatus;
				api.Device_DoNotDisturb += _onDoNotDisturb;
				api.Device_EnableCallForward += _onEnableCallForward;
				api.Device_DisableCallForward += _onDisableCallForward;
			}
			else
			{
				api.Telephony_AcquireResp -= _onReply;
				api.Telephony_ReleaseResp -= _onReply;
				api.Telephony_MonitorDeviceBeginResp -= _onReply;
				api.Telephony_MonitorDeviceEndResp -= _onReply;
				api.Telephony_MakeCallResp -= _onReply;
				api.Telephony_AnswerCallResp -= _onReply;
				api.Telephony_DisconnectCallResp -= _onReply;
				api.Telephony_HoldCallResp -= _onReply;
				api.Telephony_UnholdCallResp -= _onReply;
				api.Telephony_RedirectCallResp -= _onReply;
				api.Telephony_TransferCallResp -= _onReply;
				api.Telephony_JoinCallsResp -= _onReply;
				api.Telephony_SetDoNotDisturbResp -= _onReply;
				api.Telephony_EnableCallForwardResp -= _onReply;
				api.Telephony_DisableCallForwardResp -= _onReply;
				api.Telephony_QueryCallResp -= _onReply;
				api.Telephony_QueryDeviceResp -= _onReply;
				api.Telephony_QuerySwitchInfoResp -= _onSwitchInfo;
				api.Telephony_DeviceListExResp -= _onDeviceList;
				api.CP_Originated -= _onOriginated;
				api.CP_Offered -= _onOffered;
				api.CP_Connected -= _onConnected;
				api.CP_Disconnect -= _onDisconnect;
				api.CP_Hold -= _onHold;
				api.CP_Unhold -= _onUnhold;
				api.CP_TransferImmed -= _onTransferImmed;
				api.CP_CallForward -= _onCallForward;
				api.CP_FarEndStatus -= _onFarEndStatus;
				api.Device_DoNotDisturb -= _onDoNotDisturb;
				api.Device_EnableCallForward -= _onEnableCallForward;
				api.Device_DisableCallForward -= _onDisableCallForward;
			}
		}

		private void _onReply(object sender, clr_CteApi.CteTelephonyEventArgsBase e)
		{
			WorkItem item;
			lock (_sent)
			{
				if (!_sent.TryGetValue(e.TransactionId, out item))
					return;
				_sent.Remove(e.TransactionId);
			}

			clr_CteApi.CteDeviceIdEventArgs de = e as clr_CteApi.CteDeviceIdEventArgs;
			clr_CteApi.CteCallIdEventArgs ce = e as clr_CteApi.CteCallIdEventArgs;
			int device_id = de != null ? de.DeviceId : -1;
			object data = null;
			if (e is clr_CteApi.CteDeviceInfoEventArgs) data = ((clr_CteApi.CteDeviceInfoEventArgs)e).DeviceName;
			else if (e is clr_CteApi.HoldCallRespEventArgs) data = ((clr_CteApi.HoldCallRespEventArgs)e).HoldType;
			else if (e is clr_CteApi.QueryCallRespEventArgs) data = ((clr_CteApi.QueryCallRespEventArgs)e).QueryCallInfo;
			else if (e is clr_CteApi.QueryDeviceRespEventArgs) data = ((clr_CteApi.QueryDeviceRespEventArgs)e).DeviceInfo;

			if (de != null && e.RetCode == clr_CteApi.clr_CteError.ms_OKAY)
			{
				lock (_devicesById)
				{
					_devicesById[device_id] = item.Args.BcmDeviceNotifications;
				}
			}

			try
			{
				_reply(item, e.RetCode, device_id, ce != null ? ce.CallId : -1, data);
			}
			catch (Exception exc)
			{
				ApplicationLog<LogCategories>.WriteEntry("A handler of the reply to " + item + " failed: " + exc,
					LogDetailLevel.Medium, LogCategories.ServiceBug, 0, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		private void _onSwitchInfo(object sender, clr_CteApi.QuerySwitchInfoRespEventArgs e)
		{
			if (e.RetCode == clr_CteApi.clr_CteError.ms_OKAY)
				_switchInfo = e.SwitchInfo;
		}

		private IBcmDeviceNotifications _device(int device_id)
		{
			IBcmDeviceNotifications d;
			lock (_devicesById)
			{
				_devicesById.TryGetValue(device_id, out d);
			}
			return d;
		}

		private delegate void Indication(IBcmDeviceNotifications device);

		private void _indicate(int device_id, Indication indication)
		{
			IBcmDeviceNotifications d = _device(device_id);
			if (d == null)
				return;
			try
			{
				indication(d);
			}
			catch (Exception exc)
			{
				ApplicationLog<LogCategories>.WriteEntry("A handler of an indication for device " + d.Extension + " failed: " + exc,
					LogDetailLevel.Medium, LogCategories.ServiceBug, 0, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		private void _onOriginated(object sender, clr_CteApi.CteCPReasonAndCallInfoEventArgs e) { _indicate(e.DeviceId, d => d.OnOriginated(e)); }
		private void _onOffered(object sender, clr_CteApi.CPOfferedEventArgs e) { _indicate(e.DeviceId, d => d.OnOffered(e)); }
		private void _onConnected(object sender, clr_CteApi.CteCPReasonEventArgs e) { _indicate(e.DeviceId, d => d.OnConnected(e)); }
		private void _onDisconnect(object sender, clr_CteApi.CteCPReasonEventArgs e) { _indicate(e.DeviceId, d => d.OnDisconnect(e)); }
		private void _onHold(object sender, clr_CteApi.CteCPCallIdEventArgs e) { _indicate(e.DeviceId, d => d.OnHold(e)); }
		private void _onUnhold(object sender, clr_CteApi.CteCPCallIdEventArgs e) { _indicate(e.DeviceId, d => d.OnUnhold(e)); }
		private void _onTransferImmed(object sender, clr_CteApi.CteCPTwoCallIdEventArgs e) { _indicate(e.DeviceId, d => d.OnTransferImmed(e)); }
		private void _onCallForward(object sender, clr_CteApi.CPCallForwardEventArgs e) { _indicate(e.DeviceId, d => d.OnCallForward(e)); }
		private void _onFarEndStatus(object sender, clr_CteApi.CteCPReasonAndCallDnEventArgs e) { _indicate(e.DeviceId, d => d.OnFarEndStatus(e)); }
		private void _onDoNotDisturb(object sender, clr_CteApi.CteDevStateEventArgs e) { _indicate(e.DeviceId, d => d.OnDeviceDoNotDisturb(e)); }
		private void _onEnableCallForward(object sender, clr_CteApi.CteDevDnEventArgs e) { _indicate(e.DeviceId, d => d.OnDeviceEnableCallForward(e)); }
		private void _onDisableCallForward(object sender, clr_CteApi.CteDeviceEventArgsBase e) { _indicate(e.DeviceId, d => d.OnDeviceDisableCallForward(e)); }

		#endregion

		#region Devices and state

		/// <summary>
		/// The client list check: the devices are authorized for this user once the list is
		/// known to be configured.
		/// </summary>
		private void _handleClassListFinished(object sender, EventArgs e)
		{
			if (sender != _classList || !_connected)
				return;
			if (_classList.ClientListIsConfigured != true)
			{
				_disconnect();
				_fail(LancteServiceError.NoPermissions);
				return;
			}
			if (_listedExtensions == null)
			{
				uint tran_id;
				clr_CteApi.CteApiProvider.Instance.QueryDeviceListEx(out tran_id);
				return;
			}
			_syncDevices();
			_lastInitializationError = LancteServiceError.NoError;
			_setApiState(ServiceAPIState.Operating);
			_setStatus(ServiceAvailabilityStatus.Available);
		}

		/// <summary>
		/// The BCM's device list (on the API's thread); the start goes on with it on the main thread.
		/// </summary>
		private void _onDeviceList(object sender, clr_CteApi.DeviceListExRespEventArgs e)
		{
			List<string> listed = new List<string>();
			if (e.RetCode == clr_CteApi.clr_CteError.ms_OKAY && e.DeviceList != null)
				listed.AddRange(e.DeviceList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			_mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
			{
				if (_classList == null)
					return;
				if (listed.Count == 0 && _configuredExtensions().Count == 0)
				{
					_disconnect();
					_fail(LancteServiceError.NoConfiguredLines);
					return;
				}
				_listedExtensions = listed;
				_handleClassListFinished(_classList, EventArgs.Empty);
			}));
		}

		private List<string> _configuredExtensions()
		{
			List<string> result = new List<string>();
			foreach (string ext in _section.Extensions)
			{
				if (!string.IsNullOrEmpty(ext) && !result.Contains(ext.Trim()))
					result.Add(ext.Trim());
			}
			return result;
		}

		/// <summary>
		/// Settings may change the extensions on any thread, and replace the whole list at once;
		/// the device list follows on the main thread.
		/// </summary>
		private void _handleExtensionsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			_mainThreadDispatcher.BeginInvoke(new ThreadStart(delegate()
			{
				if (_status == ServiceAvailabilityStatus.Available)
					_syncDevices();
			}));
		}

		/// <summary>
		/// One device per configured or listed extension: devices of extensions neither configured
		/// nor listed any more are closed and removed, new extensions get a device.
		/// </summary>
		private void _syncDevices()
		{
			List<string> wanted = _configuredExtensions();
			foreach (string ext in _listedExtensions)
			{
				if (!wanted.Contains(ext))
					wanted.Add(ext);
			}
			List<BcmDevice> removed = new List<BcmDevice>();
			List<BcmDevice> added = new List<BcmDevice>();
			lock (_devices)
			{
				foreach (BcmDevice d in _devices.ToArray())
				{
					if (!wanted.Contains(d.Extension))
					{
						_devices.Remove(d);
						removed.Add(d);
					}
				}
				foreach (string ext in wanted)
				{
					if (!_devices.Exists(delegate(BcmDevice d) { return d.Extension == ext; }))
					{
						BcmDevice d = new BcmDevice(this, ext, _classList != null && _classList.ClientListIsConfigured == true);
						_devices.Add(d);
						added.Add(d);
					}
				}
			}
			foreach (BcmDevice d in removed)
			{
				d.Close();
				_fireBcmDeviceListChanged(d, BcmDeviceListOperation.Removed);
			}
			foreach (BcmDevice d in added)
				_fireBcmDeviceListChanged(d, BcmDeviceListOperation.Added);
		}

		private void _fireBcmDeviceListChanged(BcmDevice device, BcmDeviceListOperation operation)
		{
			if (BcmDeviceListChanged != null)
				BcmDeviceListChanged(this, new BcmDeviceEventArgs(device, operation));
		}

		private void _disconnect()
		{
			if (_classList != null)
			{
				_classList.Finished -= _handleClassListFinished;
				_classList.Close();
				_classList = null;
			}
			_listedExtensions = null;
			if (_connected)
			{
				_connected = false;
				_hookApi(false);
				clr_CteApi.CteApiProvider.Instance.Disconnect();
			}
			lock (_queue)
			{
				_queue.Clear();
			}
			lock (_sent)
			{
				_sent.Clear();
				_toggledMonitors.Clear();
			}
			lock (_devicesById)
			{
				_devicesById.Clear();
			}
		}

		/// <summary>
		/// Initialization failed: the service stays Unavailable, and says so again, so that the
		/// host takes it offline and retries.
		/// </summary>
		private void _fail(LancteServiceError error)
		{
			_lastInitializationError = error;
			_setApiState(ServiceAPIState.Faulted);
			_setStatus(ServiceAvailabilityStatus.Unavailable);
		}

		private void _setStatus(ServiceAvailabilityStatus status)
		{
			ServiceAvailabilityStatus old_status = _status;
			_status = status;
			if (ServiceAvailabilityChanged != null)
				ServiceAvailabilityChanged(this, old_status, status);
		}

		private void _setApiState(ServiceAPIState state)
		{
			ServiceAPIState old_state = _apiState;
			_apiState = state;
			if (old_state != state && ServiceAPIStateChanged != null)
				ServiceAPIStateChanged(this, old_state, state);
		}

		#endregion
	}

	#endregion
}
