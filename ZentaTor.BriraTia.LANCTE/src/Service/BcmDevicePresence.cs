/*
 * Keeps a local presence summary for one BcmDevice by listening to the parent's device and call
 * events. Call events edit _callIdsToQuery, and each edit starts a round in _callIdsToQueryUpdated
 * with one QueryCall transaction per listed id. Answers arrive through _handleCallUpdated and
 * failures through _handleTerminated; when no id is pending, _pendingQueryCallCompleted rebuilds
 * Calls, PrimaryCall and WaitingCalls. _refresh then derives State from those calls and the
 * do-not-disturb flag and raises Changed.
 */
using System;
using System.Collections.Generic;

using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Service
{
    /// <summary>
    /// The local view of the presence information known at the BCM for a device.
    /// </summary>
    class BcmDevicePresence : IBcmDevicePresence
    {
        /// <summary>
        /// Source of every event handled here and target of every query; set once in the
        /// constructor and checked for null there.
        /// </summary>
        private BcmDevice _parentDevice;

        BcmDevicePresenceState _state;
        string _hint;
        /// <summary>
        /// Last complete snapshot of queried calls. It is replaced only when a round finishes, so
        /// it can lag behind _callIdsToQuery while answers are pending.
        /// </summary>
        List<clr_QueryCall> _calls;
        clr_QueryCall _primaryCall;
        List<clr_QueryCall> _waitingCalls;
        bool _doNotDisturb;
        string _callForwardDestination;

        /// <summary>
        /// Declared but not read anywhere, so forwarding does not change State.
        /// </summary>
        const bool cStateMustIgnoreCallForwardedInformation = true;

        /// <summary>
        /// Each value is cast to int and passed as the first argument of the parent's QueryCall,
        /// QueryDevice and SetIsDeviceMonitored calls.
        /// </summary>
        private enum MadeApiCalls
        {
            QueryDevice,
            QueryCall
        }

        /// <summary>
        /// Per-round bookkeeping, emptied at the start of each round: answers keyed by call id,
        /// call ids still awaiting an answer, and the transaction ids this instance started, which
        /// lets Terminated events from other transactions be ignored.
        /// </summary>
        private Dictionary<int, clr_QueryCall> _callAccumulator;
        private List<int> _pendingCallIds;
        private List<int> _pendingTransIds;
        /// <summary>
        /// Calls believed to exist on the device. The list grows on offered, originated and
        /// device-query events and shrinks on reject and hangup; ids are added only when absent.
        /// </summary>
        private List<int> _callIdsToQuery;


        public BcmDevicePresenceState State { get { return _state; } }
        public IEnumerable<clr_QueryCall> Calls { get { return _calls; } }
        public IEnumerable<clr_QueryCall> WaitingCalls { get { return _waitingCalls; } }
        public clr_QueryCall PrimaryCall { get { return _primaryCall; } }
        public bool DoNotDisturb { get { return _doNotDisturb; } }
        public string ForwardedAddress { get { return _callForwardDestination; } }

        /// <summary>
        /// Recomputes State from _calls and _doNotDisturb and always raises Changed. An inbound
        /// call counts as ringing when offered and not held, as waiting when offered and held, and
        /// as a connection when connected. An outbound call counts as a connection while
        /// originating, alerting or connected. Example: one held offered call plus one connected
        /// call gives CallWait.
        /// </summary>
        private void _refresh()
        {
            _state = BcmDevicePresenceState.Idle;

            if (_calls.Count > 0)
            {
                bool has_connection = false;
                bool has_waiting = false;
                bool has_manageable = false;

                CteCallState call_state;

                foreach (clr_QueryCall call in _calls)
                {
                    // Codes outside CteCallState are read as Idle, so an unknown code sets no
                    // flag.
                    if (Enum.IsDefined(typeof(CteCallState), call.CallState.State))
                        call_state = (CteCallState)call.CallState.State;
                    else
                        call_state = CteCallState.Idle;

                    if (call.CallKind.Inbound)
                    {
                        if (call_state == CteCallState.Offered)
                        {
                            if (call.CallState.HoldType == CteApiProvider.NotHeld)
                                has_manageable = true;
                            else
                                has_waiting = true;
                        }
                        if (call_state == CteCallState.Connected)
                        {
                            has_connection = true;
                        }
                    }
                    else
                    {
                        switch (call_state)
                        {
                            case CteCallState.Originating:
                            case CteCallState.Alerting:
                            case CteCallState.Connected:
                                has_connection = true;
                                break;
                        }
                    }
                }

                // the order of these ifs indicate the order of priority of the presence information where later information overrides.
                if (has_connection) _state = BcmDevicePresenceState.OnCall;
                if (has_waiting) _state = BcmDevicePresenceState.CallWait;
                // Checked last, so it wins: any unheld offered inbound call reports Ringing, even
                // during another connected call.
                if (has_manageable) _state = BcmDevicePresenceState.Ringing;
            }


            // DND shows only when no call flag was set, so a device with calls keeps its call
            // state whatever the DND flag.
            if (_state == BcmDevicePresenceState.Idle && _doNotDisturb)
                _state = BcmDevicePresenceState.DoNotDisturb;

            _onChanged();
        }

        /// <summary>
        /// Starts a new round for every id in _callIdsToQuery. Ids whose QueryCall transaction has
        /// a negative id are skipped, and the rest are recorded as pending and then resumed. While
        /// answers are pending, the previous State and Calls stay visible.
        /// </summary>
        private void _callIdsToQueryUpdated()
        {
            _callAccumulator.Clear();
            _pendingCallIds.Clear();
            _pendingTransIds.Clear();

            if (_parentDevice.MonitorDeviceId >= 0)
            {
                foreach (int call_id in _callIdsToQuery)
                {
                    ITransactionHandle api_transaction = _parentDevice.QueryCall((int)MadeApiCalls.QueryCall, call_id);
                    if (api_transaction.TransactionId >= 0)
                    {
                        // Recording the id before Resume means _handleCallUpdated still accepts an
                        // answer raised during Resume.
                        _pendingCallIds.Add(call_id);
                        _pendingTransIds.Add(api_transaction.TransactionId);
                        api_transaction.Resume();
                    }
                }

                // With no known calls, the state is cleared and _refresh turns it into Idle or
                // DoNotDisturb. Changed is raised inside _refresh and once more here.
                if (0 == _callIdsToQuery.Count)
                {
                    _clearState();
                    _refresh();
                    _onChanged();
                }
                else if (0 == _pendingCallIds.Count)
                {
                    // Calls are known but no query could be started, so there is nothing to build
                    // a snapshot from and presence drops to Unavailable.
                    _clearState();
                    _onChanged();
                }
            }
            else
            {
                // Without a monitor id nothing is queried, and presence stays Unavailable until
                // one arrives.
                _clearState();
                _onChanged();
            }
        }

        /// <summary>
        /// Resets only call-derived data; _doNotDisturb and _callForwardDestination survive, so a
        /// later _refresh can still report DoNotDisturb.
        /// </summary>
        private void _clearState()
        {
            _state = BcmDevicePresenceState.Unavailable;
            _hint = string.Empty;
            _calls.Clear();
            _waitingCalls.Clear();
            _primaryCall = null;
        }

        private void _onChanged()
        {
            if (null != _change)
                _change(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Unhold, initiated, hold, answer and forward events leave the set of calls unchanged, so
        /// they only re-query the current list to pick up new call states.
        /// </summary>
        void _handleUnholdEvent(object sender, CteCPCallIdEventArgs e)
        {
            _callIdsToQueryUpdated();
        }

        void _handleInitatedEvent(object sender, CteCPCallInfoEventArgs e)
        {
            _callIdsToQueryUpdated();
        }
        void _handleHoldEvent(object sender, CteCPCallIdEventArgs e)
        {
            _callIdsToQueryUpdated();
        }
        void _handleAnswerEvent(object sender, CteCPReasonEventArgs e)
        {
            _callIdsToQueryUpdated();
        }

        void _handleCallForwardEvent(object sender, CPCallForwardEventArgs e)
        {
            _callIdsToQueryUpdated();
        }

        /// <summary>
        /// The rejected call is removed before the re-query so it is not queried again.
        /// </summary>
        void _handleRejectEvent(object sender, CPRejectEventArgs e)
        {
            _callIdsToQuery.RemoveAll(
                delegate(int match_call_id) { return e.CallId == match_call_id; }
            );
            _callIdsToQueryUpdated();
        }
        void _handleOriginatedEvent(object sender, CteCPReasonAndCallInfoEventArgs e)
        {
            if (!_callIdsToQuery.Contains((int)e.CallId))
                _callIdsToQuery.Add((int)e.CallId);
            _callIdsToQueryUpdated();
        }
        /// <summary>
        /// The id is added only when not already listed, so each id is queried once per round.
        /// </summary>
        void _handleOfferedEvent(object sender, CPOfferedEventArgs e)
        {
            if (!_callIdsToQuery.Contains((int)e.CallId))
                _callIdsToQuery.Add((int)e.CallId);
            _callIdsToQueryUpdated();
        }
        void _handleHangupEvent(object sender, CteCPReasonEventArgs e)
        {
            _callIdsToQuery.RemoveAll(
                delegate(int match_call_id) { return e.CallId == match_call_id; }
            );
            _callIdsToQueryUpdated();
        }

        /// <summary>
        /// Refreshes only when a destination was set. State ignores forwarding, so the refresh
        /// serves to raise Changed for readers of ForwardedAddress.
        /// </summary>
        void _handleDisableCallForwardEvent(object sender, CteDeviceEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(_callForwardDestination))
            {
                _callForwardDestination = string.Empty;
                _refresh();
            }
        }
        void _handleEnableCallForwardEvent(object sender, CteDevDnEventArgs e)
        {
            if (_callForwardDestination != e.Dn)
            {
                _callForwardDestination = e.Dn;
                _refresh();
            }
        }

        void _handleDndEvent(object sender, CteDevStateEventArgs e)
        {
            // Any non-zero state means DND is on; an unchanged value raises nothing.
            bool new_dnd_state = 0 != e.State;
            if (new_dnd_state != _doNotDisturb)
            {
                _doNotDisturb = new_dnd_state;
                _refresh();
            }
        }

        /// <summary>
        /// Runs after every answer or failure but acts only once nothing is pending. PrimaryCall is
        /// the first unheld call in the accumulator's order, or null if all are held. WaitingCalls
        /// is every inbound call except that one, held or not.
        /// </summary>
        private void _pendingQueryCallCompleted()
        {
            if (0 == _pendingCallIds.Count)
            {
                _calls.Clear();
                _calls.AddRange(_callAccumulator.Values);

                _primaryCall = _calls.Find(delegate(clr_QueryCall matchCall) { return matchCall.CallState.HoldType == CteApiProvider.NotHeld; });

                _waitingCalls.Clear();
                _waitingCalls.AddRange(_calls.FindAll(delegate(clr_QueryCall matchCall) { return matchCall.CallKind.Inbound && ! object.ReferenceEquals(matchCall, _primaryCall); }));

                _refresh();
            }
        }

        void _handleCallUpdated(object sender, CallUpdateEventArgs e)
        {
            // Accepts only answers for ids pending in the current round, and ignores a second
            // answer for the same id.
            if (!_callAccumulator.ContainsKey(e.CallId) && _pendingCallIds.Contains(e.CallId))
            {
                _callAccumulator.Add(e.CallId, e.QueryCall);
                _pendingCallIds.Remove(e.CallId);

                _pendingQueryCallCompleted();
            }
        }

        void _handleTerminated(object sender, BcmDeviceTransactionEventArgs e)
        {
            // Only transactions from the current round matter here. A success is left to
            // _handleCallUpdated, while a failure drops the call id from pending so the round can
            // finish without that call.
            if (_pendingTransIds.Contains(e.TransactionId))
            {
                _pendingTransIds.Remove(e.TransactionId);

                if (! e.Success)
                {
                    _pendingCallIds.Remove(e.CallId);
                    _pendingQueryCallCompleted();
                }
            }
        }

        void _handleQueryDeviceResponse(object sender, ApiCalls.QueryDeviceResponseArgs e)
        {
            // The two mask bits are handled independently, so one response can both update DND and
            // add a call; a failed return code changes nothing in either part.
            if (0 < (e.QueryMask & CteApiProvider.m_DEVICE_CAPABILITY))
            {
                if (clr_CteError.CTE_SUCCESS == e.ReturnCode)
                {
                    if (_doNotDisturb != e.DeviceInfo.Extra.StatusDND)
                    {
                        _doNotDisturb = e.DeviceInfo.Extra.StatusDND;
                    }

                    _refresh();
                }
            }

            if (0 < (e.QueryMask & CteApiProvider.m_DEVICE_CALL_STATUS))
            {
                if (clr_CteError.CTE_SUCCESS == e.ReturnCode)
                {
                    // Nil, zero and already listed ids are ignored; a new id is added and starts a
                    // query round.
                    if (clr_CteApi.NilConstant.CallId != e.DeviceInfo.ActiveCallId
                        && 0 != e.DeviceInfo.ActiveCallId
                        && !_callIdsToQuery.Contains((int) e.DeviceInfo.ActiveCallId))
                    {
                        _callIdsToQuery.Add((int)e.DeviceInfo.ActiveCallId);
                        _callIdsToQueryUpdated();
                    }
                }
            }
        }

        void _handleMonitorDeviceIdChanged(object sender, MonitorDeviceIdEventArgs e)
        {
            // A valid monitor id triggers one device query covering both capability and call
            // status. A negative one forgets every known call and re-runs _callIdsToQueryUpdated.
            if (e.MonitorDeviceId >= 0)
            {
                _parentDevice.QueryDevice((int)MadeApiCalls.QueryDevice, CteApiProvider.m_DEVICE_CAPABILITY | CteApiProvider.m_DEVICE_CALL_STATUS).Resume();
            }
            else
            {
                _callIdsToQuery.Clear();
                _callIdsToQueryUpdated();
            }
        }

        /// <summary>
        /// Called once, from the constructor, after all lists exist.
        /// </summary>
        private void _subscribe()
        {
            _parentDevice.MonitorDeviceIdChanged += new EventHandler<MonitorDeviceIdEventArgs>(_handleMonitorDeviceIdChanged);

            _parentDevice.DndEvent += new EventHandler<CteDevStateEventArgs>(_handleDndEvent);
            _parentDevice.EnableCallForwardEvent += new EventHandler<CteDevDnEventArgs>(_handleEnableCallForwardEvent);
            _parentDevice.DisableCallForwardEvent += new EventHandler<CteDeviceEventArgsBase>(_handleDisableCallForwardEvent);

            _parentDevice.CallUpdated += new EventHandler<CallUpdateEventArgs>(_handleCallUpdated);

            _parentDevice.DeviceQueried += new EventHandler<ApiCalls.QueryDeviceResponseArgs>(_handleQueryDeviceResponse);

            _parentDevice.HangupEvent += new EventHandler<CteCPReasonEventArgs>(_handleHangupEvent);
            _parentDevice.OfferedEvent += new EventHandler<CPOfferedEventArgs>(_handleOfferedEvent);
            _parentDevice.OriginatedEvent += new EventHandler<CteCPReasonAndCallInfoEventArgs>(_handleOriginatedEvent);
            _parentDevice.RejectEvent += new EventHandler<CPRejectEventArgs>(_handleRejectEvent);

            _parentDevice.CallForwardEvent += new EventHandler<CPCallForwardEventArgs>(_handleCallForwardEvent);

            _parentDevice.AnswerEvent += new EventHandler<CteCPReasonEventArgs>(_handleAnswerEvent);
            _parentDevice.HoldEvent += new EventHandler<CteCPCallIdEventArgs>(_handleHoldEvent);
            _parentDevice.InitiatedEvent += new EventHandler<CteCPCallInfoEventArgs>(_handleInitatedEvent);
            _parentDevice.UnHoldEvent += new EventHandler<CteCPCallIdEventArgs>(_handleUnholdEvent);

            _parentDevice.Terminated += new EventHandler<BcmDeviceTransactionEventArgs>(_handleTerminated);
        }

        /// <summary>
        /// Reads and writes the parent's IsDeviceMonitored directly; this class keeps no copy.
        /// </summary>
        public bool PresenceMonitoringIsDesired
        {
            get
            {
                return _parentDevice.IsDeviceMonitored;
            }
            set
            {
                _parentDevice.IsDeviceMonitored = value;
            }
        }
        public void PresenceMonitoringIsHighlyDesired()
        {
            // Passes the QueryDevice tag and true to the parent's SetIsDeviceMonitored.
            _parentDevice.SetIsDeviceMonitored((int)MadeApiCalls.QueryDevice, true);
        }

        private event EventHandler _change;
        /// <summary>
        /// Explicit accessors forward to the private _change delegate, which _onChanged raises
        /// after a null check for the no-subscriber case.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                _change += value;
            }
            remove
            {
                _change -= value;
            }
        }

        public BcmDevicePresence(BcmDevice parent_device)
        {
            if (null == parent_device)
            {
                throw new ArgumentNullException("BcmDevicePresence::ctor(): parent_device must not be null!");
            }

            _parentDevice = parent_device;


            // The lists are created before _clearState, which clears _calls and _waitingCalls, and
            // before _subscribe, after which handlers may use them. A new instance starts
            // Unavailable with DND off.
            _callAccumulator = new Dictionary<int, clr_QueryCall>();
            _pendingCallIds = new List<int>();
            _pendingTransIds = new List<int>();
            _callIdsToQuery = new List<int>();

            _calls = new List<clr_QueryCall>();
            _waitingCalls = new List<clr_QueryCall>();

            _clearState();

            _subscribe();
        }

        /// <summary>
        /// Raw call state codes in steps of 0x100. _refresh acts only on Offered, Originating,
        /// Alerting and Connected, and any value outside this enum, such as 0x0250, is read as
        /// Idle.
        /// </summary>
        private enum CteCallState : ushort
        {
            // CTE_CALL_PARTYTYPE -> CTE_CALL_GENERAL
            Idle = 0,
            // CTE_CALL_PARTYTYPE -> CTE_CALL_INTERNAL
            Initiated = 0x100,
            // CTE_CALL_PARTYTYPE -> CTE_CALL_EXTERNAL
            Offered = 0x200,
            // Both
            Originating = 0x300,
            Alerting = 0x400,
            Connected = 0x500,
            // CTE_CALL_PARTYTYPE -> CTE_CALL_APPEARANCE
            AppearanceConnected = 0x600,
            // Both
            Invalid = 0x700,
        }
    }
}
