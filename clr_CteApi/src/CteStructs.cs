/*
 * Plain value types that hold call, device, switch and voice-path data, plus the constants the
 * code compares against. Several nest: sQueryCall holds two sCallEnd values with an sCallKind and
 * an sCallState, sCallInfo reuses sCallKind, sDeviceInfo embeds sDeviceInfoExtra and sSwitchInfo
 * embeds sKsuStrings. Because they are structs, they are copied on assignment, so writing a nested
 * field through a copy leaves the source unchanged. In a default instance every string is null and
 * every number is zero.
 */
namespace clr_CteApi
{
    // The structs the CTE client library fills in; the clr_* classes wrap them.

    public struct sCallEnd
    {
        public ushort deviceId;
        public string dn;
        public string name;
        public string callDn;
    }

    public struct sCallKind
    {
        public bool isInternal;
        public bool inbound;
        public byte longDistance;
        public byte callType;
        public byte trunkTypeInfo;
        public byte dnAbsentInfo;
        public byte nameAbsentInfo;
        public bool privacy;
    }

    public struct sCallState
    {
        public ushort state;
        public ushort holdType;
        public ushort confType;
        public byte pageType;
        public byte pageZone;
        public ushort otherConfCallId;
    }

    /// <summary>
    /// myEnd and farEnd share the sCallEnd layout. Copying an sQueryCall copies both ends and the
    /// nested kind and state along with it, so changes to a copy never reach the source value.
    /// </summary>
    public struct sQueryCall
    {
        public sCallEnd myEnd;
        public sCallEnd farEnd;
        public string callbackDn;
        public sCallKind callKind;
        public sCallState callState;
        public ushort prevDeviceId;
        public string dnisDigits;
    }

    public struct sCallInfo
    {
        public ushort origDeviceId;
        public sCallKind callKind;
        public string callDn;
    }

    public struct sDeviceInfoExtra
    {
        public byte numberOfIntercomButtons;
        public byte numberOfAddOns;
        public bool hasHandfree;
        public bool statusDND;
    }

    public struct sDeviceInfo
    {
        public string featureCode;
        public ushort language;
        public ushort displayRows;
        public ushort displayColumns;
        public ushort softkeyRows;
        public ushort softkeyColumns;
        public string type;
        public string dn;
        public string name;
        public ushort activeCallId;
        public sDeviceInfoExtra extra;
    }

    public struct sKsuStrings
    {
        public string id;
        public string version;
        public string variant;
        public string hardwareType;
        public string marketProfile;
        public string label;
        public string hardwareID;
    }

    public struct sSwitchInfo
    {
        public byte switchType;
        public byte switchModel;
        public byte softwareVersion;
        public byte softwareVariation;
        public byte softwareMarket;
        public byte numLanguages;
        public ushort dnLength;
        public ushort numTrunkLines;
        public ushort firstTargetLine;
        public ushort numTargetLines;
        public byte numHuntGroups;
        public byte maxNumberAnswerKeysPerSet;
        public sKsuStrings strings;
    }

    public struct sVoicePathStatus
    {
        public bool hookSwitch;
        public byte handsfree;
        public bool headsetIn;
        public byte voicePath;
    }

    /// <summary>Reasons of the call-progress indications that the code tests.</summary>
    public enum CteReasons : ushort
    {
        /// <summary>
        /// The enum is backed by ushort, so a value converts to and from the ushort fields such as
        /// state without losing anything.
        /// </summary>
        TALK = 1,
        BUSY = 2,
        REASON_DND = 3
    }

    public static class NilConstant
    {
        /// <summary>
        /// 0xFFFF is ushort.MaxValue, the top of the range of the ushort call-id fields such as
        /// activeCallId and otherConfCallId.
        /// </summary>
        public const ushort CallId = 0xFFFF;
    }

    public static class MuteStatus
    {
        public const short MU_OFF = 0;
        public const short MU_ON = 1;
    }
}
