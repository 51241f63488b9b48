/*
 * Defines read-only EventArgs types that carry telephony results to managed event handlers. They
 * form three unrelated hierarchies. Responses carry a transaction id and a return code.
 * Call-progress indications are keyed by a device id. The third covers plain device or system
 * notifications. Each constructor stores its arguments in private fields, and apart from the
 * ToString overrides the public members are getters only, so an instance does not change after it
 * is built. Types that receive s-prefixed structures wrap them in clr_ classes, which read the
 * fields they expose at construction and build nested wrappers for sub-structures.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace clr_CteApi
{
    //////////////////////////////////////////////////////////////
    /*
     * CTE Event Args Classes
     */
    //
    // Abbrev - CppeaCall
    //
    // EventArgs that respond to Cte command 'CPC_' requests
    //
    //////////////////////////////////////////////////////////////

    public class CteTelephonyEventArgsBase : EventArgs
    {
        /// <summary>
        /// Root of the response hierarchy. Every type derived from it exposes TransactionId and
        /// RetCode, so a handler can read both through this base type before it casts to the
        /// concrete type for the payload.
        /// </summary>
        private uint _transactionId;
        public uint TransactionId
        {
            get
            {
                return _transactionId;
            }
        }

        /// <summary>
        /// Only the converted clr_CteError value is kept, not the raw ushort. Code that needs the
        /// number must cast RetCode back to an integer type.
        /// </summary>
        private clr_CteError _retCode;
        public clr_CteError RetCode
        {
            get
            {
                return _retCode;
            }
        }

        /// <summary>
        /// The return code arrives as a ushort and is cast to clr_CteError here, once. The derived
        /// response types all pass their first two arguments straight through to this constructor.
        /// </summary>
        public CteTelephonyEventArgsBase(uint transaction_id, ushort ret_code)
        {
            _transactionId = transaction_id;
            _retCode = (clr_CteError)ret_code;
        }
    }

    // Device ID
    public class CteDeviceIdEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Middle layer for responses about a single device. CteCallIdEventArgs,
        /// CteDeviceInfoEventArgs, SetDoNotDisturbRespEventArgs, QueryDeviceRespEventArgs and
        /// QueryVoicePathRespEventArgs derive from it, along with their own subclasses. A handler
        /// can therefore read DeviceId from any of them through this type.
        /// </summary>
        private ushort _deviceId;
        public ushort DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        /// <summary>
        /// The base constructor runs first, so TransactionId and RetCode are already set when the
        /// device id is stored.
        /// </summary>
        public CteDeviceIdEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id)
            : base(transaction_id, ret_code)
        {
            _deviceId = device_id;
        }
    }

    // Device Name
    public class CteDeviceNameEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Carries a name with no device id. It is a sibling of CteDeviceInfoEventArgs, not its
        /// base, so a type test for CteDeviceNameEventArgs will not match a CteDeviceInfoEventArgs
        /// even though both expose DeviceName.
        /// </summary>
        private string _deviceName;
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
        }

        public CteDeviceNameEventArgs(uint transaction_id, ushort ret_code,
            string device_name)
            : base(transaction_id, ret_code)
        {
            // The reference is stored as given. A null device_name gives a null DeviceName, and
            // nothing here trims or checks the text.
            _deviceName = device_name;
        }
    }

    // Feature ID
    public class CteFeatureIdEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Held as a uint, which is wider than the ushort device and call ids used elsewhere in
        /// this file.
        /// </summary>
        private uint _featureId;
        public uint FeatureId
        {
            get
            {
                return _featureId;
            }
        }

        public CteFeatureIdEventArgs(uint transaction_id, ushort ret_code,
            uint feature_id)
            : base(transaction_id, ret_code)
        {
            _featureId = feature_id;
        }
    }

    // Application ID
    public class CteApplicationIdEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Also a uint. The value is passed through unchanged from the appl_id argument.
        /// </summary>
        private uint _applicationId;
        public uint ApplicationId
        {
            get
            {
                return _applicationId;
            }
        }

        public CteApplicationIdEventArgs(uint transaction_id, ushort ret_code,
            uint appl_id)
            : base(transaction_id, ret_code)
        {
            _applicationId = appl_id;
        }
    }

    // Device Id and Call Id
    public class CteCallIdEventArgs : CteDeviceIdEventArgs
    {
        /// <summary>
        /// Adds a call id on top of the device id. The constructor chain sets the transaction id
        /// and return code, then the device id, then the call id. By the time this class's
        /// constructor body runs, every inherited getter already returns its final value.
        /// </summary>
        private ushort _callId;
        public ushort CallId
        {
            get
            {
                return _callId;
            }
        }

        /// <summary>
        /// HoldCallRespEventArgs and QueryCallRespEventArgs both chain through this constructor, so
        /// they share its four leading parameters in the same order.
        /// </summary>
        public CteCallIdEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id, ushort call_id)
            : base(transaction_id, ret_code, device_id)
        {
            _callId = call_id;
        }
    }

    // Device Id and Device Name
    public class CteDeviceInfoEventArgs : CteDeviceIdEventArgs
    {
        /// <summary>
        /// A separate DeviceName field from the one in CteDeviceNameEventArgs, because the two
        /// classes are not related. This one always travels together with a DeviceId.
        /// </summary>
        private string _deviceName;
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
        }

        public CteDeviceInfoEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id, string device_name)
            : base(transaction_id, ret_code, device_id)
        {
            _deviceName = device_name;
        }
    }

    // Hold Call
    public class HoldCallRespEventArgs : CteCallIdEventArgs
    {
        /// <summary>
        /// A byte here, while clr_CallState.HoldType is a ushort. Comparing the two widens this
        /// value; no conversion is done in this class.
        /// </summary>
        private byte _holdType;
        public byte HoldType
        {
            get
            {
                return _holdType;
            }
        }

        /// <summary>
        /// Adds the hold type after the four values forwarded to CteCallIdEventArgs. The parameter
        /// is spelled hold_Type.
        /// </summary>
        public HoldCallRespEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id, ushort call_id,
            byte hold_Type)
            : base(transaction_id, ret_code, device_id, call_id)
        {
            _holdType = hold_Type;
        }
    }

    // Query Server Version Response
    public class QueryServerVersionRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// The version is kept as a single string. Nothing here parses it into numeric parts.
        /// </summary>
        private string _version;
        public string Version
        {
            get
            {
                return _version;
            }
        }

        public QueryServerVersionRespEventArgs(uint transaction_id, ushort ret_code, string version)
            : base(transaction_id, ret_code)
        {
            _version = version;
        }
    }  

    // Query Device List Extended
    public class DeviceListExRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// The whole device list is one string. Any splitting into separate devices is left to the
        /// handler.
        /// </summary>
        private string _deviceList;
        public string DeviceList
        {
            get
            {
                return _deviceList;
            }
        }

        public DeviceListExRespEventArgs(uint transaction_id, ushort ret_code, string deviceList)
            : base(transaction_id, ret_code)
        {
            _deviceList = deviceList;
        }
    }  

    /// <summary>
    /// Response type whose payload is stored as ValueType rather than as a specific struct.
    /// </summary>
    public class QuerySwitchTimeRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Any struct or primitive reaches this field boxed, and it can also be null because
        /// ValueType is a reference type. Readers must cast Time to the concrete type the producer
        /// used. A cast to the wrong type throws InvalidCastException.
        /// </summary>
        private ValueType _dateTime;
        public ValueType Time
        {
            get
            {
                return _dateTime;
            }
        }

        /// <summary>
        /// Nothing here checks which concrete value type is passed in. The boxed object is stored
        /// and later returned as it is.
        /// </summary>
        public QuerySwitchTimeRespEventArgs(uint transaction_id, ushort ret_code, ValueType date_time)
            : base(transaction_id, ret_code)
        {
            _dateTime = date_time;
        }
    }

    // Set Do Not Disturb
    public class SetDoNotDisturbRespEventArgs : CteDeviceIdEventArgs
    {
        /// <summary>
        /// The raw ushort state value is kept. This class does not map it to named states.
        /// </summary>
        private ushort _state;
        public ushort State
        {
            get
            {
                return _state;
            }
        }

        public SetDoNotDisturbRespEventArgs(uint transaction_id, ushort ret_code, ushort device_id, ushort state)
            : base(transaction_id, ret_code, device_id)
        {
            _state = state;
        }
    }
    
    // Call End
    public class clr_CallEnd
    {
        /// <summary>
        /// Reads the four members it exposes from the sCallEnd and stores them in its own fields.
        /// The getters read only these fields afterwards. clr_QueryCall builds two of these, one
        /// for each end of a call.
        /// </summary>
        public clr_CallEnd(sCallEnd callEnd)
        {
            _deviceId = callEnd.deviceId;
            _dn = callEnd.dn;
            _name = callEnd.name;
            _callDn = callEnd.callDn;
        }

        private ushort _deviceId;
        /// <summary>
        /// The getter names here are lower case, the same as the sCallEnd members they come from,
        /// unlike the PascalCase getters in the other wrappers. Callers must use these exact names.
        /// </summary>
        public ushort deviceId
        {
            get
            {
                return _deviceId;
            }
        }

        private string _dn;
        public string dn
        {
            get
            {
                return _dn;
            }
        }

        private string _name;
        public string name
        {
            get
            {
                return _name;
            }
        }

        private string _callDn;
        public string callDn
        {
            get
            {
                return _callDn;
            }
        }
    }

    // Call Kind
    public class clr_CallKind
    {
        /// <summary>
        /// Stores eight members of the sCallKind. The source member isInternal is exposed under the
        /// name Internal. Both clr_QueryCall and clr_CallInfo build one of these.
        /// </summary>
        public clr_CallKind(sCallKind callKind)
        {
            _internal = callKind.isInternal;
            _inbound = callKind.inbound;
            _longDistance = callKind.longDistance;
            _callType = callKind.callType;
            _trunkTypeInfo = callKind.trunkTypeInfo;
            _dnAbsentInfo = callKind.dnAbsentInfo;
            _nameAbsentInfo = callKind.nameAbsentInfo;
            _privacy = callKind.privacy;
        }

        private bool _internal;
        public bool Internal
        {
            // When this getter is called through the interop marshaller, the attribute makes its
            // bool travel as one byte. In purely managed calls it has no effect.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _internal;
            }
        }

        private bool _inbound;
        public bool Inbound
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _inbound;
            }
        }

        /// <summary>
        /// Kept as a raw byte, unlike Internal and Inbound, which are bools. Its values pass
        /// through without interpretation.
        /// </summary>
        private byte _longDistance;
        public byte LongDistance
        {
            get
            {
                return _longDistance;
            }
        }

        /// <summary>
        /// The call type byte is also passed through untouched, as are the trunk and absent-info
        /// bytes below.
        /// </summary>
        private byte _callType;
        public byte CallType
        {
            get
            {
                return _callType;
            }
        }

        private byte _trunkTypeInfo;
        public byte TrunkTypeInfo
        {
            get
            {
                return _trunkTypeInfo;
            }
        }

        private byte _dnAbsentInfo;
        public byte DnAbsentInfo
        {
            get
            {
                return _dnAbsentInfo;
            }
        }

        private byte _nameAbsentInfo;
        public byte NameAbsentInfo
        {
            get
            {
                return _nameAbsentInfo;
            }
        }

        /// <summary>
        /// The same one-byte marshalling rule applies as for Internal and Inbound.
        /// </summary>
        private bool _privacy;
        public bool Privacy
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _privacy;
            }
        }
    }

    // Call State
    public class clr_CallState
    {
        /// <summary>
        /// Stores six members of the sCallState. Three of them are ushorts and two are bytes, each
        /// kept at its source width.
        /// </summary>
        public clr_CallState(sCallState callState)
        {
            _state = callState.state;
            _holdType = callState.holdType;
            _confType = callState.confType;
            _pageType = callState.pageType;
            _pageZone = callState.pageZone;
            _otherConfCallId = callState.otherConfCallId;
        }

        private ushort _state;
        public ushort State
        {
            get
            {
                return _state;
            }
        }

        private ushort _holdType;
        public ushort HoldType
        {
            get
            {
                return _holdType;
            }
        }

        private ushort _confType;
        public ushort ConfType
        {
            get
            {
                return _confType;
            }
        }

        private byte _pageType;
        public byte PageType
        {
            get
            {
                return _pageType;
            }
        }

        private byte _pageZone;
        public byte PageZone
        {
            get
            {
                return _pageZone;
            }
        }

        /// <summary>
        /// Holds another call id as a ushort. This class does not check it against any other call.
        /// </summary>
        private ushort _otherConfCallId;
        public ushort OtherConfCallId
        {
            get
            {
                return _otherConfCallId;
            }
        }
    }

    // QueryCall
    public class clr_QueryCall
    {
        /// <summary>
        /// Builds the whole managed object graph at once. The two call ends, the call kind and the
        /// call state each become their own wrapper, and the two string members and one ushort
        /// member are stored directly. Afterwards the object holds only these wrappers and values,
        /// and no reference to the sQueryCall.
        /// </summary>
        public clr_QueryCall(sQueryCall queryCall)
        {
            // MyEnd and FarEnd are two instances of the same clr_CallEnd type. They are built from
            // different members of the source, so they expose the same four getters with
            // independent values.
            _myEnd = new clr_CallEnd(queryCall.myEnd);
            _farEnd = new clr_CallEnd(queryCall.farEnd);
            _callbackDn = queryCall.callbackDn;
            _callKind = new clr_CallKind(queryCall.callKind);
            _callState = new clr_CallState(queryCall.callState);
            _prevDeviceId = queryCall.prevDeviceId;
            _dnisDigits = queryCall.dnisDigits;
        }

        private clr_CallEnd _myEnd;
        public clr_CallEnd MyEnd
        {
            get
            {
                return _myEnd;
            }
        }

        private clr_CallEnd _farEnd;
        public clr_CallEnd FarEnd
        {
            get
            {
                return _farEnd;
            }
        }

        /// <summary>
        /// A plain string, kept separate from the dn strings held inside the two call ends.
        /// </summary>
        private string _callbackDn;
        public string CallbackDn
        {
            get
            {
                return _callbackDn;
            }
        }

        private clr_CallKind _callKind;
        public clr_CallKind CallKind
        {
            get
            {
                return _callKind;
            }
        }

        private clr_CallState _callState;
        public clr_CallState CallState
        {
            get
            {
                return _callState;
            }
        }

        /// <summary>
        /// Held as a ushort like the other device ids, but it is not tied to this object's own
        /// ends.
        /// </summary>
        private ushort _prevDeviceId;
        public ushort PrevDeviceId
        {
            get
            {
                return _prevDeviceId;
            }
        }

        /// <summary>
        /// CPDnisInfoEventArgs carries the same kind of value as a standalone field, without the
        /// rest of the call data.
        /// </summary>
        private string _dnisDigits;
        public string DnisDigits
        {
            get
            {
                return _dnisDigits;
            }
        }
    }

    // Query Call Resp
    public class QueryCallRespEventArgs : CteCallIdEventArgs
    {
        /// <summary>
        /// The converted call details. They are reachable both through this response and through
        /// CPCallInfoEventArgs, which wraps the same clr_QueryCall type.
        /// </summary>
        private clr_QueryCall _queryCallInfo;
        public clr_QueryCall QueryCallInfo
        {
            get
            {
                return _queryCallInfo;
            }
        }

        /// <summary>
        /// Device and call ids go up the constructor chain first. The sQueryCall is then turned
        /// into its managed wrapper here, so QueryCallInfo is set once the constructor returns.
        /// </summary>
        public QueryCallRespEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id, ushort call_id,
            sQueryCall query_call_info)
            : base(transaction_id, ret_code, device_id, call_id)
        {
            // Convert sQueryCall to clr_QueryCall
            _queryCallInfo = new clr_QueryCall(query_call_info);
        }
    }

    // Device Info Extra
    public class clr_DeviceInfoExtra
    {
        /// <summary>
        /// Stores the four members of the device's extra block. This object is created only inside
        /// clr_DeviceInfo.
        /// </summary>
        public clr_DeviceInfoExtra(sDeviceInfoExtra extra)
        {
            _numberOfIntercomButtons = extra.numberOfIntercomButtons;
            _numberOfAddOns = extra.numberOfAddOns;
            _hasHandfree = extra.hasHandfree;
            _statusDND = extra.statusDND;
        }

        private byte _numberOfIntercomButtons;
        public byte NumberOfIntercomButtons
        {
            get
            {
                return _numberOfIntercomButtons;
            }
        }

        private byte _numberOfAddOns;
        public byte NumberOfAddOns
        {
            get
            {
                return _numberOfAddOns;
            }
        }

        private bool _hasHandfree;
        public bool HasHandfree
        {
            // The one-byte bool marshalling rule used elsewhere in this file also applies to
            // HasHandfree and StatusDND. The getter names keep their spelling as they stand.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _hasHandfree;
            }
        }

        private bool _statusDND;
        public bool StatusDND
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _statusDND;
            }
        }
    }

    // Device Info
    public class clr_DeviceInfo
    {
        /// <summary>
        /// Stores ten members of the sDeviceInfo and wraps its extra block last. The string members
        /// are stored as the references received, and the ushort members keep their values.
        /// </summary>
        public clr_DeviceInfo(sDeviceInfo deviceInfo)
        {
            _featureCode = deviceInfo.featureCode;
            _language = deviceInfo.language;
            _displayRows = deviceInfo.displayRows;
            _displayColumns = deviceInfo.displayColumns;
            _softkeyRows = deviceInfo.softkeyRows;
            _softkeyColumns = deviceInfo.softkeyColumns;
            _type = deviceInfo.type;
            _dn = deviceInfo.dn;
            _name = deviceInfo.name;
            _activeCallId = deviceInfo.activeCallId;
            // Wraps the nested extra block in its own object, so callers reach those four values
            // through Extra rather than directly.
            _extra = new clr_DeviceInfoExtra(deviceInfo.extra);
        }

        private string _featureCode;
        public string FeatureCode
        {
            get
            {
                return _featureCode;
            }
        }

        private ushort _language;
        public ushort Language
        {
            get
            {
                return _language;
            }
        }

        private ushort _displayRows;
        public ushort DisplayRows
        {
            get
            {
                return _displayRows;
            }
        }

        private ushort _displayColumns;
        public ushort DisplayColumns
        {
            get
            {
                return _displayColumns;
            }
        }

        private ushort _softkeyRows;
        public ushort SoftkeyRows
        {
            get
            {
                return _softkeyRows;
            }
        }

        private ushort _softkeyColumns;
        public ushort SoftkeyColumns
        {
            get
            {
                return _softkeyColumns;
            }
        }

        /// <summary>
        /// Inside this class the simple name Type refers to this string property, not to
        /// System.Type. Code added here that needs System.Type must use its full name.
        /// </summary>
        private string _type;
        public string Type
        {
            get
            {
                return _type;
            }
        }

        private string _dn;
        public string Dn
        {
            get
            {
                return _dn;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
        }

        private ushort _activeCallId;
        public ushort ActiveCallId
        {
            get
            {
                return _activeCallId;
            }
        }

        private clr_DeviceInfoExtra _extra;
        public clr_DeviceInfoExtra Extra
        {
            get
            {
                return _extra;
            }
        }
    }

    // QueryDeviceResp
    public class QueryDeviceRespEventArgs : CteDeviceIdEventArgs
    {
        /// <summary>
        /// The device details reached through this response. They are built once in the constructor
        /// below.
        /// </summary>
        private clr_DeviceInfo _deviceInfo;
        public clr_DeviceInfo DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
        }

        /// <summary>
        /// The device id is stored by the base chain, and the sDeviceInfo is converted into a
        /// clr_DeviceInfo right after that.
        /// </summary>
        public QueryDeviceRespEventArgs(uint transaction_id, ushort ret_code,
            ushort device_id, sDeviceInfo device_info)
            : base(transaction_id, ret_code, device_id)
        {
            // Convert sDeviceInfo to clr_DeviceInfo
            _deviceInfo = new clr_DeviceInfo(device_info);
        }
    }

    //  Ksu Strings
    public class clr_KsuStrings
    {
        /// <summary>
        /// Stores seven string members of the sKsuStrings. The members are kept as separate strings
        /// and are not joined or parsed.
        /// </summary>
        public clr_KsuStrings(sKsuStrings strings)
        {
            _id = strings.id;
            _version = strings.version;
            _variant = strings.variant;
            _hardwareType = strings.hardwareType;
            _marketProfile = strings.marketProfile;
            _label = strings.label;
            _hardwareID = strings.hardwareID;
        }

        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }
        }

        private string _version;
        public string Version
        {
            get
            {
                return _version;
            }
        }

        private string _variant;
        public string Variant
        {
            get
            {
                return _variant;
            }
        }

        private string _hardwareType;
        public string HardwareType
        {
            get
            {
                return _hardwareType;
            }
        }

        private string _marketProfile;
        public string MarketProfile
        {
            get
            {
                return _marketProfile;
            }
        }

        private string _label;
        public string Label
        {
            get
            {
                return _label;
            }
        }

        private string _hardwareID;
        public string HardwareID
        {
            get
            {
                return _hardwareID;
            }
        }
    }


    // Switch Info
    public class clr_SwitchInfo
    {
        /// <summary>
        /// Stores the twelve numeric members of the sSwitchInfo at their source widths: bytes stay
        /// bytes and ushorts stay ushorts. It then wraps the nested strings block.
        /// </summary>
        public clr_SwitchInfo(sSwitchInfo switchInfo)
        {
            _switchType = switchInfo.switchType;
            _switchModel = switchInfo.switchModel;
            _softwareVersion = switchInfo.softwareVersion;
            _softwareVariation = switchInfo.softwareVariation;
            _softwareMarket = switchInfo.softwareMarket;
            _numLanguages = switchInfo.numLanguages;
            _dnLength = switchInfo.dnLength;
            _numTrunkLines = switchInfo.numTrunkLines;
            _firstTargetLine = switchInfo.firstTargetLine;
            _numTargetLines = switchInfo.numTargetLines;
            _numHuntGroups = switchInfo.numHuntGroups;
            _maxNumberAnswerKeysPerSet = switchInfo.maxNumberAnswerKeysPerSet;
            // The nested block is converted last into a clr_KsuStrings, so the String property
            // never exposes the raw struct.
            _string = new clr_KsuStrings(switchInfo.strings);
        }

        private byte _switchType;
        public byte SwitchType
        {
            get
            {
                return _switchType;
            }
        }

        private byte _switchModel;
        public byte SwitchModel
        {
            get
            {
                return _switchModel;
            }
        }

        private byte _softwareVersion;
        public byte SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
        }

        private byte _softwareVariation;
        public byte SoftwareVariation
        {
            get
            {
                return _softwareVariation;
            }
        }

        private byte _softwareMarket;
        public byte SoftwareMarket
        {
            get
            {
                return _softwareMarket;
            }
        }

        private byte _numLanguages;
        public byte NumLanguages
        {
            get
            {
                return _numLanguages;
            }
        }

        private ushort _dnLength;
        public ushort DnLength
        {
            get
            {
                return _dnLength;
            }
        }

        private ushort _numTrunkLines;
        public ushort NumTrunkLines
        {
            get
            {
                return _numTrunkLines;
            }
        }

        private ushort _firstTargetLine;
        public ushort FirstTargetLine
        {
            get
            {
                return _firstTargetLine;
            }
        }

        private ushort _numTargetLines;
        public ushort NumTargetLines
        {
            get
            {
                return _numTargetLines;
            }
        }

        private byte _numHuntGroups;
        public byte NumHuntGroups
        {
            get
            {
                return _numHuntGroups;
            }
        }

        private byte _maxNumberAnswerKeysPerSet;
        public byte MaxNumberAnswerKeysPerSet
        {
            get
            {
                return _maxNumberAnswerKeysPerSet;
            }
        }

        /// <summary>
        /// Inside this class the name String refers to this property, so String.Format would not
        /// reach System.String here. Code added to this class should use the string keyword for
        /// those members.
        /// </summary>
        private clr_KsuStrings _string;
        public clr_KsuStrings String
        {
            get
            {
                return _string;
            }
        }
    }

    // Query Switch Info Resp
    public class QuerySwitchInfoRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// The switch details. Like the other query wrappers, they are fully converted in the
        /// constructor.
        /// </summary>
        private clr_SwitchInfo _switchInfo;
        public clr_SwitchInfo SwitchInfo
        {
            get
            {
                return _switchInfo;
            }
        }

        public QuerySwitchInfoRespEventArgs(uint transaction_id, ushort ret_code,
            sSwitchInfo switch_info)
            : base(transaction_id, ret_code)
        {
            // This response has no device id. Only the transaction id and return code come from
            // the base.
            _switchInfo = new clr_SwitchInfo(switch_info);
        }
    }

    // Voice Path Status
    public class clr_VoicePathStatus
    {
        /// <summary>
        /// Stores four members of the sVoicePathStatus. Two of them are bools and two are raw
        /// bytes.
        /// </summary>
        public clr_VoicePathStatus(sVoicePathStatus status)
        {
            _hookSwitch = status.hookSwitch;
            _handsfree = status.handsfree;
            _headsetIn = status.headsetIn;
            _voicePath = status.voicePath;
        }

        private bool _hookSwitch;
        public bool HookSwitch
        {
            // The one-byte marshalling rule applies to HookSwitch and to HeadsetIn below.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _hookSwitch;
            }
        }

        /// <summary>
        /// A byte, not a bool. It is passed through without interpretation, as is VoicePath.
        /// </summary>
        private byte _handsfree;
        public byte Handsfree
        {
            get
            {
                return _handsfree;
            }
        }

        private bool _headsetIn;
        public bool HeadsetIn
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _headsetIn;
            }
        }

        private byte _voicePath;
        public byte VoicePath
        {
            get
            {
                return _voicePath;
            }
        }
    }

    // Query Voice Path Resp
    public class QueryVoicePathRespEventArgs : CteDeviceIdEventArgs
    {
        /// <summary>
        /// The converted status. It is built from the sVoicePathStatus in the constructor after the
        /// base ids are set.
        /// </summary>
        private clr_VoicePathStatus _status;
        public clr_VoicePathStatus Status
        {
            get
            {
                return _status;
            }
        }

        public QueryVoicePathRespEventArgs(uint transaction_id, ushort ret_code, ushort device_id, sVoicePathStatus status)
            : base(transaction_id, ret_code, device_id)
        {
            // Convert sVoicePathStatus to clr_VoicePathStatus
            _status = new clr_VoicePathStatus(status);
        }
    }

    //
    // Abbrev - CPea (Call Progress Event Args)
    //
    // EventArgs that come in on Cte 'CP_' indications (aka 'unsolicited responses' or 'ureqs')
    // This base class knows how to do the 'To String' for those commands that just send a DeviceID
    public class CteCallProgressEventArgsBase : EventArgs
    {
        /// <summary>
        /// Root of the call-progress hierarchy. It carries no transaction id or return code, and it
        /// is unrelated to CteDeviceIdEventArgs even though both expose a ushort DeviceId.
        /// </summary>
        private ushort _deviceId;
        public ushort DeviceId
        {
            get { return _deviceId; }
        }

        /// <summary>
        /// The first piece of the text that every derived ToString builds on. For example, device
        /// id 7 gives "DeviceID: 7".
        /// </summary>
        public override string ToString()
        {
            return String.Format("DeviceID: {0}", DeviceId);
        }

        public CteCallProgressEventArgsBase(ushort device_id)
        {
            _deviceId = device_id;
        }
    }

    // This base class knows how to do the 'To String' for those commands that just send a DeviceID and CallID
    public class CteCPCallIdEventArgs : CteCallProgressEventArgsBase
    {
        private ushort _callId;
        public ushort CallId
        {
            get { return _callId; }
        }

        /// <summary>
        /// Appends the call id to the base text. Device 7 with call 3 gives "DeviceID: 7, CallID:
        /// 3".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + String.Format(", CallID: {0}", CallId);
        }

        public CteCPCallIdEventArgs(ushort device_id, ushort call_id)
            : base(device_id)
        {
            _callId = call_id;
        }
    }

    // This base class knows how to do the 'To String' for those commands that send a DeviceID, CallID, CallID2, Reason, etc
    public class CteCPTwoCallIdEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// A second call id, held alongside CallId. Nothing here relates the two values.
        /// </summary>
        private ushort _callId2;
        public ushort CallId2
        {
            get { return _callId2; }
        }

        /// <summary>
        /// Extends the call-id text. For example, arguments (4, 9, 10) give "DeviceID: 4, CallID:
        /// 9, CallId2: 10".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + String.Format(", CallId2: {0}", CallId2);
        }

        public CteCPTwoCallIdEventArgs(ushort device_id, ushort call_id, ushort call_id2)
            : base(device_id, call_id)
        {
            _callId2 = call_id2;
        }
    }

    // This base class knows how to do the 'To String' for those commands that send a DeviceID, CallID, Reason, etc
    public class CteCPReasonEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// Raw ushort reason. CPRejectEventArgs, CPCallForwardEventArgs and the
        /// call-info-with-reason types build on this class.
        /// </summary>
        private ushort _reason;
        public ushort Reason
        {
            get { return _reason; }
        }

        public override string ToString()
        {
            // Appends the reason after the call id. For example, (5, 12, 3) gives "DeviceID: 5,
            // CallID: 12, Reason: 3".
            return base.ToString() + String.Format(", Reason: {0}", Reason);
        }

        public CteCPReasonEventArgs(ushort device_id, ushort call_id, ushort reason)
            : base(device_id, call_id)
        {
            _reason = reason;
        }
    }

    // This base class knows how to do the 'To String' for those commands that send a DeviceID, CallID, Reason, CallDN, etc
    public class CteCPReasonAndCallDnEventArgs : CteCPReasonEventArgs
    {
        private string _callDn;
        public string CallDn
        {
            get { return _callDn; }
        }

        /// <summary>
        /// Appends the dn last. A null CallDn is formatted as empty text, so (5, 12, 3, null) gives
        /// "DeviceID: 5, CallID: 12, Reason: 3, CallDn: ".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + String.Format(", CallDn: {0}", CallDn);
        }

        public CteCPReasonAndCallDnEventArgs(ushort device_id, ushort call_id, ushort reason, string callDn)
            : base(device_id, call_id, reason)
        {
            _callDn = callDn;
        }
    }

    // Mute Status
    // Mute Status uses DEVICE_ID and a mu_on/mu_off/error variable on it
    public class CPMuteStatusEventArgs : CteCallProgressEventArgsBase
    {
        /// <summary>
        /// The only state kept is whether the status equalled MU_ON. Every other incoming value
        /// reads as not muted.
        /// </summary>
        private bool _muted;
        public bool Muted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _muted;
            }
        }

        // short operator reflects up from DLL
        public CPMuteStatusEventArgs(ushort device_id, short muteStatus)
            : base(device_id)
        {
            // Verify that mute status is only either MU_OFF or MU_ON (once,an error #defined as '-1' was also passed up)
            _muted = (MuteStatus.MU_ON == muteStatus) ? true : false;
            // The assert runs after _muted is assigned, so the stored value is the same whether or
            // not the check fails. For example, muteStatus -1 gives Muted false and, in a DEBUG
            // build, a failed assertion. Debug.Assert calls are omitted when DEBUG is not defined.
            Debug.Assert((MuteStatus.MU_ON == muteStatus) || (MuteStatus.MU_OFF == muteStatus), "C3378");
        }
    }

    // Digit Event Args uses DEVICE_ID, digit_direction, digit_count, and digit_value
    public class CPDigitEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// Direction, count and digit are stored as given. This class does not override ToString,
        /// so its text shows only the device and call ids.
        /// </summary>
        private byte _digitDirection;
        public byte DigitDirection
        {
            get
            {
                return _digitDirection;
            }
        }

        private byte _digitCount;
        public byte DigitCount
        {
            get
            {
                return _digitCount;
            }
        }

        /// <summary>
        /// Signed, unlike the two byte fields above. The value is not checked against any range.
        /// </summary>
        private sbyte _digit;
        public sbyte Digit
        {
            get
            {
                return _digit;
            }
        }

        public CPDigitEventArgs(ushort device_id, ushort call_id, byte digitDirection, byte digitCount, sbyte digit)
            : base(device_id, call_id)
        {
            this._digitDirection = digitDirection;
            this._digitCount = digitCount;
            this._digit = digit;
        }
    }


    // Used for UREQ CP_PASSWORD
    public class CPPasswordEventArgs : CteCallProgressEventArgsBase
    {
        /// <summary>
        /// Both values are raw ushorts. The inherited ToString prints only the device id.
        /// </summary>
        private ushort _validity;
        public ushort Validity
        {
            get
            {
                return _validity;
            }
        }

        private ushort _passwordIndex;
        public ushort PasswordIndex
        {
            get
            {
                return _passwordIndex;
            }
        }

        public CPPasswordEventArgs(ushort device_id, ushort validity, ushort passwordIndex)
            : base(device_id)
        {
            _validity = validity;
            _passwordIndex = passwordIndex;
        }
    }

    // CP_DNIS_INFO
    public class CPDnisInfoEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// The digits string is stored as given. ToString is inherited, so it is not part of the
        /// text.
        /// </summary>
        private string _dnisDigits;
        public string DnisDigits
        {
            get
            {
                return _dnisDigits;
            }
        }

        public CPDnisInfoEventArgs(ushort device_id, ushort call_id, string dnisDigits)
            : base(device_id, call_id)
        {
            _dnisDigits = dnisDigits;
        }
    }

    // CP_REJECT
    public class CPRejectEventArgs : CteCPReasonEventArgs
    {
        private string _rejectingDn;
        public string RejectingDn
        {
            get { return _rejectingDn; }
        }

        /// <summary>
        /// Builds on the reason text. For example, (5, 12, 3, "2201") gives "DeviceID: 5, CallID:
        /// 12, Reason: 3, RejectingDn: 2201".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + String.Format(", RejectingDn: {0}", RejectingDn);
        }

        public CPRejectEventArgs(ushort device_id, ushort call_id, ushort reason, string rejectingDn)
            : base(device_id, call_id, reason)
        {
            _rejectingDn = rejectingDn;
        }
    }

    // CP_CALL_FORWARD
    public class CPCallForwardEventArgs : CteCPReasonEventArgs
    {
        /// <summary>
        /// This class does not override ToString, so its text ends at Reason and does not include
        /// DestDn.
        /// </summary>
        private string _destDn;
        public string DestDn
        {
            get
            {
                return _destDn;
            }
        }

        public CPCallForwardEventArgs(ushort device_id, ushort call_id, ushort reason, string destDn)
            : base(device_id, call_id, reason)
        {
            _destDn = destDn;
        }
    }

    // CP_CALL_INFO
    public class CPCallInfoEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// Holds the same clr_QueryCall type as QueryCallRespEventArgs, but it is reached through
        /// the call-progress hierarchy, without a transaction id.
        /// </summary>
        private clr_QueryCall _queryCall;
        public clr_QueryCall QueryCall
        {
            get
            {
                return _queryCall;
            }
        }

        public CPCallInfoEventArgs(ushort device_id, ushort call_id, sQueryCall queryCall)
            : base(device_id, call_id)
        {
            _queryCall = new clr_QueryCall(queryCall);
        }
    }

    // Call Info
    public class clr_CallInfo
    {
        /// <summary>
        /// A smaller call summary than clr_QueryCall. It holds one device id, a call kind wrapper
        /// and one dn string.
        /// </summary>
        public clr_CallInfo(sCallInfo callInfo)
        {
            _origDeviceId = callInfo.origDeviceId;
            // The call kind is converted with the same clr_CallKind wrapper that clr_QueryCall
            // uses, so both expose the same getters.
            _callKind = new clr_CallKind(callInfo.callKind);
            _callDn = callInfo.callDn;
        }

        private ushort _origDeviceId;
        public ushort OrigDeviceId
        {
            get
            {
                return _origDeviceId;
            }
        }

        private clr_CallKind _callKind;
        public clr_CallKind CallKind
        {
            get
            {
                return _callKind;
            }
        }

        private string _callDn;
        public string CallDn
        {
            get
            {
                return _callDn;
            }
        }

    }

    //  Basic Call Info
    public class CteCPCallInfoEventArgs : CteCPCallIdEventArgs
    {
        /// <summary>
        /// Distinct from CPCallInfoEventArgs: this one carries the short clr_CallInfo, while the
        /// other carries the full clr_QueryCall.
        /// </summary>
        private clr_CallInfo _callInfo;
        public clr_CallInfo CallInfo
        {
            get
            {
                return _callInfo;
            }
        }

        public CteCPCallInfoEventArgs(ushort device_id, ushort call_id, sCallInfo callInfo)
            : base(device_id, call_id)
        {
            _callInfo = new clr_CallInfo(callInfo);
        }
    }

    // Basic Call Info With Reason
    public class CteCPReasonAndCallInfoEventArgs : CteCPReasonEventArgs
    {
        /// <summary>
        /// The same wrapper as in CteCteCPCallInfoEventArgs is not shared; this copy sits in the
        /// reason branch, so Reason appears in ToString while the call info does not.
        /// </summary>
        private clr_CallInfo _callInfo;
        public clr_CallInfo CallInfo
        {
            get
            {
                return _callInfo;
            }
        }

        /// <summary>
        /// Chains device, call and reason to CteCPReasonEventArgs before converting callInfo, so
        /// CPOfferedEventArgs gets both through this constructor.
        /// </summary>
        public CteCPReasonAndCallInfoEventArgs(ushort device_id, ushort call_id, ushort reason, sCallInfo callInfo)
            : base(device_id, call_id, reason)
        {
            // Convert sCallInfo to clr_CallInfo
            _callInfo = new clr_CallInfo(callInfo);
        }
    }

    // CP_OFFERED
    public class CPOfferedEventArgs : CteCPReasonAndCallInfoEventArgs
    {
        /// <summary>
        /// The three ushorts that CPOfferedEventArgs adds to the reason and call info. None of them
        /// appear in its inherited ToString text.
        /// </summary>
        private ushort _prevDeviceId;
        public ushort PrevDeviceId
        {
            get
            {
                return _prevDeviceId;
            }
        }
  
        private ushort _externalLine;
        public ushort ExternalLine
        {
            get
            {
                return _externalLine;
            }
        }

        private ushort _internalLine;
        public ushort InternalLine
        {
            get
            {
                return _internalLine;
            }
        }

        /// <summary>
        /// The base chain stores the ids, then the reason, then the converted call info. The three
        /// extra values are set last.
        /// </summary>
        public CPOfferedEventArgs(ushort device_id, ushort call_id, ushort reason, sCallInfo callInfo, ushort prevDeviceId, ushort externalLine, ushort internalLine)
            : base(device_id, call_id, reason, callInfo)
        {
            _prevDeviceId = prevDeviceId;
            _externalLine = externalLine;
            _internalLine = internalLine;
        }
    }

    ////////////////////////////////////////////////////////////////////////////////
    // Device EventArgs

    public class CteDeviceEventArgsBase : EventArgs
    {
        /// <summary>
        /// Third root, for device notifications. It has no ToString override and no transaction id.
        /// </summary>
        private ushort _deviceId;
        public ushort DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        public CteDeviceEventArgsBase(ushort device_id)
        {
            _deviceId = device_id;
        }
    }

    // Device ID and DN
    public class CteDevDnEventArgs : CteDeviceEventArgsBase
    {
        /// <summary>
        /// The dn string is stored as given and may be null.
        /// </summary>
        private string _dn;
        public string Dn
        {
            get { return _dn; }
        }

        public CteDevDnEventArgs(ushort device_id, string dn)
            : base(device_id)
        {
            _dn = dn;
        }
    }

    // Device State
    public class CteDevStateEventArgs : CteDeviceEventArgsBase
    {
        /// <summary>
        /// Raw ushort state. It is not related in type to the ushort State in clr_CallState.
        /// </summary>
        private ushort _state;
        public ushort State
        {
            get
            {
                return _state;
            }
        }

        public CteDevStateEventArgs(ushort device_id, ushort state)
            : base(device_id)
        {
            _state = state;
        }
    }


    // Client list info
    public class ClientListInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Derives straight from EventArgs. Each instance holds one chunk of list text together
        /// with a count of packets left, and nothing here gathers chunks together.
        /// </summary>
        private ushort _dataId;
        public ushort DataId
        {
            get
            {
                return _dataId;
            }
        }

        private ushort _packetsLeft;
        public ushort PacketsLeft
        {
            get
            {
                return _packetsLeft;
            }
        }

        private string _listInfo;
        public string ListInfo
        {
            get
            {
                return _listInfo;
            }
        }

        public ClientListInfoEventArgs(ushort data_id, ushort packets_left, string list_info)
        {
            _dataId = data_id;
            _packetsLeft = packets_left;
            _listInfo = list_info;
        }
    }  

    // Shutdown
    public class CteShutdownEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as a ushort and widened to int by the getter, so Reason always lies between 0 and
        /// 65535 and is never negative.
        /// </summary>
        private ushort _reason;
        public int Reason
        {
            get
            {
                return (int)_reason;
            }
        }

        public CteShutdownEventArgs(ushort reason)
        {
            _reason = reason;
        }
    }

    // Acquire Keycode
    public class AcquireKeycodeRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Count reported by the response. It is passed through unchanged as a uint.
        /// </summary>
        private uint _numAcquired;
        public uint NumAcquired
        {
            get
            {
                return _numAcquired;
            }
        }

        public AcquireKeycodeRespEventArgs(uint transaction_id, ushort ret_code, uint num_acquired)
            : base(transaction_id, ret_code)
        {
            _numAcquired = num_acquired;
        }
    }

    // Release Keycode
    public class ReleaseKeycodeRespEventArgs : CteTelephonyEventArgsBase
    {
        /// <summary>
        /// Mirrors AcquireKeycodeRespEventArgs but for the released count. It shares the same base
        /// fields.
        /// </summary>
        private uint _numReleased;
        public uint NumReleased
        {
            get
            {
                return _numReleased;
            }
        }

        public ReleaseKeycodeRespEventArgs(uint transaction_id, ushort ret_code, uint num_released)
            : base(transaction_id, ret_code)
        {
            _numReleased = num_released;
        }
    }

    // Keycode Changed
    public class KeycodeUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Derives straight from EventArgs, with no transaction id. Both values are uints passed
        /// through as given.
        /// </summary>
        private uint _keycode;
        public uint Keycode
        {
            get
            {
                return _keycode;
            }
        }

        private uint _numSeats;
        public uint NumSeats
        {
            get
            {
                return _numSeats;
            }
        }

        public KeycodeUpdateEventArgs(uint keycode, uint num_seats)
        {
            _keycode = keycode;
            _numSeats = num_seats;
        }
    }
}
