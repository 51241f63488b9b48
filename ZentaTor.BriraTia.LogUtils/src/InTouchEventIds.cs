/*
 * Maps logging operations to Windows event ids. Each operation has a base code grouped by
 * thousands, and InTouchEventIds shifts that code into a separate range for normal, trace and
 * critical entries.
 */
namespace ZentaTor.BriraTia.LogUtils
{
    public enum InTouchEventIdOperation
    {
        /// <summary>
        /// Unspecified is 1 rather than 0, so every operation, including the unspecified one, maps
        /// to a nonzero event id.
        /// </summary>
        Unspecified = 1,//Event passing

        Initialize = 1000,//Initialization and uninitialization of components
        Uninitialize = 1001,

        Saving = 2000,//Information about changing files
        Loading = 2001,

        ThirdParty = 3000,//Information about messages sent and received to/from 3'rd party
        ThirdPartyOutput = 3100,
        ThirdPartyInput = 3101,

        UnexpectedException = 4000,

        // Other names the parts use for these operations.
        None = Unspecified, ieIdOeprationNone = Unspecified, Other = Unspecified, General = Unspecified, Unclassified = Unspecified,
        /// <summary>
        /// These names, and those on the line above, are aliases equal to one of the base codes, so
        /// many names share one event id, and the id alone does not tell which alias was logged.
        /// </summary>
        GenData = Unspecified, Dev = Unspecified, Statistics = Unspecified, SystemInformation = Unspecified, Updated = Unspecified,
        OperationInformation = Unspecified, LogApplicationEvent = Unspecified, PhoneStarOperation = Unspecified, Add = Unspecified,
        Delete = Unspecified, StateMachineStateChanged = Unspecified, Operation_Presenting_Configuration = Unspecified,
        Operation_Presenting_ControlBarDisplay = Unspecified, PresentContactCard = Unspecified, FeatureCall = Unspecified,
        StartDialing = Unspecified, CallMissed = Unspecified, LACTE = Unspecified, TAPI_Settings = Unspecified,
        Location_Not_Set = Unspecified, Canonise_Failed = Unspecified, TAPI_Not_Configured = Unspecified,
        Initialization = Initialize, Startup = Initialize, StartUp = Initialize, StartServiceOperation = Initialize,
        InitialisationIssue = Initialize, ApplicationMisconfigured = Initialize,
        Uninitialise = Uninitialize, Dispose = Uninitialize, ContactProviderUninitialization = Uninitialize,
        SaveContactsCache = Saving, LoadContactsCache = Loading, CacheNotFound = Loading,
        Connect = ThirdParty, OUTLOOK_CONTACT_PROVIDER = ThirdParty, JabberUnreachable = ThirdParty, OutlookRelatedProblem = ThirdParty,
        LANCTEDialRequest = ThirdPartyOutput, GetProperties = ThirdPartyInput, MonitorAssociation3101 = ThirdPartyInput,
        LANCTEProcessCallEventFailed = ThirdPartyInput, MonitorAssociation4000 = UnexpectedException,
        UnhandledProgramError = UnexpectedException, UnknownError = UnexpectedException, ExceptionError = UnexpectedException,
        ExceptionHandling = UnexpectedException, INTOUCH_EXCEPTIONAL = UnexpectedException, UIException = UnexpectedException,
        ApplicationErrors = UnexpectedException, Error = UnexpectedException, Error2 = UnexpectedException,
        Failure = UnexpectedException, ThreadError = UnexpectedException, OperationError = UnexpectedException,
        StandardOperation = Unspecified
    }

    public class InTouchEventIds
    {
        /// <summary>
        /// Normal ids are the raw codes, from 1 to 4000.
        /// </summary>
        public static int NormalEventId(InTouchEventIdOperation AOperation)
        {
            return (int)AOperation;
        }

        public static int TraceEventId(InTouchEventIdOperation AOperation)
        {
            // Trace ids add 10000, so Loading (2001) becomes 12001, and the normal, trace and
            // critical ranges never overlap.
            return (int)AOperation + 10000;
        }

        public static int CriticalEventId(InTouchEventIdOperation AOperation)
        {
            // Critical ids add 60000, so UnexpectedException becomes 64000, which stays within the
            // 0 to 65535 range that EventLog.WriteEntry accepts.
            return (int)AOperation + 60000;
        }
    }
}
