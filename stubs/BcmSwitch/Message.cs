// Stands in for the data the native CTE client library hands up from the BCM phone switch: request replies
// and the unsolicited call-progress and device indications, with the native return codes and reasons.
namespace BcmSwitch
{
    /// <summary>What a message reports: a reply to a request, or an indication.</summary>
    public enum Kind { Reply, Originated, Offered, Connected, Disconnect, Hold, Unhold, TransferImmed, CallForward, FarEndStatus, DoNotDisturb, ForwardOn, ForwardOff, Shutdown }

    /// <summary>The request a reply answers.</summary>
    public enum Request { Acquire, Release, MonitorDeviceBegin, MonitorDeviceEnd, MakeCall, AnswerCall, DisconnectCall, HoldCall, UnholdCall, RedirectCall, TransferCall, JoinCalls, SetDoNotDisturb, EnableCallForward, DisableCallForward, QueryCall, QueryDevice, QuerySwitchInfo, QueryDeviceList }

    /// <summary>Return codes of the client library (same numbers as the wrapper's error enum).</summary>
    public static class Code
    {
        public const ushort OKAY = 0, NOT_REGISTERED = 6, NOT_ACQUIRED = 5, ALREADY_ACQUIRED = 10, INVALID_DEVID = 14, INVALID_CALLID = 15,
            NOT_MONITORED = 18, ALREADY_MONITORED = 19, OWN_DN = 35, BAD_CALLID_STATE = 39, ALREADY_ANSWERED = 41, HOLD_FAILED = 46,
            UNHOLD_FAILED = 47, BAD_DN = 53, NOT_FORWARDED = 61, cte_NOT_READY = 85, DEST_BUSY = 112, SAME_CALLID = 138, SERVER_NOT_FOUND = 224;
    }

    /// <summary>Reasons carried by call-progress indications.</summary>
    public static class Reason
    {
        public const ushort NORMAL = 0, TALK = 1, BUSY = 2, DND = 3, FORWARD = 4, TRANSFER = 5, REDIRECT = 6, FAR_END = 7;
    }

    /// <summary>Call states reported by a call query (high byte).</summary>
    public static class CallState
    {
        public const ushort Offered = 0x200, Originating = 0x300, Alerting = 0x400, Connected = 0x500;
    }

    /// <summary>Hold types of a call.</summary>
    public static class HoldType
    {
        public const ushort NotHeld = 0, Held = 1, Waiting = 2;
    }

    /// <summary>A call as seen from one device (one leg).</summary>
    public sealed class CallView
    {
        public ushort CallId, MyDeviceId, FarDeviceId, State, HoldType;
        public string MyDn, MyName, FarDn, FarName, FarCallDn;
        public bool Internal, Inbound;
    }

    /// <summary>A device as a device query reports it.</summary>
    public sealed class DeviceView
    {
        public ushort DeviceId, ActiveCallId;
        public string Dn, Name;
        public bool Dnd;
    }

    /// <summary>One reply or indication, delivered on the session's own thread.</summary>
    public sealed class Message
    {
        public Kind Kind;
        public Request Request;
        public uint TransactionId;
        public ushort Code, DeviceId, CallId, CallId2, Reason, State;
        public string Dn;
        public CallView Call;
        public DeviceView Device;
        public ushort DnLength;
        public string[] DeviceList;
    }
}
