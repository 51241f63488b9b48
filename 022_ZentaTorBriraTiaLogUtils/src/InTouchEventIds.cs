namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// Values are grouped by thousands per area; they must stay below 10000 so the trace and
    /// critical offsets do not overlap.
    /// </summary>
    public enum InTouchEventIdOperation
    {
        Unspecified = 1,//Event passing

        Initialize = 1000,//Initialization and uninitialization of components
        Uninitialize = 1001,

        Saving = 2000,//Information about changing files
        Loading = 2001,

        ThirdParty = 3000,//Information about messages sent and received to/from 3'rd party
        ThirdPartyOutput = 3100,
        ThirdPartyInput = 3101,

        UnexpectedException = 4000
    }

    public class InTouchEventIds
    {
        public static int NormalEventId(InTouchEventIdOperation AOperation)
        {
            return (int)AOperation;
        }

        /// <summary>
        /// E.g. Loading (2001) becomes 12001.
        /// </summary>
        public static int TraceEventId(InTouchEventIdOperation AOperation)
        {
            return (int)AOperation + 10000;
        }

        /// <summary>
        /// E.g. UnexpectedException (4000) becomes 64000; this stays within the 65535 limit of
        /// event ids only while operations stay below 5536.
        /// </summary>
        public static int CriticalEventId(InTouchEventIdOperation AOperation)
        {
            return (int)AOperation + 60000;
        }
    }
}
