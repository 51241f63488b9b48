/*
 * Represents one telephony device extension. Requests are built into argument objects and handed
 * to the service, which returns a transaction handle. The service's replies come back through the
 * explicit notification handlers here. Each reply handler turns the return code into a success
 * flag, updates the stored ids or user name where the reply carries them, and raises Terminated
 * with the transaction id so the caller can match it to its handle. Call-progress and device-state
 * notifications are relayed to public events or dropped. Two ids are shared: the acquire id, used
 * by most call-control requests, and the monitor id, used by call queries and by ending
 * monitoring; both start at -1.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using clr_CteApi;
using ZentaTor.BriraTia.LANCTE.Service.ApiCalls;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;


namespace ZentaTor.BriraTia.LANCTE.Service
{
    /// <summary>
    /// The notification interface is implemented explicitly, so the reply handlers can only be
    /// reached through that interface and are not public members of the class.
    /// </summary>
    public class BcmDevice : IBcmDeviceNotifications
    {
        /// <summary>
        /// Carries every outgoing request and supplies the dispatcher used to raise Closed.
        /// </summary>
        private LancteService _service;
        /// <summary>
        /// Created in the constructor with this device and exposed through Presence.
        /// </summary>
        private BcmDevicePresence _presence;

        /// <summary>
        /// Extension passed to the constructor; returned by Extension and ToString.
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Set by Close and only read back through IsClosed.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// Requested monitoring flag; SetIsDeviceMonitored compares new requests against it.
        /// </summary>
        private bool _isDeviceMonitored;
        /// <summary>
        /// Priority the flag was last set with; it starts at 0, and a lower number lets a request
        /// through even when the flag does not change.
        /// </summary>
        private int _isDeviceMonitored_Priority;
        /// <summary>
        /// Filled only from a successful device query that asked for the name.
        /// </summary>
        private string _deviceUserName;
        /// <summary>
        /// Seeded by the constructor and afterwards changed only by permission notifications.
        /// </summary>
        private bool _authorizedForThisUser;
        /// <summary>
        /// Acquire id: -1 until an acquire reply succeeds, and replaced by the reply's device id
        /// when a release reply succeeds.
        /// </summary>
        private int _acquireId;
        /// <summary>
        /// Monitor id: -1 until a monitor begin, end or toggle reply updates it.
        /// </summary>
        private int _monitorDeviceId;

        #region Events
        /// <summary>
        /// The id is stored only on success, so a failed acquire keeps the previous value, which is
        /// -1 on a fresh device.
        /// </summary>
        void IBcmDeviceNotifications.AcquireResponseHandler(DeviceInfoResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);
            if (success)
                _acquireId = e.DeviceId;

            // Terminated gets -1 as call id because this reply concerns the device, not a call.
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        /// <summary>
        /// Call-level replies pass the reply's call id through to Terminated; device-level ones
        /// pass -1.
        /// </summary>
        void IBcmDeviceNotifications.AnswerCallResponseHandler(CallIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
            {
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId,
                                                                   e.CallId, success, e.ReturnCode));
            }
        }

        void IBcmDeviceNotifications.DisableCallForwardResponseHandler(DeviceIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.DisconnectCallResponseHandler(CallIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.EnableCallForwardResponseHandler(DeviceIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.HoldCallResponseHandler(HoldCallResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.JoinCallsResponseHandler(DeviceIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.MakeCallResponseHandler(CallIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.MonitorDeviceBeginResponseHandler(DeviceIdResponseArgs e)
        {
            // An already-monitored reply counts as success, so its device id is still adopted and
            // MonitorDeviceIdChanged still fires.
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR ||
                            e.ReturnCode == clr_CteError.me_ALREADY_MONITORED);
            // The warning only records the already-monitored case; it does not change the outcome.
            if (e.ReturnCode == clr_CteError.me_ALREADY_MONITORED)
                InTouchApplicationLog.WriteEntry("L4668 - me_ALREADY_MONITORED returned for monitorDeviceId " + e.DeviceId,
                      LogDetailLevel.MaximumDetail, InTouchLogCategory.Service, InTouchEventIdOperation.MonitorAssociation3101,
                      EventLogEntryType.Warning);

            if (success)
            {
                _monitorDeviceId = e.DeviceId;

                if (MonitorDeviceIdChanged != null)
                    MonitorDeviceIdChanged(this, new MonitorDeviceIdEventArgs(_monitorDeviceId));
            }

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.MonitorDeviceEndResponseHandler(DeviceIdResponseArgs e)
        {
            // Only a clean success updates the id; the reply's device id becomes the monitor id
            // and subscribers are told.
            if (e.ReturnCode == clr_CteError.me_NO_ERROR)
            {
                _monitorDeviceId = e.DeviceId;

                if (MonitorDeviceIdChanged != null)
                    MonitorDeviceIdChanged(this, new MonitorDeviceIdEventArgs(_monitorDeviceId));
            }

            if (Terminated != null)
            {
                // Exceptions thrown by Terminated subscribers are logged and swallowed here, while
                // in the other reply handlers they propagate to whoever delivered the
                // notification.
                try
                {
                    Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1,
                                   e.ReturnCode == clr_CteError.me_NO_ERROR, e.ReturnCode));
                }
                catch (Exception exc)
                {
                    InTouchApplicationLog.WriteEntry("MonitorDeviceEndResponseHandler...Terminated exception: " +
                          exc, LogDetailLevel.MaximumDetail, InTouchLogCategory.Service,
                          InTouchEventIdOperation.MonitorAssociation4000, EventLogEntryType.Error);
                }
            }
        }

        void IBcmDeviceNotifications.ToggleDeviceMonitorStatusResponseHandler(ToggleMonitorDeviceStatusResponseArgs e)
        {
            // Uses the same success rule as monitor begin, with already-monitored accepted.
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR ||
                            e.ReturnCode == clr_CteError.me_ALREADY_MONITORED);
            if (e.ReturnCode == clr_CteError.me_ALREADY_MONITORED)                
                InTouchApplicationLog.WriteEntry("L4678 - me_ALREADY_MONITORED returned for monitorDeviceId " + e.MonitorDeviceId,
                    LogDetailLevel.MaximumDetail, InTouchLogCategory.Service, InTouchEventIdOperation.MonitorAssociation3101,
                    EventLogEntryType.Warning);
          

            // The id is adopted only when the toggle was not skipped, the id differs and the
            // toggle succeeded. For example, with current id 5, a reply carrying 5 raises no
            // event, while a successful reply carrying 9 sets 9 and fires MonitorDeviceIdChanged.
            if (!e.IsSkipped && _monitorDeviceId != e.MonitorDeviceId  )
            {
                if (success)
                {
                    _monitorDeviceId = e.MonitorDeviceId;

                    if (MonitorDeviceIdChanged != null)
                        MonitorDeviceIdChanged(this, new MonitorDeviceIdEventArgs(_monitorDeviceId));
                }
            }

            // A skipped toggle is reported to Terminated as a success even if its return code is
            // an error.
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success || e.IsSkipped, e.ReturnCode));
        }

        void IBcmDeviceNotifications.QueryCallReponseHandler(QueryCallResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            // Terminated is raised before CallUpdated, so subscribers closing the transaction run
            // before the call data is published.
            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));

            // CallUpdated fires only for a successful query; failures are reported through
            // Terminated alone.
            if (CallUpdated != null)
            {
                if (success)
                {
                    CallUpdated(this, new CallUpdateEventArgs(e.CallId, e.QueryCall));
                }
            }
        }

        void IBcmDeviceNotifications.QueryDeviceResponseHandler(QueryDeviceResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            // The name is copied only when the query mask included the device-name bit; otherwise
            // the stored name stays as it was.
            if (success && (e.QueryMask & CteApiProvider.m_DEVICE_NAME) > 0)
            {
                _deviceUserName = e.DeviceInfo.Name;
            }

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));

            // DeviceQueried fires for failed queries too and carries the raw reply, so subscribers
            // must check its return code themselves.
            if (DeviceQueried != null)
                DeviceQueried(this, e);
        }

        void IBcmDeviceNotifications.RedirectCallResponseHandler(CallIdResponseArgs e)
        {
            // Besides no-error, any return code whose unsigned value is 2560 or more is treated as
            // a successful redirect.
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR ||
                (uint)e.ReturnCode >= 2560u);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.ReleaseResponseHandler(DeviceIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            // A successful release overwrites the acquire id with whatever device id the reply
            // carries.
            if (success)
                _acquireId = e.DeviceId;

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.SetDndResponseHandler(DeviceIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, -1, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.TransferCallResponseHandler(CallIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.UnholdCallResponseHandler(CallIdResponseArgs e)
        {
            bool success = (e.ReturnCode == clr_CteError.me_NO_ERROR);

            if (Terminated != null)
                Terminated(this, new BcmDeviceTransactionEventArgs(e.TransactionId, e.CallId, success, e.ReturnCode));
        }

        void IBcmDeviceNotifications.OnPermissionChanged(bool authorized_for_this_user)
        {
            // The event fires only on an actual change, so repeated notifications with the same
            // value raise nothing.
            if (_authorizedForThisUser != authorized_for_this_user)
            {
                _authorizedForThisUser = authorized_for_this_user;
                if (AuthorizedForThisUserChanged != null)
                    AuthorizedForThisUserChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// From here on, notifications are forwarded unchanged to the matching public event with
        /// this device as sender.
        /// </summary>
        void IBcmDeviceNotifications.OnTransferImmed(CteCPTwoCallIdEventArgs e)
        {
            if (TransferImmedEvent != null)
                TransferImmedEvent(this, e);
        }

        void IBcmDeviceNotifications.OnFarEndStatus(CteCPReasonAndCallDnEventArgs e)
        {
            if (FarEndStatus != null)
                FarEndStatus(this, e);
        }

        void IBcmDeviceNotifications.OnCallForward(CPCallForwardEventArgs e)
        {
            if (CallForwardEvent != null)
                CallForwardEvent(this, e);
        }

        /// <summary>
        /// Notifications with no public event, such as this one, are dropped by empty handlers.
        /// </summary>
        void IBcmDeviceNotifications.OnCallInfo(CPCallInfoEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnConference(CteCPTwoCallIdEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnConnected(CteCPReasonEventArgs e)
        {
            if (AnswerEvent != null)
                AnswerEvent(this, e);
        }

        void IBcmDeviceNotifications.OnDigit(CPDigitEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnDisconnect(CteCPReasonEventArgs e)
        {
            if (HangupEvent != null)
                HangupEvent(this, e);
        }

        void IBcmDeviceNotifications.OnDnisInfo(CPDnisInfoEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnHold(CteCPCallIdEventArgs e)
        {
            if (HoldEvent != null)
                HoldEvent(this, e);
        }

        void IBcmDeviceNotifications.OnInitiated(CteCPCallInfoEventArgs e)
        {
            if (InitiatedEvent != null)
                InitiatedEvent(this, e);
        }

        void IBcmDeviceNotifications.OnMuteStatus(CPMuteStatusEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnNotify(CteCPReasonAndCallDnEventArgs e)
        {
        }

        void IBcmDeviceNotifications.OnOffered(CPOfferedEventArgs e)
        {
            if (OfferedEvent != null)
                OfferedEvent(this, e);
        }

        void IBcmDeviceNotifications.OnOriginated(CteCPReasonAndCallInfoEventArgs e)
        {
            if (OriginatedEvent != null)
                OriginatedEvent(this, e);
        }

        void IBcmDeviceNotifications.OnReject(CPRejectEventArgs e)
        {
            if (RejectEvent != null)
                RejectEvent(this, e);
        }

        void IBcmDeviceNotifications.OnUnhold(CteCPCallIdEventArgs e)
        {
            if (UnHoldEvent != null)
                UnHoldEvent(this, e);
        }

        void IBcmDeviceNotifications.OnDeviceDoNotDisturb(CteDevStateEventArgs e)
        {
            if (DndEvent != null)
                DndEvent(this, e);
        }

        void IBcmDeviceNotifications.OnDeviceEnableCallForward(CteDevDnEventArgs e)
        {
            if (EnableCallForwardEvent != null)
                EnableCallForwardEvent(this, e);
        }

        void IBcmDeviceNotifications.OnDeviceDisableCallForward(CteDeviceEventArgsBase e)
        {
            if (DisableCallForwardEvent != null)
                DisableCallForwardEvent(this, e);
        }

        public event EventHandler<CteCPReasonEventArgs> AnswerEvent;
        public event EventHandler<CteCPReasonEventArgs> HangupEvent;
        public event EventHandler<CPOfferedEventArgs> OfferedEvent;
        public event EventHandler<CteCPReasonAndCallInfoEventArgs> OriginatedEvent;
        public event EventHandler<CallUpdateEventArgs> CallUpdated;
        public event EventHandler<CteCPCallIdEventArgs> HoldEvent;
        public event EventHandler<CteCPCallIdEventArgs> UnHoldEvent;
        public event EventHandler<CPRejectEventArgs> RejectEvent;
        public event EventHandler<CteCPTwoCallIdEventArgs> TransferImmedEvent;
        public event EventHandler<CteCPReasonAndCallDnEventArgs> FarEndStatus;
        public event EventHandler<CPCallForwardEventArgs> CallForwardEvent;
        public event EventHandler<CteCPCallInfoEventArgs> InitiatedEvent;
        public event EventHandler<CteDevStateEventArgs> DndEvent;
        public event EventHandler<CteDevDnEventArgs> EnableCallForwardEvent;
        public event EventHandler<CteDeviceEventArgsBase> DisableCallForwardEvent;
        public event EventHandler<QueryDeviceResponseArgs> DeviceQueried;
        #endregion



        #region IBcmDevice Members
        /// <summary>
        /// Addresses the call through the monitor id, not the acquire id, so it can be used on a
        /// device that is monitored but not acquired.
        /// </summary>
        public ITransactionHandle QueryCall(int priority, int call_id)
        {
            return _service.QueryCall(priority, new CallArgsWithCallId(this, _monitorDeviceId, call_id));
        }

        public ITransactionHandle QueryDevice(int priority, int query_mask)
        {
            // Falls back to the monitor id while nothing is acquired. With acquire id -1 and
            // monitor id 17 the query targets 17; after a successful acquire, the acquire id is
            // used.
            return _service.QueryDevice(priority, new CallArgsWithQueryMask(this, _acquireId < 0 ? _monitorDeviceId : _acquireId, query_mask));
        }

        /// <summary>
        /// Call-control requests pass the acquire id as it stands, so before a successful Acquire
        /// they carry -1.
        /// </summary>
        public ITransactionHandle MakeCall(int priority, string ext)
        {
            return _service.MakeCall(priority, new CallArgsWithExtension(this, _acquireId, ext));
        }

        public ITransactionHandle EnableCallForward(int priority, string ext)
        {
            return _service.EnableCallForward(priority, new CallArgsWithExtension(this, _acquireId, ext));
        }

        public ITransactionHandle DisableCallForward(int priority, string ext)
        {
            return _service.DisableCallForward(priority, new CallArgsWithExtension(this, _acquireId, ext));
        }

        public ITransactionHandle EnableDND(int priority)
        {
            // Status 1 turns do-not-disturb on; DisableDND sends 0 through the same service call.
            return _service.SetDoNotDisturb(priority, new CallArgsWithStatus(this, _acquireId, 1));
        }

        public ITransactionHandle DisableDND(int priority)
        {
            return _service.SetDoNotDisturb(priority, new CallArgsWithStatus(this, _acquireId, 0));
        }

        /// <summary>
        /// Only this device is sent; the resulting id arrives later in AcquireResponseHandler.
        /// </summary>
        public ITransactionHandle Acquire(int priority)
        {
            return _service.Acquire(priority, new TelephonyCallArgs(this));
        }

        public ITransactionHandle Release(int priority)
        {
            // The default handle is returned untouched when nothing has been acquired, so no
            // release request is sent.
            ITransactionHandle transactionHandle = TransactionHandle.UnnecessaryTransactionHandle;
            if (_acquireId >= 0)
            {
                transactionHandle = _service.Release(priority, new CallArgsForAcquiredDevice(this, _acquireId));
            }
            return transactionHandle;
        }

        public ITransactionHandle TerminateDialtoneCall()
        {
            // No request is made; the shared ignored-transaction handle is returned directly.
            return TransactionHandle.IgnoredTransactionHandle;
        }

        public ITransactionHandle TerminateCall(int priority, int call_id)
        {
            return _service.DisconnectCall(priority, new CallArgsWithCallId(this, _acquireId, call_id));
        }

        public ITransactionHandle HoldCall(int priority, int call_id)
        {
            return _service.HoldCall(priority, new CallArgsWithCallId(this, _acquireId, call_id));
        }

        public ITransactionHandle UnholdCall(int priority, int call_id)
        {
            return _service.UnholdCall(priority, new CallArgsWithCallId(this, _acquireId, call_id));
        }

        public ITransactionHandle Divert(int priority, int call_id, string to_phone_number)
        {
            // Divert is sent as a redirect, whose reply uses the wider success rule in
            // RedirectCallResponseHandler.
            return _service.RedirectCall(priority, new CallArgsWithCallIdAndExtension(this, _acquireId, call_id, to_phone_number));
        }

        public ITransactionHandle JoinCalls(int priority, int call_id1, int call_id2)
        {
            return _service.JoinCalls(priority, new CallArgsWithCallIds(this, _acquireId, call_id1, call_id2));
        }

        public ITransactionHandle BlindTransfer(int priority, int call_id, string to_phone_number)
        {
            // A blind transfer maps to the service's transfer call with one call id and the target
            // number.
            return _service.TransferCall(priority, new CallArgsWithCallIdAndExtension(this, _acquireId, call_id, to_phone_number));
        }

        public ITransactionHandle AnswerCall(int priority, int call_id)
        {
            return _service.AnswerCall(priority, new CallArgsWithCallId(this, _acquireId, call_id));
        }

        public ITransactionHandle MonitorDeviceBegin(int priority)
        {
            // Like Acquire, no id is sent; the monitor id comes back in the begin reply.
            return _service.MonitorDeviceBegin(priority, new TelephonyCallArgs(this));
        }

        public ITransactionHandle MonitorDeviceEnd(int priority)
        {
            // Sends the current monitor id, which is -1 if no monitor reply has set it.
            return _service.MonitorDeviceEnd(priority, new CallArgsForMonitoredDevice(this, _monitorDeviceId));
        }

        public int MonitorDeviceId
        {
            get { return _monitorDeviceId; }
        }

        public int AcquireDeviceId
        {
            get { return _acquireId; }
        }

        public event EventHandler<MonitorDeviceIdEventArgs> MonitorDeviceIdChanged;

        public event EventHandler AuthorizedForThisUserChanged;

        public bool IsClosed
        {
            get { return _isClosed; }
        }

        public event EventHandler Closed;
        public event EventHandler<BcmDeviceTransactionEventArgs> Terminated;

        public string Extension
        {
            get { return _deviceName; }
        }

        // the user name of the device retrieved from the server
        public string DeviceUserName
        {
            get { return _deviceUserName; }
        }

        public bool AuthorizedForThisUser
        {
            get { return _authorizedForThisUser; }
        }

        public bool IsDeviceMonitored
        {
            get {return _isDeviceMonitored; }
            set
            {
                // The property setter always uses priority 1, so a call with priority 0 can still
                // re-send the same value afterwards.
                SetIsDeviceMonitored(1, value);
            }
        }

        public void SetIsDeviceMonitored(int priority, bool isDeviceMonitored)
        {
            // A request goes out when the value changes or a lower priority number than the stored
            // one is given. Starting from false and 0: setting true at 1 sends a request and
            // stores 1, setting true at 1 again sends nothing, and setting true at 0 re-sends and
            // stores 0.
            if (isDeviceMonitored != _isDeviceMonitored || priority < _isDeviceMonitored_Priority)
            {
                // The flag and priority are stored before the request is sent, so they reflect
                // what was asked for, not the server's answer; the toggle reply only moves the
                // monitor id.
                _isDeviceMonitored = isDeviceMonitored;
                _isDeviceMonitored_Priority = priority;

                _service.ToggleMonitorDeviceStatus(priority, new TelephonyCallArgs(this));
            }
        }

        public IBcmDevicePresence Presence
        {
            get { return _presence; }
        }

        public void Close()
        {
            _close();
        }

        #endregion

        public override string ToString()
        {
            return Extension;
        }

        /// <summary>
        /// Both ids start at -1, which Release and QueryDevice test to tell that nothing has been
        /// acquired yet.
        /// </summary>
        internal BcmDevice(LancteService service, string device_extension, bool has_permissions)
        {
            _acquireId = -1;
            _service = service;
            _deviceName = device_extension;
            _monitorDeviceId = -1;

            _authorizedForThisUser = has_permissions;

            _presence = new BcmDevicePresence(this);
        }

        /// <summary>
        /// _fireClosed only queues the Closed event, so IsClosed can already be true when its
        /// handlers run. If the service or dispatcher is missing, the flag is still set but no
        /// event is raised.
        /// </summary>
        private void _close()
        {
            _fireClosed();
            _isClosed = true;
        }

        private void _fireClosed()
        {
            if (_service != null && _service.MainThreadDispatcher != null)
            {
                // Closed is raised asynchronously on the main-thread dispatcher, and an exception
                // from a handler is logged instead of reaching the dispatcher.
                _service.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate
                {
                    try
                    {
                        if (Closed != null)
                            Closed(this, EventArgs.Empty);
                    }
                    catch (Exception e)
                    {                        
                        ApplicationLog<LogCategories>.WriteEntry("An exception has occured in a BcmDevice.Closed event handler: " + e,
                            LogDetailLevel.MaximumDetail, LogCategories.APPLICATION, 0, System.Diagnostics.EventLogEntryType.Error);
                    }
                });
            }
        }
    }
}
