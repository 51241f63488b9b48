// Stands in for one client connection of the native CTE client library to the BCM phone switch: its requests,
// answered asynchronously, and its own thread that hands replies and indications up in the order they arose.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BcmSwitch
{
    /// <summary>
    /// A connected client. Each request returns OKAY and a transaction id at once (NOT_REGISTERED once
    /// disconnected); its reply, and the indications it causes, arrive later on the session's thread.
    /// </summary>
    public sealed class Session
    {
        readonly Switch _switch;
        readonly Action<Message> _sink;
        readonly Queue<Message> _queue = new Queue<Message>();
        bool _closed;
        uint _lastTransactionId;
        internal readonly HashSet<ushort> Acquired = new HashSet<ushort>();
        /// <summary>Monitor requests count: monitoring ends with the last MonitorDeviceEnd.</summary>
        internal readonly Dictionary<ushort, int> Monitored = new Dictionary<ushort, int>();

        internal Session(Switch sw, Action<Message> sink)
        {
            _switch = sw;
            _sink = sink;
            // A managed background thread stands in for the library's delivery thread and hands
            // messages to the sink one at a time, in the order they were posted.
            new Thread(_run) { IsBackground = true, Name = "BcmSwitch session" }.Start();
        }

        internal uint NextTransactionId()
        {
            return ++_lastTransactionId;
        }

        internal void Post(Message m)
        {
            lock (_queue)
            {
                _queue.Enqueue(m);
                Monitor.Pulse(_queue);
            }
        }

        void _run()
        {
            while (true)
            {
                Message m;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_closed)
                        Monitor.Wait(_queue);
                    if (_closed)
                        return;
                    m = _queue.Dequeue();
                }
                _sink(m);
            }
        }

        public void Disconnect()
        {
            _switch.Disconnect(this);
            lock (_queue)
            {
                _closed = true;
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Each request's work runs at once, under the switch's lock, before the method returns,
        /// and its reply is already queued by then; only its delivery waits for the session thread,
        /// whereas a real switch answers over the network later.
        /// </summary>
        public ushort Acquire(string dn, out uint tid) { return _switch.Run(this, Request.Acquire, out tid, r => _switch.Acquire(this, dn, r)); }
        public ushort Release(ushort device_id, out uint tid) { return _switch.Run(this, Request.Release, out tid, r => _switch.Release(this, device_id, r)); }
        public ushort MonitorDeviceBegin(string dn, out uint tid) { return _switch.Run(this, Request.MonitorDeviceBegin, out tid, r => _switch.MonitorBegin(this, dn, r)); }
        public ushort MonitorDeviceEnd(ushort device_id, out uint tid) { return _switch.Run(this, Request.MonitorDeviceEnd, out tid, r => _switch.MonitorEnd(this, device_id, r)); }
        public ushort MakeCall(ushort device_id, string dn, out uint tid) { return _switch.Run(this, Request.MakeCall, out tid, r => _switch.MakeCall(this, device_id, dn, r)); }
        public ushort AnswerCall(ushort device_id, ushort call_id, out uint tid) { return _switch.Run(this, Request.AnswerCall, out tid, r => _switch.AnswerCall(this, device_id, call_id, r)); }
        public ushort DisconnectCall(ushort device_id, ushort call_id, out uint tid) { return _switch.Run(this, Request.DisconnectCall, out tid, r => _switch.DisconnectCall(this, device_id, call_id, r)); }
        public ushort HoldCall(ushort device_id, ushort call_id, out uint tid) { return _switch.Run(this, Request.HoldCall, out tid, r => _switch.HoldCall(this, device_id, call_id, r)); }
        public ushort UnholdCall(ushort device_id, ushort call_id, out uint tid) { return _switch.Run(this, Request.UnholdCall, out tid, r => _switch.UnholdCall(this, device_id, call_id, r)); }
        public ushort RedirectCall(ushort device_id, ushort call_id, string dn, out uint tid) { return _switch.Run(this, Request.RedirectCall, out tid, r => _switch.RedirectCall(this, device_id, call_id, dn, r)); }
        public ushort TransferCall(ushort device_id, ushort call_id, string dn, out uint tid) { return _switch.Run(this, Request.TransferCall, out tid, r => _switch.TransferCall(this, device_id, call_id, dn, r)); }
        public ushort JoinCalls(ushort device_id, ushort call_id1, ushort call_id2, out uint tid) { return _switch.Run(this, Request.JoinCalls, out tid, r => _switch.JoinCalls(this, device_id, call_id1, call_id2, r)); }
        public ushort SetDoNotDisturb(ushort device_id, ushort state, out uint tid) { return _switch.Run(this, Request.SetDoNotDisturb, out tid, r => _switch.SetDoNotDisturb(this, device_id, state, r)); }
        public ushort EnableCallForward(ushort device_id, string dn, out uint tid) { return _switch.Run(this, Request.EnableCallForward, out tid, r => _switch.EnableCallForward(this, device_id, dn, r)); }
        public ushort DisableCallForward(ushort device_id, out uint tid) { return _switch.Run(this, Request.DisableCallForward, out tid, r => _switch.DisableCallForward(this, device_id, r)); }
        public ushort QueryCall(ushort device_id, ushort call_id, out uint tid) { return _switch.Run(this, Request.QueryCall, out tid, r => _switch.QueryCall(this, device_id, call_id, r)); }
        public ushort QueryDevice(ushort device_id, out uint tid) { return _switch.Run(this, Request.QueryDevice, out tid, r => _switch.QueryDevice(this, device_id, r)); }
        public ushort QuerySwitchInfo(out uint tid) { return _switch.Run(this, Request.QuerySwitchInfo, out tid, r => _switch.QuerySwitchInfo(r)); }
        public ushort QueryDeviceList(out uint tid) { return _switch.Run(this, Request.QueryDeviceList, out tid, r => _switch.QueryDeviceList(r)); }
    }
}
