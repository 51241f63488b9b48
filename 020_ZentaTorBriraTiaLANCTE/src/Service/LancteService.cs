using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Error;
using ZentaTor.BriraTia.LANCTE.Policy;
using ZentaTor.BriraTia.LANCTE.Service.Queue;

using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.LANCTE.Telephony.Activities;

using ZentaTor.BriraTia.LANCTE.ApiExtension;

using ZentaTor.BriraTia.Common;
using ZentaTor.BriraTia.Utils.Timers;

using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Runtime.Tracking;
using System.Threading;

using ZentaTor.BriraTia.WorkflowUtils;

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
}
