// Stands in for the BCM phone switch that the native CTE client library reaches over the LAN: it answers at
// one address, keeps a dial plan, places and clears calls between extensions and outside numbers, keeps each
// extension's do-not-disturb and forwarding, and reports replies and indications to every connected client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace BcmSwitch
{
    /// <summary>
    /// The switch. It powers on (reads its settings, clears its calls) when the first client connects.
    /// Settings (environment variables): BCMSWITCH_ADDRESS, the address it answers at (default 127.0.0.1);
    /// BCMSWITCH_DIALPLAN, the path of its dial plan file, lines "number;name;auto" ('#' starts a comment):
    /// numbers of up to DnLength digits are extensions, longer ones outside numbers; "auto" answers on ringing.
    /// A client adds its own extensions by acquiring or monitoring them. The far end is played through
    /// Call, Answer and HangUp; a switch that does not answer, through Unanswered.
    /// </summary>
    public sealed class Switch
    {
        public const string AddressSetting = "BCMSWITCH_ADDRESS";
        public const string DialPlanSetting = "BCMSWITCH_DIALPLAN";
        public const ushort DnLength = 4;
        public const ushort NilCallId = 0xFFFF;
        const int AutoAnswerDelay = 300;

        /// <summary>
        /// One in-process switch stands in for the one on the LAN, so every session in the process
        /// shares its parties, calls and settings.
        /// </summary>
        public static readonly Switch Instance = new Switch();

        class Party { public string Number, Name = ""; public bool IsExtension, AutoAnswer, Dnd; public ushort DeviceId; public string ForwardTo; }
        class Leg { public ushort Id, State, Hold; public Party Party; public Leg Peer; public bool Inbound; public string CallDn; }

        readonly object _lock = new object();
        readonly List<Session> _sessions = new List<Session>();
        readonly Dictionary<string, Party> _parties = new Dictionary<string, Party>();
        readonly List<Leg> _legs = new List<Leg>();
        readonly List<KeyValuePair<Session, Message>> _outbox = new List<KeyValuePair<Session, Message>>();
        IPAddress _address;
        ushort _lastDeviceId, _lastCallId;

        Switch() { }

        /// <summary>Requests of this kind get no reply and have no effect, as if the switch never got them.</summary>
        public Request? Unanswered { get; set; }

        /// <summary>Connects a client at the given address; only the switch's own address answers.</summary>
        public ushort Connect(string address, Action<Message> sink, out Session session)
        {
            session = null;
            lock (_lock)
            {
                // Power-on happens only when no client is connected, so a connect after every
                // client has left clears all calls and device ids and rereads both settings and
                // the dial plan.
                if (_sessions.Count == 0)
                    _powerOn();
                IPAddress ip;
                // There is no network here: any other address, or one that does not parse, gives
                // SERVER_NOT_FOUND at once, with no wait or timeout.
                if (address == null || !IPAddress.TryParse(address.Trim(), out ip) || !ip.Equals(_address))
                    return Code.SERVER_NOT_FOUND;
                session = new Session(this, sink);
                _sessions.Add(session);
                return Code.OKAY;
            }
        }

        internal void Disconnect(Session s)
        {
            lock (_lock)
                _sessions.Remove(s);
        }

        void _powerOn()
        {
            _parties.Clear();
            _legs.Clear();
            _lastDeviceId = 0;
            string address = Environment.GetEnvironmentVariable(AddressSetting);
            _address = IPAddress.Parse(string.IsNullOrEmpty(address) ? "127.0.0.1" : address.Trim());
            string path = Environment.GetEnvironmentVariable(DialPlanSetting);
            if (string.IsNullOrEmpty(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Trim().Split(';');
                // Blank lines, comment lines and first fields that are not all digits yield no
                // party; "1234;Reception;auto" adds extension 1234, named Reception, that answers
                // by itself.
                Party p = f[0].StartsWith("#") ? null : _find(f[0].Trim(), true);
                if (p == null)
                    continue;
                if (f.Length > 1) p.Name = f[1].Trim();
                p.AutoAnswer = f.Length > 2 && f[2].Trim() == "auto";
            }
        }

        #region Requests

        internal ushort Run(Session s, Request request, out uint transaction_id, Func<Message, ushort> work)
        {
            lock (_lock)
            {
                transaction_id = 0;
                if (!_sessions.Contains(s))
                    return Code.NOT_REGISTERED;
                transaction_id = s.NextTransactionId();
                // A request of the Unanswered kind still uses up a transaction id and returns
                // OKAY, but its work never runs and no reply is posted, as if the switch had lost
                // it; a real switch has no such setting.
                if (request == Unanswered)
                    return Code.OKAY;
                Message reply = new Message { Kind = Kind.Reply, Request = request, TransactionId = transaction_id };
                reply.Code = work(reply);
                // The reply is posted before the indications queued by the work are flushed, so
                // each session gets the reply ahead of the events that the request caused.
                s.Post(reply);
                _flush();
                return Code.OKAY;
            }
        }

        internal ushort Acquire(Session s, string dn, Message reply)
        {
            Party p = _find(dn, true);
            if (p == null || !p.IsExtension)
                return Code.BAD_DN;
            reply.DeviceId = p.DeviceId;
            reply.Dn = p.Name;
            return s.Acquired.Add(p.DeviceId) ? Code.OKAY : Code.ALREADY_ACQUIRED;
        }

        internal ushort Release(Session s, ushort device_id, Message reply)
        {
            reply.DeviceId = device_id;
            return s.Acquired.Remove(device_id) ? Code.OKAY : Code.NOT_ACQUIRED;
        }

        internal ushort MonitorBegin(Session s, string dn, Message reply)
        {
            Party p = _find(dn, true);
            if (p == null || !p.IsExtension)
                return Code.BAD_DN;
            reply.DeviceId = p.DeviceId;
            int count;
            s.Monitored.TryGetValue(p.DeviceId, out count);
            s.Monitored[p.DeviceId] = count + 1;
            return count == 0 ? Code.OKAY : Code.ALREADY_MONITORED;
        }

        internal ushort MonitorEnd(Session s, ushort device_id, Message reply)
        {
            reply.DeviceId = device_id;
            int count;
            if (!s.Monitored.TryGetValue(device_id, out count))
                return Code.NOT_MONITORED;
            if (count > 1)
                s.Monitored[device_id] = count - 1;
            else
                s.Monitored.Remove(device_id);
            return Code.OKAY;
        }

        internal ushort MakeCall(Session s, ushort device_id, string number, Message reply)
        {
            ushort code;
            Party a = _device(s, device_id, true, out code);
            if (a == null)
                return code;
            reply.DeviceId = device_id;
            Leg l = null;
            code = _originate(a, number, ref l);
            if (l != null)
                reply.CallId = l.Id;
            return code;
        }

        internal ushort AnswerCall(Session s, ushort device_id, ushort call_id, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l == null)
                return code;
            if (l.State == CallState.Connected)
                return Code.ALREADY_ANSWERED;
            if (!l.Inbound || l.State != CallState.Offered)
                return Code.BAD_CALLID_STATE;
            _connect(l);
            return Code.OKAY;
        }

        internal ushort DisconnectCall(Session s, ushort device_id, ushort call_id, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l != null)
                _disconnect(l, Reason.NORMAL);
            return code;
        }

        internal ushort HoldCall(Session s, ushort device_id, ushort call_id, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l == null)
                return code;
            if (l.State != CallState.Connected || l.Hold != HoldType.NotHeld)
                return Code.HOLD_FAILED;
            l.Hold = reply.State = HoldType.Held;
            _notify(l.Party, new Message { Kind = Kind.Hold, CallId = l.Id });
            return Code.OKAY;
        }

        internal ushort UnholdCall(Session s, ushort device_id, ushort call_id, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l == null)
                return code;
            if (l.Hold != HoldType.Held)
                return Code.UNHOLD_FAILED;
            _holdOthers(l.Party, l);
            l.Hold = HoldType.NotHeld;
            _notify(l.Party, new Message { Kind = Kind.Unhold, CallId = l.Id });
            return Code.OKAY;
        }

        /// <summary>Sends a ringing call on to another number.</summary>
        internal ushort RedirectCall(Session s, ushort device_id, ushort call_id, string number, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l == null)
                return code;
            if (!l.Inbound || l.State != CallState.Offered)
                return Code.BAD_CALLID_STATE;
            Party b = _target(l.Party, number, out code);
            if (b == null)
                return code;
            Leg caller = l.Peer;
            _legs.Remove(l);
            l.Peer = null;
            _notify(l.Party, new Message { Kind = Kind.Disconnect, CallId = l.Id, Reason = Reason.REDIRECT });
            if (caller != null)
            {
                caller.Peer = null;
                _notify(caller.Party, new Message { Kind = Kind.CallForward, CallId = caller.Id, Reason = Reason.REDIRECT, Dn = b.Number });
                _offer(caller, b, Reason.REDIRECT);
            }
            return Code.OKAY;
        }

        /// <summary>Blind transfer: the far end of a connected call is sent on to another number.</summary>
        internal ushort TransferCall(Session s, ushort device_id, ushort call_id, string number, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, true, reply, out code);
            if (l == null)
                return code;
            Leg t = l.Peer;
            if (l.State != CallState.Connected || t == null)
                return Code.BAD_CALLID_STATE;
            Party b = _target(l.Party, number, out code);
            if (b == null)
                return code;
            if (b == t.Party)
                return Code.BAD_DN;
            _legs.Remove(l);
            l.Peer = t.Peer = null;
            _notify(l.Party, new Message { Kind = Kind.Disconnect, CallId = l.Id, Reason = Reason.TRANSFER });
            _renumber(t);
            _offer(t, b, Reason.TRANSFER);
            return Code.OKAY;
        }

        /// <summary>Consultative transfer: the far ends of two connected calls are joined and this device leaves.</summary>
        internal ushort JoinCalls(Session s, ushort device_id, ushort call_id1, ushort call_id2, Message reply)
        {
            ushort code;
            if (call_id1 == call_id2)
                return Code.SAME_CALLID;
            Leg l1 = _callOf(s, device_id, call_id1, true, reply, out code);
            Leg l2 = l1 == null ? null : _callOf(s, device_id, call_id2, true, reply, out code);
            if (l2 == null)
                return code;
            if (l1.State != CallState.Connected || l2.State != CallState.Connected || l1.Peer == null || l2.Peer == null)
                return Code.BAD_CALLID_STATE;
            Leg p1 = l1.Peer, p2 = l2.Peer;
            foreach (Leg l in new Leg[] { l1, l2 })
            {
                _legs.Remove(l);
                l.Peer = null;
                _notify(l.Party, new Message { Kind = Kind.Disconnect, CallId = l.Id, Reason = Reason.TRANSFER });
            }
            p1.Peer = p2;
            p2.Peer = p1;
            _renumber(p1);
            _renumber(p2);
            return Code.OKAY;
        }

        internal ushort SetDoNotDisturb(Session s, ushort device_id, ushort state, Message reply)
        {
            ushort code;
            Party p = _device(s, device_id, true, out code);
            if (p == null)
                return code;
            reply.State = state;
            if (p.Dnd != (state != 0))
            {
                p.Dnd = state != 0;
                _notify(p, new Message { Kind = Kind.DoNotDisturb, State = (ushort)(p.Dnd ? 1 : 0) });
            }
            return Code.OKAY;
        }

        internal ushort EnableCallForward(Session s, ushort device_id, string number, Message reply)
        {
            ushort code;
            Party p = _device(s, device_id, true, out code);
            Party b = p == null ? null : _target(p, number, out code);
            if (b == null)
                return code;
            if (p.ForwardTo != b.Number)
            {
                p.ForwardTo = b.Number;
                _notify(p, new Message { Kind = Kind.ForwardOn, Dn = b.Number });
            }
            return Code.OKAY;
        }

        internal ushort DisableCallForward(Session s, ushort device_id, Message reply)
        {
            ushort code;
            Party p = _device(s, device_id, true, out code);
            if (p == null)
                return code;
            if (p.ForwardTo == null)
                return Code.NOT_FORWARDED;
            p.ForwardTo = null;
            _notify(p, new Message { Kind = Kind.ForwardOff });
            return Code.OKAY;
        }

        internal ushort QueryCall(Session s, ushort device_id, ushort call_id, Message reply)
        {
            ushort code;
            Leg l = _callOf(s, device_id, call_id, false, reply, out code);
            if (l != null)
                reply.Call = _view(l);
            return code;
        }

        internal ushort QueryDevice(Session s, ushort device_id, Message reply)
        {
            ushort code;
            Party p = _device(s, device_id, false, out code);
            if (p == null)
                return code;
            Leg active = _legsOf(p).Find(l => l.Hold == HoldType.NotHeld && l.State != CallState.Offered);
            reply.Device = new DeviceView { DeviceId = p.DeviceId, Dn = p.Number, Name = p.Name, Dnd = p.Dnd, ActiveCallId = active == null ? NilCallId : active.Id };
            return Code.OKAY;
        }

        /// <summary>Lists the switch's extensions, in number order.</summary>
        internal ushort QueryDeviceList(Message reply)
        {
            List<string> dns = new List<string>();
            foreach (Party p in _parties.Values)
                if (p.IsExtension)
                    dns.Add(p.Number);
            dns.Sort(StringComparer.Ordinal);
            reply.DeviceList = dns.ToArray();
            return Code.OKAY;
        }

        internal ushort QuerySwitchInfo(Message reply)
        {
            reply.DnLength = DnLength;
            return Code.OKAY;
        }

        #endregion

        #region Far end

        /// <summary>The party 'from' (an outside number or an extension) calls 'to'.</summary>
        public ushort Call(string from, string to)
        {
            lock (_lock)
            {
                Party a = _find(from, false);
                Leg l = null;
                // An extension not yet known to the switch cannot place a call here and gives
                // BAD_DN, while an unknown outside number is added as a new party.
                ushort code = a == null ? Code.BAD_DN : _originate(a, to, ref l);
                _flush();
                return code;
            }
        }

        /// <summary>The party with this number answers its ringing call.</summary>
        public ushort Answer(string number)
        {
            lock (_lock)
            {
                Leg l = _legs.Find(x => x.Party.Number == number && x.Inbound && x.State == CallState.Offered);
                if (l == null)
                    return Code.BAD_CALLID_STATE;
                _connect(l);
                _flush();
                return Code.OKAY;
            }
        }

        /// <summary>The party with this number hangs up all its calls.</summary>
        public ushort HangUp(string number)
        {
            lock (_lock)
            {
                List<Leg> legs = _legs.FindAll(x => x.Party.Number == number);
                foreach (Leg l in legs)
                    if (_legs.Contains(l))
                        _disconnect(l, Reason.NORMAL);
                _flush();
                return legs.Count > 0 ? Code.OKAY : Code.INVALID_CALLID;
            }
        }

        #endregion

        #region Calls

        /// <summary>Finds a party; an unknown number is added when it is a well formed outside number,
        /// or, with add_extension, a well formed extension.</summary>
        Party _find(string number, bool add_extension)
        {
            Party p = null;
            if (number == null || _parties.TryGetValue(number, out p))
                return p;
            if (number.Length == 0 || !Array.TrueForAll(number.ToCharArray(), char.IsDigit))
                return null;
            bool is_extension = number.Length <= DnLength;
            if (is_extension && !add_extension)
                return null;
            // Extensions get device ids 1, 2, 3 and on, in the order they are first seen after
            // power-on; outside numbers get device id 0.
            p = new Party { Number = number, IsExtension = is_extension, DeviceId = is_extension ? ++_lastDeviceId : (ushort)0 };
            _parties.Add(number, p);
            return p;
        }

        Party _target(Party from, string number, out ushort code)
        {
            Party b = _find(number, false);
            code = b == null ? Code.BAD_DN : b == from ? Code.OWN_DN : Code.OKAY;
            return code == Code.OKAY ? b : null;
        }

        Party _device(Session s, ushort device_id, bool must_be_acquired, out ushort code)
        {
            Party p = null;
            foreach (Party x in _parties.Values)
                if (x.IsExtension && x.DeviceId == device_id)
                    p = x;
            code = p == null ? Code.INVALID_DEVID
                : s.Acquired.Contains(device_id) ? Code.OKAY
                : must_be_acquired ? Code.NOT_ACQUIRED
                : s.Monitored.ContainsKey(device_id) ? Code.OKAY : Code.NOT_MONITORED;
            return code == Code.OKAY ? p : null;
        }

        Leg _callOf(Session s, ushort device_id, ushort call_id, bool must_be_acquired, Message reply, out ushort code)
        {
            reply.DeviceId = device_id;
            reply.CallId = call_id;
            Party p = _device(s, device_id, must_be_acquired, out code);
            Leg l = p == null ? null : _legs.Find(x => x.Party == p && x.Id == call_id);
            if (p != null && l == null)
                code = Code.INVALID_CALLID;
            return l;
        }

        List<Leg> _legsOf(Party p)
        {
            return _legs.FindAll(l => l.Party == p);
        }

        Leg _newLeg(Party p, bool inbound, ushort state, string call_dn)
        {
            Leg l = new Leg { Id = _newCallId(), Party = p, Inbound = inbound, State = state, CallDn = call_dn };
            _legs.Add(l);
            return l;
        }

        ushort _newCallId()
        {
            // 0 and NilCallId are skipped, so after 0xFFFE the next call id is 1.
            do _lastCallId++; while (_lastCallId == 0 || _lastCallId == NilCallId);
            return _lastCallId;
        }

        ushort _originate(Party a, string number, ref Leg l)
        {
            ushort code;
            Party b = _target(a, number, out code);
            if (b == null)
                return code;
            _holdOthers(a, null);
            l = _newLeg(a, false, CallState.Originating, number);
            _notify(a, new Message { Kind = Kind.Originated, CallId = l.Id, Reason = Reason.NORMAL, Call = _view(l) });
            _offer(l, b, Reason.NORMAL);
            return Code.OKAY;
        }

        /// <summary>Rings b for the calling leg a, following b's forwarding; a busy or do-not-disturb
        /// party does not ring and the caller hears the far end's status.</summary>
        void _offer(Leg a, Party b, ushort reason)
        {
            // At most four forwarding hops are followed; the chain stops early at a number the
            // switch does not know or at one that forwards back to the caller.
            for (int hops = 0; b.ForwardTo != null && hops < 4; hops++)
            {
                Party f;
                if (!_parties.TryGetValue(b.ForwardTo, out f) || f == a.Party)
                    break;
                _notify(a.Party, new Message { Kind = Kind.CallForward, CallId = a.Id, Reason = Reason.FORWARD, Dn = f.Number });
                b = f;
                reason = Reason.FORWARD;
            }
            a.CallDn = b.Number;
            int calls = _legsOf(b).Count;
            // A party on do-not-disturb, or one that already has two calls, does not ring: the
            // calling leg goes back to Originating and gets FarEndStatus with DND or BUSY.
            if (b.Dnd || calls >= 2)
            {
                a.State = CallState.Originating;
                _notify(a.Party, new Message { Kind = Kind.FarEndStatus, CallId = a.Id, Reason = b.Dnd ? Reason.DND : Reason.BUSY, Dn = b.Number });
                return;
            }
            Leg l = _newLeg(b, true, CallState.Offered, a.Party.Number);
            l.Hold = calls == 0 ? HoldType.NotHeld : HoldType.Waiting;
            a.Peer = l;
            l.Peer = a;
            a.State = CallState.Alerting;
            _notify(b, new Message { Kind = Kind.Offered, CallId = l.Id, Reason = reason, Call = _view(l) });
            // Auto-answer is played by a thread that answers after AutoAnswerDelay milliseconds,
            // unless the call was cleared or answered in the meantime.
            if (b.AutoAnswer)
                new Thread(() =>
                {
                    Thread.Sleep(AutoAnswerDelay);
                    lock (_lock)
                    {
                        if (_legs.Contains(l) && l.State == CallState.Offered)
                            _connect(l);
                        _flush();
                    }
                }) { IsBackground = true }.Start();
        }

        void _connect(Leg l)
        {
            _holdOthers(l.Party, l);
            l.State = CallState.Connected;
            l.Hold = HoldType.NotHeld;
            _notify(l.Party, new Message { Kind = Kind.Connected, CallId = l.Id, Reason = Reason.TALK });
            if (l.Peer != null)
            {
                l.Peer.State = CallState.Connected;
                _notify(l.Peer.Party, new Message { Kind = Kind.Connected, CallId = l.Peer.Id, Reason = Reason.TALK });
            }
        }

        void _disconnect(Leg l, ushort reason)
        {
            _legs.Remove(l);
            _notify(l.Party, new Message { Kind = Kind.Disconnect, CallId = l.Id, Reason = reason });
            Leg peer = l.Peer;
            if (peer != null)
            {
                l.Peer = peer.Peer = null;
                _legs.Remove(peer);
                _notify(peer.Party, new Message { Kind = Kind.Disconnect, CallId = peer.Id, Reason = Reason.FAR_END });
            }
        }

        /// <summary>A set talks on one call at a time: its other connected calls go on hold.</summary>
        void _holdOthers(Party p, Leg except)
        {
            foreach (Leg l in _legsOf(p))
                if (l != except && l.State == CallState.Connected && l.Hold == HoldType.NotHeld)
                {
                    l.Hold = HoldType.Held;
                    _notify(p, new Message { Kind = Kind.Hold, CallId = l.Id });
                }
        }

        void _renumber(Leg l)
        {
            ushort old_id = l.Id;
            l.Id = _newCallId();
            _notify(l.Party, new Message { Kind = Kind.TransferImmed, CallId = old_id, CallId2 = l.Id });
        }

        CallView _view(Leg l)
        {
            Party far = l.Peer != null ? l.Peer.Party : null;
            Party called;
            _parties.TryGetValue(l.CallDn ?? "", out called);
            return new CallView
            {
                CallId = l.Id, MyDeviceId = l.Party.DeviceId, MyDn = l.Party.Number, MyName = l.Party.Name,
                FarDeviceId = far != null ? far.DeviceId : (ushort)0, FarDn = far != null ? far.Number : l.CallDn,
                FarName = far != null ? far.Name : called != null ? called.Name : "", FarCallDn = l.CallDn,
                Internal = l.Party.IsExtension && (far ?? called) != null && (far ?? called).IsExtension,
                Inbound = l.Inbound, State = l.State, HoldType = l.Hold
            };
        }

        /// <summary>Queues an indication about an extension for every client that acquired or monitors it.</summary>
        void _notify(Party p, Message m)
        {
            // Outside numbers have no device, so no client ever hears about their legs.
            if (!p.IsExtension)
                return;
            m.DeviceId = p.DeviceId;
            foreach (Session s in _sessions)
                if (s.Acquired.Contains(p.DeviceId) || s.Monitored.ContainsKey(p.DeviceId))
                    _outbox.Add(new KeyValuePair<Session, Message>(s, m));
        }

        void _flush()
        {
            foreach (KeyValuePair<Session, Message> item in _outbox)
                item.Key.Post(item.Value);
            _outbox.Clear();
        }

        #endregion
    }
}
