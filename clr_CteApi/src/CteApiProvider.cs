/*
 * Puts a process-wide singleton in front of one BcmSwitch Session and translates between the
 * library's calls and messages and the clr_ types and events its callers use. Startup only raises
 * a flag that Connect checks. Connect, under a lock, asks Switch for a session and registers
 * _dispatch as the callback for all of that session's messages. Each request method wraps its call
 * in a lambda for _send, which runs it on the current session and turns the library's status into
 * clr_CteError. _dispatch sorts each incoming Message by Kind, and replies further by Request,
 * building the event arguments; helpers convert the library's call and device views into the s*
 * structures. Shutdown disconnects before clearing the flag, so a later Connect needs Startup
 * again.
 */
using System;
using BcmSwitch;

namespace clr_CteApi
{
    /// <summary>
    /// The CTE API: one connection to the BCM at a time. Each request returns ms_OKAY and a transaction id
    /// (or an error at once, when not connected); its reply comes later as the matching *Resp event with that
    /// TransactionId. Call-progress (CP_*) and device (Device_*) indications arrive unsolicited for the
    /// devices this client acquired or monitors. Every event is raised on the library's own thread.
    /// </summary>
    public sealed class CteApiProvider
    {
        public const int Min_REMOTE_CLIENT_TYPE = 1;
        public const int Max_REMOTE_CLIENT_TYPE = 2;

        /// <summary>
        /// Bits of a device query mask, combined with |; for example, m_DEVICE_NAME |
        /// m_DEVICE_CALL_STATUS is 0x0005.
        /// </summary>
        public const int m_DEVICE_NAME = 0x0001;
        public const int m_DEVICE_CAPABILITY = 0x0002;
        public const int m_DEVICE_CALL_STATUS = 0x0004;

        /// <summary>
        /// Passes the library's not-held hold value through to callers of this class.
        /// </summary>
        public const ushort NotHeld = BcmSwitch.HoldType.NotHeld;

        /// <summary>
        /// Created by the static initializer, so Instance always returns the same object and needs
        /// no lock.
        /// </summary>
        private static readonly CteApiProvider _instance = new CteApiProvider();
        public static CteApiProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Serializes Connect and Disconnect; the request methods and IsConnected read _session
        /// without it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Set by Startup and cleared by Shutdown; Connect refuses with me_cte_NOT_READY while it
        /// is false.
        /// </summary>
        private bool _started;
        /// <summary>
        /// The one live session, or null when not connected; only Connect and Disconnect assign it,
        /// both under the lock.
        /// </summary>
        private Session _session;

        private CteApiProvider()
        {
        }

        /// <summary>
        /// Does no work beyond setting the flag, and always reports ms_OKAY.
        /// </summary>
        public clr_CteError Startup()
        {
            _started = true;
            return clr_CteError.ms_OKAY;
        }

        public void Shutdown()
        {
            // Disconnecting first drops the session before the flag falls, so no session outlives
            // a Shutdown.
            Disconnect();
            _started = false;
        }

        /// <summary>Connects to the BCM at the given address (me_SERVER_NOT_FOUND if nothing answers there).</summary>
        public clr_CteError Connect(string server_address)
        {
            lock (_lock)
            {
                if (!_started)
                    return clr_CteError.me_cte_NOT_READY;
                // A second Connect while a session exists returns me_ALREADY_REGISTERED and leaves
                // that session alone.
                if (_session != null)
                    return clr_CteError.me_ALREADY_REGISTERED;
                // The library's status is cast by value to clr_CteError; on success the session
                // comes back through the out parameter and _dispatch starts receiving its
                // messages.
                return (clr_CteError)Switch.Instance.Connect(server_address, _dispatch, out _session);
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                // With no session the call does nothing beyond setting the field to null again.
                if (_session != null)
                    _session.Disconnect();
                _session = null;
            }
        }

        public bool IsConnected
        {
            // Read without the lock, so the answer can change before a request is sent; in that
            // case the request itself reports me_NOT_REGISTERED.
            get { return _session != null; }
        }

        #region Requests

        /// <summary>
        /// One library request bound to its arguments; it returns the library's raw status and the
        /// transaction id.
        /// </summary>
        private delegate ushort Send(Session s, out uint transaction_id);

        private clr_CteError _send(Send send, out uint transaction_id)
        {
            // The session is read once into a local, so a Disconnect on another thread between the
            // check and the call cannot turn it into null under the request.
            Session s = _session;
            // Without a session the id is 0 and no reply event follows, since nothing was sent.
            transaction_id = 0;
            // For example, MakeCall while disconnected returns me_NOT_REGISTERED at once; when
            // connected, the library's status is cast to clr_CteError, and the reply arrives later
            // as Telephony_MakeCallResp carrying the same id.
            return s == null ? clr_CteError.me_NOT_REGISTERED : (clr_CteError)send(s, out transaction_id);
        }

        /// <summary>
        /// Each request captures its arguments in a lambda; numbers are passed as dn strings, and
        /// devices and calls by the ushort ids that the replies and indications report.
        /// </summary>
        public clr_CteError Acquire(string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.Acquire(dn, out t), out transaction_id); }
        public clr_CteError Release(ushort device_id, out uint transaction_id) { return _send((Session s, out uint t) => s.Release(device_id, out t), out transaction_id); }
        public clr_CteError MonitorDeviceBegin(string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.MonitorDeviceBegin(dn, out t), out transaction_id); }
        public clr_CteError MonitorDeviceEnd(ushort device_id, out uint transaction_id) { return _send((Session s, out uint t) => s.MonitorDeviceEnd(device_id, out t), out transaction_id); }
        public clr_CteError MakeCall(ushort device_id, string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.MakeCall(device_id, dn, out t), out transaction_id); }
        public clr_CteError AnswerCall(ushort device_id, ushort call_id, out uint transaction_id) { return _send((Session s, out uint t) => s.AnswerCall(device_id, call_id, out t), out transaction_id); }
        public clr_CteError DisconnectCall(ushort device_id, ushort call_id, out uint transaction_id) { return _send((Session s, out uint t) => s.DisconnectCall(device_id, call_id, out t), out transaction_id); }
        public clr_CteError HoldCall(ushort device_id, ushort call_id, out uint transaction_id) { return _send((Session s, out uint t) => s.HoldCall(device_id, call_id, out t), out transaction_id); }
        public clr_CteError UnholdCall(ushort device_id, ushort call_id, out uint transaction_id) { return _send((Session s, out uint t) => s.UnholdCall(device_id, call_id, out t), out transaction_id); }
        public clr_CteError RedirectCall(ushort device_id, ushort call_id, string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.RedirectCall(device_id, call_id, dn, out t), out transaction_id); }
        public clr_CteError TransferCall(ushort device_id, ushort call_id, string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.TransferCall(device_id, call_id, dn, out t), out transaction_id); }
        public clr_CteError JoinCalls(ushort device_id, ushort call_id1, ushort call_id2, out uint transaction_id) { return _send((Session s, out uint t) => s.JoinCalls(device_id, call_id1, call_id2, out t), out transaction_id); }
        public clr_CteError SetDoNotDisturb(ushort device_id, ushort state, out uint transaction_id) { return _send((Session s, out uint t) => s.SetDoNotDisturb(device_id, state, out t), out transaction_id); }
        public clr_CteError EnableCallForward(ushort device_id, string dn, out uint transaction_id) { return _send((Session s, out uint t) => s.EnableCallForward(device_id, dn, out t), out transaction_id); }
        public clr_CteError DisableCallForward(ushort device_id, out uint transaction_id) { return _send((Session s, out uint t) => s.DisableCallForward(device_id, out t), out transaction_id); }
        public clr_CteError QueryCall(ushort device_id, ushort call_id, out uint transaction_id) { return _send((Session s, out uint t) => s.QueryCall(device_id, call_id, out t), out transaction_id); }
        /// <summary>The reply carries every part the query mask can ask for.</summary>
        public clr_CteError QueryDevice(ushort device_id, int query_mask, out uint transaction_id) { return _send((Session s, out uint t) => s.QueryDevice(device_id, out t), out transaction_id); }
        public clr_CteError QuerySwitchInfo(out uint transaction_id) { return _send((Session s, out uint t) => s.QuerySwitchInfo(out t), out transaction_id); }
        /// <summary>The reply lists the BCM's devices (extension numbers) separated by commas.</summary>
        public clr_CteError QueryDeviceListEx(out uint transaction_id) { return _send((Session s, out uint t) => s.QueryDeviceList(out t), out transaction_id); }

        #endregion

        #region Events

        /// <summary>
        /// Reply events carry the request's transaction id and the library's result code, in that
        /// order, ahead of the ids.
        /// </summary>
        public event EventHandler<CteDeviceInfoEventArgs> Telephony_AcquireResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_ReleaseResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_MonitorDeviceBeginResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_MonitorDeviceEndResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_MakeCallResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_AnswerCallResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_DisconnectCallResp;
        public event EventHandler<HoldCallRespEventArgs> Telephony_HoldCallResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_UnholdCallResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_RedirectCallResp;
        public event EventHandler<CteCallIdEventArgs> Telephony_TransferCallResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_JoinCallsResp;
        public event EventHandler<SetDoNotDisturbRespEventArgs> Telephony_SetDoNotDisturbResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_EnableCallForwardResp;
        public event EventHandler<CteDeviceIdEventArgs> Telephony_DisableCallForwardResp;
        public event EventHandler<QueryCallRespEventArgs> Telephony_QueryCallResp;
        public event EventHandler<QueryDeviceRespEventArgs> Telephony_QueryDeviceResp;
        public event EventHandler<QuerySwitchInfoRespEventArgs> Telephony_QuerySwitchInfoResp;
        public event EventHandler<DeviceListExRespEventArgs> Telephony_DeviceListExResp;

        /// <summary>
        /// Call-progress events carry the device id and call id but no transaction id, since they
        /// answer no request.
        /// </summary>
        public event EventHandler<CteCPReasonAndCallInfoEventArgs> CP_Originated;
        public event EventHandler<CPOfferedEventArgs> CP_Offered;
        public event EventHandler<CteCPReasonEventArgs> CP_Connected;
        public event EventHandler<CteCPReasonEventArgs> CP_Disconnect;
        public event EventHandler<CteCPCallIdEventArgs> CP_Hold;
        public event EventHandler<CteCPCallIdEventArgs> CP_Unhold;
        public event EventHandler<CteCPTwoCallIdEventArgs> CP_TransferImmed;
        public event EventHandler<CPCallForwardEventArgs> CP_CallForward;
        public event EventHandler<CteCPReasonAndCallDnEventArgs> CP_FarEndStatus;

        /// <summary>
        /// Device events carry the device id and, where the message has one, a state or a dn.
        /// </summary>
        public event EventHandler<CteDevStateEventArgs> Device_DoNotDisturb;
        public event EventHandler<CteDevDnEventArgs> Device_EnableCallForward;
        public event EventHandler<CteDeviceEventArgsBase> Device_DisableCallForward;

        public event EventHandler<ClientListInfoEventArgs> System_ClientListInfo;

        #endregion

        /// <summary>Turns each reply or indication of the library into its event (on the library's thread).</summary>
        private void _dispatch(Message m)
        {
            // The transaction id and code are read for every message, though only replies pass
            // them on.
            uint t = m.TransactionId;
            ushort c = m.Code;
            // A kind or request not listed here raises nothing.
            switch (m.Kind)
            {
                case Kind.Reply:
                    switch (m.Request)
                    {
                        case Request.Acquire: _raise(Telephony_AcquireResp, new CteDeviceInfoEventArgs(t, c, m.DeviceId, m.Dn)); break;
                        case Request.Release: _raise(Telephony_ReleaseResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        case Request.MonitorDeviceBegin: _raise(Telephony_MonitorDeviceBeginResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        case Request.MonitorDeviceEnd: _raise(Telephony_MonitorDeviceEndResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        case Request.MakeCall: _raise(Telephony_MakeCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        case Request.AnswerCall: _raise(Telephony_AnswerCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        case Request.DisconnectCall: _raise(Telephony_DisconnectCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        // The hold state is narrowed to a byte for the event arguments.
                        case Request.HoldCall: _raise(Telephony_HoldCallResp, new HoldCallRespEventArgs(t, c, m.DeviceId, m.CallId, (byte)m.State)); break;
                        case Request.UnholdCall: _raise(Telephony_UnholdCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        case Request.RedirectCall: _raise(Telephony_RedirectCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        case Request.TransferCall: _raise(Telephony_TransferCallResp, new CteCallIdEventArgs(t, c, m.DeviceId, m.CallId)); break;
                        case Request.JoinCalls: _raise(Telephony_JoinCallsResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        case Request.SetDoNotDisturb: _raise(Telephony_SetDoNotDisturbResp, new SetDoNotDisturbRespEventArgs(t, c, m.DeviceId, m.State)); break;
                        case Request.EnableCallForward: _raise(Telephony_EnableCallForwardResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        case Request.DisableCallForward: _raise(Telephony_DisableCallForwardResp, new CteDeviceIdEventArgs(t, c, m.DeviceId)); break;
                        // The conversion helpers accept a missing call or device view and then
                        // give default-filled structures.
                        case Request.QueryCall: _raise(Telephony_QueryCallResp, new QueryCallRespEventArgs(t, c, m.DeviceId, m.CallId, _queryCall(m.Call))); break;
                        case Request.QueryDevice: _raise(Telephony_QueryDeviceResp, new QueryDeviceRespEventArgs(t, c, m.DeviceId, _deviceInfo(m.Device))); break;
                        // Only the dn length is taken from the switch reply; the other fields of
                        // sSwitchInfo stay at their defaults.
                        case Request.QuerySwitchInfo: _raise(Telephony_QuerySwitchInfoResp, new QuerySwitchInfoRespEventArgs(t, c, new sSwitchInfo { dnLength = m.DnLength })); break;
                        // A missing list becomes an empty string; for example, the list 221 and
                        // 222 becomes 221,222.
                        case Request.QueryDeviceList: _raise(Telephony_DeviceListExResp, new DeviceListExRespEventArgs(t, c, string.Join(",", m.DeviceList ?? new string[0]))); break;
                    }
                    break;
                case Kind.Originated: _raise(CP_Originated, new CteCPReasonAndCallInfoEventArgs(m.DeviceId, m.CallId, m.Reason, _callInfo(m.Call))); break;
                case Kind.Offered: _raise(CP_Offered, new CPOfferedEventArgs(m.DeviceId, m.CallId, m.Reason, _callInfo(m.Call), 0, 0, 0)); break;
                case Kind.Connected: _raise(CP_Connected, new CteCPReasonEventArgs(m.DeviceId, m.CallId, m.Reason)); break;
                case Kind.Disconnect: _raise(CP_Disconnect, new CteCPReasonEventArgs(m.DeviceId, m.CallId, m.Reason)); break;
                case Kind.Hold: _raise(CP_Hold, new CteCPCallIdEventArgs(m.DeviceId, m.CallId)); break;
                case Kind.Unhold: _raise(CP_Unhold, new CteCPCallIdEventArgs(m.DeviceId, m.CallId)); break;
                case Kind.TransferImmed: _raise(CP_TransferImmed, new CteCPTwoCallIdEventArgs(m.DeviceId, m.CallId, m.CallId2)); break;
                case Kind.CallForward: _raise(CP_CallForward, new CPCallForwardEventArgs(m.DeviceId, m.CallId, m.Reason, m.Dn)); break;
                case Kind.FarEndStatus: _raise(CP_FarEndStatus, new CteCPReasonAndCallDnEventArgs(m.DeviceId, m.CallId, m.Reason, m.Dn)); break;
                case Kind.DoNotDisturb: _raise(Device_DoNotDisturb, new CteDevStateEventArgs(m.DeviceId, m.State)); break;
                case Kind.ForwardOn: _raise(Device_EnableCallForward, new CteDevDnEventArgs(m.DeviceId, m.Dn)); break;
                case Kind.ForwardOff: _raise(Device_DisableCallForward, new CteDeviceEventArgsBase(m.DeviceId)); break;
            }
        }

        private void _raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            // The handler is the delegate value that was read from the event field when _dispatch
            // made the call; with no subscriber it is null and the message is dropped.
            if (handler != null)
                handler(this, e);
        }

        private static sCallKind _callKind(CallView v)
        {
            return new sCallKind { isInternal = v.Internal, inbound = v.Inbound };
        }

        private static sQueryCall _queryCall(CallView v)
        {
            sQueryCall q = new sQueryCall();
            if (v != null)
            {
                // For the own end, both dn and callDn come from MyDn, while the far end takes its
                // callDn from FarCallDn.
                q.myEnd = new sCallEnd { deviceId = v.MyDeviceId, dn = v.MyDn, name = v.MyName, callDn = v.MyDn };
                q.farEnd = new sCallEnd { deviceId = v.FarDeviceId, dn = v.FarDn, name = v.FarName, callDn = v.FarCallDn };
                q.callKind = _callKind(v);
                q.callState = new sCallState { state = v.State, holdType = v.HoldType };
            }
            // With a null view, every part stays at its default.
            return q;
        }

        private static sCallInfo _callInfo(CallView v)
        {
            // The originating device depends on direction: for an inbound call from device 7 to
            // own device 3 it is 7, and for an outbound call from device 3 it is 3.
            return new sCallInfo { origDeviceId = v.Inbound ? v.FarDeviceId : v.MyDeviceId, callKind = _callKind(v), callDn = v.FarCallDn };
        }

        private static sDeviceInfo _deviceInfo(DeviceView v)
        {
            // activeCallId starts at NilConstant.CallId, so a null view yields that value rather
            // than 0.
            sDeviceInfo d = new sDeviceInfo { activeCallId = NilConstant.CallId };
            if (v != null)
            {
                d.dn = v.Dn;
                d.name = v.Name;
                d.activeCallId = v.ActiveCallId;
                // Of the extra fields, only the do-not-disturb status is filled.
                d.extra.statusDND = v.Dnd;
            }
            return d;
        }
    }
}
