/*
 * Defines two sets of value holders for the telephony API layer, whose fields are set only in
 * constructors. The TelephonyCallArgs tree carries the arguments of a request. Each level checks
 * its own values in its constructor and adds its own key/value pairs in ArgsToString after calling
 * the base, so ToString lists fields from the root outward, as in
 * CallArgsWithCallIdAndExtension(AcquireId:3, CallId:7, Ext:221). The ResponseArgs tree is a set
 * of EventArgs classes carrying a clr_CteError return code and a transaction id, plus the data
 * each kind of answer adds.
 */
using System;
using System.Collections.Generic;
using System.Text;

using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Service.ApiCalls
{
    /// <summary>
    /// Root of the request-argument tree: it holds the notification sink that every request carries
    /// and supplies the ToString format all derived classes share.
    /// </summary>
    public class TelephonyCallArgs
    {
        private IBcmDeviceNotifications _bcmDeviceNotifications;

        public IBcmDeviceNotifications BcmDeviceNotifications
        {
            get { return _bcmDeviceNotifications; }
        }
        public TelephonyCallArgs(IBcmDeviceNotifications bcm_device_notifications)
        {
            // A null sink throws ArgumentException, and the field has no other writer, so
            // BcmDeviceNotifications is non-null on any constructed instance.
            if (null == bcm_device_notifications)
            {
                throw new ArgumentException("The bcm_device_notifications must not be null!");
            }

            _bcmDeviceNotifications = bcm_device_notifications;
        }

        /// <summary>
        /// Derived classes override this to add their own args
        /// </summary>
        /// <returns></returns>
        protected virtual List<KeyValuePair<string, string>> ArgsToString()
        {
            // The root adds no pairs and returns null rather than an empty list, which makes
            // ToString print "()" for a bare TelephonyCallArgs; each override replaces the null
            // with a new list before adding its pairs.
            return null;
        }

        public override string ToString()
        {
            // 70 is only the starting capacity; longer text simply grows the builder.
            StringBuilder sb = new StringBuilder(70);
            {
                sb.Append(GetType().Name);
                // The pairs are built before anything further is appended, so an exception from an
                // override's ArgsToString leaves just the type name and gives, for example,
                // CallArgsWithStatus(exception) instead of propagating.
                try
                {
                    List<KeyValuePair<string, string>> kvps = ArgsToString();
                    if (null == kvps)
                        sb.Append("()");
                    else
                    {
                        sb.Append("(");
                        // is_first puts ", " only between pairs, giving AcquireId:3, CallId:7 with
                        // no leading or trailing separator.
                        bool is_first = true;
                        foreach (KeyValuePair<string, string> item in kvps)
                        {
                            if (is_first)
                                is_first = false;
                            else
                                sb.Append(", ");
                            sb.Append(item.Key);
                            sb.Append(":");
                            sb.Append(item.Value);
                        }
                        sb.Append(")");
                    }
                }
                catch
                {
                    sb.Append("(exception)");
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Adds the acquire id that all call-level argument classes below build on.
    /// </summary>
    public class CallArgsForAcquiredDevice : TelephonyCallArgs
    {
        private int _acquireDeviceId;

        public int AcquireId
        {
            get { return _acquireDeviceId; }
        }
        public CallArgsForAcquiredDevice(IBcmDeviceNotifications bcm_device_notifications, int acquire_id)
            : base(bcm_device_notifications)
        {
            // Zero is accepted; only negative ids throw.
            if (acquire_id < 0)
            {
                throw new ArgumentException("The acquire ID must not be negative!");
            }

            _acquireDeviceId = acquire_id;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            // Calling the base first and adding afterwards keeps AcquireId ahead of every pair
            // added by derived classes.
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("AcquireId", AcquireId.ToString()));
            return kvps;
        }
    }

    /// <summary>
    /// A separate branch deriving straight from the root, so its ToString shows only MonitorId,
    /// e.g. CallArgsForMonitoredDevice(MonitorId:5).
    /// </summary>
    public class CallArgsForMonitoredDevice : TelephonyCallArgs
    {
        private int _monitorDeviceId;

        public int MonitorId
        {
            get { return _monitorDeviceId; }
        }
        public CallArgsForMonitoredDevice(IBcmDeviceNotifications bcm_device_notifications, int monitor_id)
            : base(bcm_device_notifications)
        {
            if (monitor_id < 0)
            {
                throw new ArgumentException("The monitor_id must not be negative!");
            }

            _monitorDeviceId = monitor_id;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("MonitorId", _monitorDeviceId.ToString()));
            return kvps;
        }
    }

    /// <summary>
    /// Declared ahead of its base CallArgsWithCallId, which C# allows. It inherits the acquire id
    /// and call id checks and adds an extension that must be non-empty.
    /// </summary>
    public class CallArgsWithCallIdAndExtension : CallArgsWithCallId
    {
        private string _ext;

        public string Extension
        {
            get { return _ext; }
        }

        public CallArgsWithCallIdAndExtension(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, int call_id, string ext)
            : base(bcm_device_notifications, acquire_id, call_id)
        {
            // Both null and "" throw, whereas CallArgsWithExtension stores its extension without
            // any check.
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentException("The extension must not be String.Empty or null!");
            }

            _ext = ext;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            // Printed last, after AcquireId and CallId, e.g. (AcquireId:3, CallId:7, Ext:221).
            kvps.Add(new KeyValuePair<string, string>("Ext", this.Extension));
            return kvps;
        }
    }

    /// <summary>
    /// Carries two call ids on one acquired device; ToString prints them as AcquireId:3, CallId1:7,
    /// CallId2:9.
    /// </summary>
    public class CallArgsWithCallIds : CallArgsForAcquiredDevice
    {
        private int _callId1;
        private int _callId2;

        public int CallId1
        {
            get { return _callId1; }
        }
        public int CallId2
        {
            get { return _callId2; }
        }

        public CallArgsWithCallIds(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, int call_id1, int call_id2)
            : base(bcm_device_notifications, acquire_id)
        {
            // If either id is negative the constructor throws; zero is allowed for both.
            if (call_id2 < 0 || call_id1 < 0)
            {
                throw new ArgumentException("The call ids value must not be negative!");
            }

            _callId1 = call_id1;
            _callId2 = call_id2;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("CallId1", this.CallId1.ToString()));
            kvps.Add(new KeyValuePair<string, string>("CallId2", this.CallId2.ToString()));
            return kvps;
        }
    }

    /// <summary>
    /// The extension is stored exactly as given, with no null or empty check.
    /// </summary>
    public class CallArgsWithExtension : CallArgsForAcquiredDevice
    {
        string _ext;
        public string Extension { get { return _ext; } }
        public CallArgsWithExtension(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, string ext)
            : base(bcm_device_notifications, acquire_id)
        {
            _ext = ext;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("Ext", this.Extension.ToString()));
            return kvps;
        }
    }

    /// <summary>
    /// Carries a query bit mask together with the acquire id.
    /// </summary>
    public class CallArgsWithQueryMask : CallArgsForAcquiredDevice
    {
        private int _queryMask;

        public int QueryMask
        {
            get { return _queryMask; }
        }
        public CallArgsWithQueryMask(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, int query_mask)
            : base(bcm_device_notifications, acquire_id)
        {
            // Negative masks throw, so the sign bit is never set in QueryMask.
            if (query_mask < 0)
            {
                throw new ArgumentException("The query_mask value must not be negative!");
            }

            _queryMask = query_mask;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            // Hex with at least four digits: a mask of 10 prints as QueryMask:0x000A, and 0x12345
            // prints all five digits.
            kvps.Add(new KeyValuePair<string, string>("QueryMask", "0x"+this.QueryMask.ToString("X4")));
            return kvps;
        }
    }

    public class CallArgsWithStatus : CallArgsForAcquiredDevice
    {
        private int _status;

        public int Status
        {
            get { return _status; }
        }
        /// <summary>
        /// Unlike the other numeric arguments, status has no range check. -1 prints as
        /// Status:0xFFFFFFFF because X4 formats all bits of the int.
        /// </summary>
        public CallArgsWithStatus(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, int status)
            : base(bcm_device_notifications, acquire_id)
        {
            _status = status;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("Status", "0x" + this.Status.ToString("X4")));
            return kvps;
        }
    }

    /// <summary>
    /// Carries a single call id on an acquired device and is the base of
    /// CallArgsWithCallIdAndExtension.
    /// </summary>
    public class CallArgsWithCallId : CallArgsForAcquiredDevice
    {
        private int _callId;

        public int CallId
        {
            get { return _callId; }
        }
        public CallArgsWithCallId(IBcmDeviceNotifications bcm_device_notifications, int acquire_id, int call_id)
            : base(bcm_device_notifications, acquire_id)
        {
            // Zero passes; only negative call ids throw.
            if (call_id < 0)
            {
                throw new ArgumentException("The call id value must not be negative!");
            }

            _callId = call_id;
        }

        protected override List<KeyValuePair<string, string>> ArgsToString()
        {
            List<KeyValuePair<string, string>> kvps = base.ArgsToString();
            if (null == kvps)
                kvps = new List<KeyValuePair<string, string>>();
            kvps.Add(new KeyValuePair<string, string>("CallId", _callId.ToString()));
            return kvps;
        }
    }

    /// <summary>
    /// The response args
    /// </summary>
    public class ResponseArgs : System.EventArgs
    {
        /// <summary>
        /// Every response type below shares this return code and transaction id. None of the
        /// response classes check their values; they store what they are given.
        /// </summary>
        private int _tranId;

        private clr_CteError _returnCode;
        public clr_CteError ReturnCode { get { return _returnCode; } }

        public int TransactionId { get { return _tranId; } }
        public ResponseArgs(clr_CteError return_code, int tran_id)
        {
            _tranId = tran_id;
            _returnCode = return_code;
        }
    }

    /// <summary>
    /// Adds the id of the device the response refers to; the call and device-info responses build
    /// on it.
    /// </summary>
    public class DeviceIdResponseArgs : ResponseArgs
    {
        private int _deviceId;
        public int DeviceId
        {
            get { return _deviceId; }
        }
        public DeviceIdResponseArgs(clr_CteError return_code, int tran_id, int device_id)
            : base(return_code, tran_id)
        {
            _deviceId = device_id;
        }
    }

    public class CallIdResponseArgs : DeviceIdResponseArgs
    {
        private int _callId;
        public int CallId { get { return _callId; } }

        public CallIdResponseArgs(clr_CteError return_code, int tran_id, int device_id, int call_id)
            : base(return_code, tran_id, device_id)
        {
            _callId = call_id;
        }
    }

    public class DeviceInfoResponseArgs : DeviceIdResponseArgs
    {
        private string _deviceName;
        public string DeviceName { get { return _deviceName; } }

        public DeviceInfoResponseArgs(clr_CteError return_code, int tran_id, int device_id, string device_name)
            : base(return_code, tran_id, device_id)
        {
            _deviceName = device_name;
        }
    }

    /// <summary>
    /// Carries a device name without a device id, deriving straight from ResponseArgs, whereas
    /// DeviceInfoResponseArgs pairs the name with an id.
    /// </summary>
    public class DeviceNameResponseArgs : ResponseArgs
    {
        private string _deviceName;
        public string DeviceName
        {
            get { return _deviceName; }
        }

        public DeviceNameResponseArgs(clr_CteError return_code, int tran_id, string device_name)
            : base(return_code, tran_id)
        {
            _deviceName = device_name;
        }
    }

    public class HoldCallResponseArgs : CallIdResponseArgs
    {
        /// <summary>
        /// Kept as the raw short passed in, with no check.
        /// </summary>
        private short _holdType;

        public short HoldType
        {
            get { return _holdType; }
        }
        public HoldCallResponseArgs(clr_CteError return_code, int tran_id, int device_id, int call_id, short hold_type)
            : base(return_code, tran_id, device_id, call_id)
        {
            _holdType = hold_type;
        }
    }

    public class QueryCallResponseArgs : CallIdResponseArgs
    {
        private clr_QueryCall _queryCall;
        public clr_QueryCall QueryCall { get { return _queryCall; } }
        public QueryCallResponseArgs(clr_CteError return_code, int tran_id, int device_id, int call_id, clr_QueryCall query_call)
            : base(return_code, tran_id, device_id, call_id)
        {
            _queryCall = query_call;
        }
    }

    public class QueryDeviceResponseArgs : DeviceIdResponseArgs
    {
        private clr_DeviceInfo _deviceInfo;
        /// <summary>
        /// Echoes which parts of DeviceInfo were requested. BcmDevicePresence tests it bit by bit
        /// against m_DEVICE_CAPABILITY and m_DEVICE_CALL_STATUS and reads only the matching fields.
        /// </summary>
        private int _queryMask;

        public clr_DeviceInfo DeviceInfo { get { return _deviceInfo; } }
        public int QueryMask { get { return _queryMask; } }
        public QueryDeviceResponseArgs(clr_CteError return_code, int tran_id, int device_id, clr_DeviceInfo device_info, int query_mask)
            : base(return_code, tran_id, device_id)
        {
            _deviceInfo = device_info;
            _queryMask = query_mask;
        }
    }

    /// <summary>
    /// Carries the monitor device id and the IsSkipped flag together with the common return code
    /// and transaction id.
    /// </summary>
    public class ToggleMonitorDeviceStatusResponseArgs : ResponseArgs
    {
        private bool _isSkipped;
        private int _monitorDeviceId;

        public bool IsSkipped { get { return _isSkipped; } }
        public int MonitorDeviceId { get { return _monitorDeviceId; } }
        public ToggleMonitorDeviceStatusResponseArgs(clr_CteError return_code, int tran_id, bool is_skipped, int monitor_device_id)
            : base(return_code, tran_id)
        {
            _isSkipped = is_skipped;
            _monitorDeviceId = monitor_device_id;
        }
    }
}
