/*
 * Turns clr_CteError return codes from the clr_CteApi namespace into text for display, either as
 * fixed English phrases or as text looked up in the current language. NonLocalizedCteErrorMessage
 * switches straight from a code to an English phrase and builds a hexadecimal fallback for any
 * code it does not list. LocalizedCteErrorMessage first asks the private
 * _ReturnCodeToLocalizationID for a resource key and swaps an empty key for a generic unknown-code
 * key. It then reads that key's text from ZentaTor.Localization.LanguageManager and picks a short
 * or long variant out of it. The class has no fields, so each method depends only on its argument
 * and, for the localized path, on the language manager, and the methods may be called in any
 * order.
 */
using System;
using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Error
{

    /// <summary>
    /// Holds only static methods and no fields, so creating an instance adds nothing to what the
    /// static calls already offer.
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// Maps a return code to the key under which its localized text is stored. For almost every
        /// listed code the key is the enum member name written out as a string, so CteError_TIMEOUT
        /// gives "CteError_TIMEOUT"; the few codes that share or rename a key are noted at their
        /// cases. Codes with no case here get String.Empty, which LocalizedCteErrorMessage treats
        /// as unknown. This includes some codes that NonLocalizedCteErrorMessage does name, such as
        /// CteError_BAD_PARAMETER.
        /// </summary>
        static string _ReturnCodeToLocalizationID(clr_CteError AReturnCode)
        {
            // Assigned in every branch, default included, so it is always set when the method
            // returns.
            string AResourceKey;
            // Each case assigns the key and breaks; C# does not let one case fall into the next,
            // so every code reaches exactly one assignment.
            switch (AReturnCode)
            {
                // A code added to clr_CteError gets localized text only once a case is added here,
                // with a key that the language data also defines; until then it takes the
                // unknown-code path.
                case clr_CteError.CteError_OKAY: AResourceKey = "CteError_OKAY"; break;
                case clr_CteError.CteError_CTE_NOT_INSTALLED: AResourceKey = "CteError_CTE_NOT_INSTALLED"; break;
                case clr_CteError.CteError_NOT_SUPPORTED: AResourceKey = "CteError_NOT_SUPPORTED"; break;
                case clr_CteError.CteError_NOT_ACQUIRED: AResourceKey = "CteError_NOT_ACQUIRED"; break;
                case clr_CteError.CteError_NOT_REGISTERED: AResourceKey = "CteError_NOT_REGISTERED"; break;
                case clr_CteError.CteError_ALREADY_ACTIVE: AResourceKey = "CteError_ALREADY_ACTIVE"; break;
                case clr_CteError.CteError_COMMAND_FAILED: AResourceKey = "CteError_COMMAND_FAILED"; break;
                case clr_CteError.CteError_SESSION_SUSPENDED: AResourceKey = "CteError_SESSION_SUSPENDED"; break;
                case clr_CteError.CteError_SESSION_REJECTED: AResourceKey = "CteError_SESSION_REJECTED"; break;
                case clr_CteError.CteError_INVALID_DEVID: AResourceKey = "CteError_INVALID_DEVID"; break;
                case clr_CteError.CteError_INVALID_CALLID: AResourceKey = "CteError_INVALID_CALLID"; break;
                case clr_CteError.CteError_NO_MEMORY: AResourceKey = "CteError_NO_MEMORY"; break;
                case clr_CteError.CteError_NO_AVAIL_DEVID: AResourceKey = "CteError_NO_AVAIL_DEVID"; break;
                case clr_CteError.CteError_NOT_MONITORED: AResourceKey = "CteError_NOT_MONITORED"; break;
                case clr_CteError.CteError_DEVICE_NOT_RESPONDING: AResourceKey = "CteError_DEVICE_NOT_RESPONDING"; break;
                case clr_CteError.CteError_TOO_MANY_REGISTERED: AResourceKey = "CteError_TOO_MANY_REGISTERED"; break;
                case clr_CteError.CteError_NO_DIALPAD: AResourceKey = "CteError_NO_DIALPAD"; break;
                case clr_CteError.CteError_NO_DISPLAY_BUTTONS: AResourceKey = "CteError_NO_DISPLAY_BUTTONS"; break;
                case clr_CteError.CteError_SESSION_RELEASED: AResourceKey = "CteError_SESSION_RELEASED"; break;
                case clr_CteError.CteError_DEST_NOT_RESPONDING: AResourceKey = "CteError_DEST_NOT_RESPONDING"; break;
                case clr_CteError.CteError_MAKE_CALL_FAILED: AResourceKey = "CteError_MAKE_CALL_FAILED"; break;
                case clr_CteError.CteError_CALL_COLLISION: AResourceKey = "CteError_CALL_COLLISION"; break;
                case clr_CteError.CteError_OWN_DN: AResourceKey = "CteError_OWN_DN"; break;
                case clr_CteError.CteError_NO_LINES: AResourceKey = "CteError_NO_LINES"; break;
                case clr_CteError.CteError_LINE_ACTIVE_HERE: AResourceKey = "CteError_LINE_ACTIVE_HERE"; break;
                case clr_CteError.CteError_TOO_MANY_DIGITS: AResourceKey = "CteError_TOO_MANY_DIGITS"; break;
                case clr_CteError.CteError_BAD_CALLID_STATE: AResourceKey = "CteError_BAD_CALLID_STATE"; break;
                case clr_CteError.CteError_NO_CALL_APPEARANCE: AResourceKey = "CteError_NO_CALL_APPEARANCE"; break;
                case clr_CteError.CteError_ALREADY_ANSWERED: AResourceKey = "CteError_ALREADY_ANSWERED"; break;
                case clr_CteError.CteError_CONF_ALREADY_ACTIVE: AResourceKey = "CteError_CONF_ALREADY_ACTIVE"; break;
                case clr_CteError.CteError_CALL_PARKED: AResourceKey = "CteError_CALL_PARKED"; break;
                case clr_CteError.CteError_CONF_NOT_ALLOWED: AResourceKey = "CteError_CONF_NOT_ALLOWED"; break;
                case clr_CteError.CteError_CONF_FAILED: AResourceKey = "CteError_CONF_FAILED"; break;
                case clr_CteError.CteError_HOLD_FAILED: AResourceKey = "CteError_HOLD_FAILED"; break;
                case clr_CteError.CteError_UNHOLD_FAILED: AResourceKey = "CteError_UNHOLD_FAILED"; break;
                case clr_CteError.CteError_DISCONNECT_FAILED: AResourceKey = "CteError_DISCONNECT_FAILED"; break;
                case clr_CteError.CteError_SPLIT_FAILED: AResourceKey = "CteError_SPLIT_FAILED"; break;
                case clr_CteError.CteError_DIAL_FAILED: AResourceKey = "CteError_DIAL_FAILED"; break;
                case clr_CteError.CteError_CALL_NOT_EXTERNAL: AResourceKey = "CteError_CALL_NOT_EXTERNAL"; break;
                case clr_CteError.CteError_NO_LINE_APPEARANCE: AResourceKey = "CteError_NO_LINE_APPEARANCE"; break;
                case clr_CteError.CteError_BAD_DN: AResourceKey = "CteError_BAD_DN"; break;
                case clr_CteError.CteError_QUERY_FAILED: AResourceKey = "CteError_QUERY_FAILED"; break;
                case clr_CteError.CteError_FAR_END_HOLD: AResourceKey = "CteError_FAR_END_HOLD"; break;
                case clr_CteError.CteError_BAD_FEATURE_STATE: AResourceKey = "CteError_BAD_FEATURE_STATE"; break;
                case clr_CteError.CteError_NO_SYSTEM_SUPPORT: AResourceKey = "CteError_NO_SYSTEM_SUPPORT"; break;
                case clr_CteError.CteError_BAD_RINGAGAIN_OFFERID: AResourceKey = "CteError_BAD_RINGAGAIN_OFFERID"; break;
                case clr_CteError.CteError_NOT_FORWARDED: AResourceKey = "CteError_NOT_FORWARDED"; break;
                case clr_CteError.CteError_INCOMING_ONLY: AResourceKey = "CteError_INCOMING_ONLY"; break;
                case clr_CteError.CteError_NO_LINE_ACTIVE: AResourceKey = "CteError_NO_LINE_ACTIVE"; break;
                case clr_CteError.CteError_MUTE_NOT_ENABLED: AResourceKey = "CteError_MUTE_NOT_ENABLED"; break;
                case clr_CteError.CteError_NO_DISA_APPEARANCE: AResourceKey = "CteError_NO_DISA_APPEARANCE"; break;
                case clr_CteError.CteError_DISABLE_SET_FAILED: AResourceKey = "CteError_DISABLE_SET_FAILED"; break;
                case clr_CteError.CteError_ENABLE_SET_FAILED: AResourceKey = "CteError_ENABLE_SET_FAILED"; break;
                case clr_CteError.CteError_CALLS_DISALLOWED: AResourceKey = "CteError_CALLS_DISALLOWED"; break;
                case clr_CteError.CteError_NO_FREE_INTERCOMS: AResourceKey = "CteError_NO_FREE_INTERCOMS"; break;
                case clr_CteError.CteError_REQUEST_DENIED: AResourceKey = "CteError_REQUEST_DENIED"; break;
                case clr_CteError.CteError_NO_FREE_DN: AResourceKey = "CteError_NO_FREE_DN"; break;
                case clr_CteError.CteError_NO_ACTIVE_CALL: AResourceKey = "CteError_NO_ACTIVE_CALL"; break;
                case clr_CteError.CteError_NO_OVERRIDE: AResourceKey = "CteError_NO_OVERRIDE"; break;
                case clr_CteError.CteError_OVERRIDE_FAILED: AResourceKey = "CteError_OVERRIDE_FAILED"; break;
                case clr_CteError.CteError_OVERRIDE_ALREADY_SET: AResourceKey = "CteError_OVERRIDE_ALREADY_SET"; break;
                case clr_CteError.CteError_OVERRIDE_NO_CALLS: AResourceKey = "CteError_OVERRIDE_NO_CALLS"; break;
                case clr_CteError.CteError_OVERRIDE_NO_FREE_IC: AResourceKey = "CteError_OVERRIDE_NO_FREE_IC"; break;
                // The key keeps the member's lowercase "cte" exactly as spelled, so the language
                // entry has to be stored under that same spelling for this string to find it.
                case clr_CteError.CteError_cte_NOT_READY: AResourceKey = "CteError_cte_NOT_READY"; break;
                case clr_CteError.CteError_INVALID_SERVER_PASSWORD: AResourceKey = "CteError_INVALID_SERVER_PASSWORD"; break;
                case clr_CteError.CteError_NO_DISC_SUP_ON_LINES: AResourceKey = "CteError_NO_DISC_SUP_ON_LINES"; break;
                case clr_CteError.CteError_TIMEOUT: AResourceKey = "CteError_TIMEOUT"; break;
                case clr_CteError.CteError_QUEUE_FLUSHED: AResourceKey = "CteError_QUEUE_FLUSHED"; break;
                case clr_CteError.CteError_DND_TIMEOUT: AResourceKey = "CteError_DND_TIMEOUT"; break;
                case clr_CteError.CteError_CONNECT_FAILED: AResourceKey = "CteError_CONNECT_FAILED"; break;
                case clr_CteError.CteError_SESSION_NOT_SUPPORTED: AResourceKey = "CteError_SESSION_NOT_SUPPORTED"; break;
                case clr_CteError.CteError_CALL_PARK_DENIED: AResourceKey = "CteError_CALL_PARK_DENIED"; break;
                case clr_CteError.CteError_CALL_PARK_FULL: AResourceKey = "CteError_CALL_PARK_FULL"; break;
                case clr_CteError.CteError_NO_CALL_PARKED: AResourceKey = "CteError_NO_CALL_PARKED"; break;
                case clr_CteError.CteError_PAGE_DENIED: AResourceKey = "CteError_PAGE_DENIED"; break;
                case clr_CteError.CteError_PAGING_BUSY: AResourceKey = "CteError_PAGING_BUSY"; break;
                case clr_CteError.CteError_CALL_PICKUP_DENIED: AResourceKey = "CteError_CALL_PICKUP_DENIED"; break;
                case clr_CteError.CteError_CALL_CAMP_DENIED: AResourceKey = "CteError_CALL_CAMP_DENIED"; break;
                case clr_CteError.CteError_ALREADY_PARKED: AResourceKey = "CteError_ALREADY_PARKED"; break;
                case clr_CteError.CteError_BAD_PARK_CODE: AResourceKey = "CteError_BAD_PARK_CODE"; break;
                case clr_CteError.CteError_BAD_PARK_CODE_PREFIX: AResourceKey = "CteError_BAD_PARK_CODE_PREFIX"; break;
                case clr_CteError.CteError_DEST_BUSY: AResourceKey = "CteError_DEST_BUSY"; break;
                case clr_CteError.CteError_DEST_OUT_OF_SERVICE: AResourceKey = "CteError_DEST_OUT_OF_SERVICE"; break;
                case clr_CteError.CteError_MAX_CALLDATA: AResourceKey = "CteError_MAX_CALLDATA"; break;
                case clr_CteError.CteError_NO_CALLDATA: AResourceKey = "CteError_NO_CALLDATA"; break;
                case clr_CteError.CteError_SERVER_BUSY: AResourceKey = "CteError_SERVER_BUSY"; break;
                case clr_CteError.CteError_NO_CONFERENCE: AResourceKey = "CteError_NO_CONFERENCE"; break;
                case clr_CteError.CteError_CONF_FULL: AResourceKey = "CteError_CONF_FULL"; break;
                // As with the "cte" key above, the mixed-case "SAme" is carried into the key
                // unchanged, so the language entry must use the same spelling.
                case clr_CteError.CteError_SAme_CALLID: AResourceKey = "CteError_SAme_CALLID"; break;
                case clr_CteError.CteError_BOTH_CONF_CALLS: AResourceKey = "CteError_BOTH_CONF_CALLS"; break;
                case clr_CteError.CteError_ALREADY_LOGGED_IN: AResourceKey = "CteError_ALREADY_LOGGED_IN"; break;
                case clr_CteError.CteError_NOT_LOGGED_IN: AResourceKey = "CteError_NOT_LOGGED_IN"; break;
                case clr_CteError.CteError_SERVER_NOT_FOUND: AResourceKey = "CteError_SERVER_NOT_FOUND"; break;
                case clr_CteError.CteError_BAD_SERVER_CONNECTION: AResourceKey = "CteError_BAD_SERVER_CONNECTION"; break;
                case clr_CteError.CteError_RESPONSE_TIMEOUT: AResourceKey = "CteError_RESPONSE_TIMEOUT"; break;
                case clr_CteError.CteError_CLIENT_RESOURCE_ERROR: AResourceKey = "CteError_CLIENT_RESOURCE_ERROR"; break;
                case clr_CteError.CteError_CONNECTION_DISALLOWED_BY_USER: AResourceKey = "CteError_CONNECTION_DISALLOWED_BY_USER"; break;
                case clr_CteError.CteError_SHUTDOWN_PENDING: AResourceKey = "CteError_SHUTDOWN_PENDING"; break;
                case clr_CteError.CteError_NOT_FOUND: AResourceKey = "CteError_NOT_FOUND"; break;
                // This key does not follow the member name: CteError_NO_MORE_EVENTS is looked up
                // as "CteError_NO_EVENT", in line with the "No event" phrase in
                // NonLocalizedCteErrorMessage.
                case clr_CteError.CteError_NO_MORE_EVENTS: AResourceKey = "CteError_NO_EVENT"; break;
                case clr_CteError.CteError_NO_BUFFER_MEMORY: AResourceKey = "CteError_NO_BUFFER_MEMORY"; break;
                case clr_CteError.CteError_QUEUE_OVERFLOW: AResourceKey = "CteError_QUEUE_OVERFLOW"; break;
                case clr_CteError.CteError_NO_STATE_MEMORY: AResourceKey = "CteError_NO_STATE_MEMORY"; break;
                case clr_CteError.CteError_NO_HEAP_MEMORY: AResourceKey = "CteError_NO_HEAP_MEMORY"; break;
                case clr_CteError.CteError_PRIORITY_TOO_LOW: AResourceKey = "CteError_PRIORITY_TOO_LOW"; break;
                case clr_CteError.CteError_QUEUE_EMPTY: AResourceKey = "CteError_QUEUE_EMPTY"; break;
                case clr_CteError.CteError_STRING_TRUNCATED: AResourceKey = "CteError_STRING_TRUNCATED"; break;
                // CteError_DEST_BUSY2 reuses the key of CteError_DEST_BUSY, so both codes show the
                // same localized text and an edit to that entry changes both.
                case clr_CteError.CteError_DEST_BUSY2: AResourceKey = "CteError_DEST_BUSY"; break;
                // CteError_DEST_OUT_OF_SERVICE2 shares its key with CteError_DEST_OUT_OF_SERVICE
                // in the same way, so the two cannot be told apart by their localized text.
                case clr_CteError.CteError_DEST_OUT_OF_SERVICE2: AResourceKey = "CteError_DEST_OUT_OF_SERVICE"; break;
                case clr_CteError.CteError_TONE_INTERRUPTED: AResourceKey = "CteError_TONE_INTERRUPTED"; break;
                case clr_CteError.CteError_TIMER_FAILED: AResourceKey = "CteError_TIMER_FAILED"; break;
                case clr_CteError.CteError_CLID_NOT_AVAILABLE: AResourceKey = "CteError_CLID_NOT_AVAILABLE"; break;
                case clr_CteError.CteError_ALREADY_ALERTING: AResourceKey = "CteError_ALREADY_ALERTING"; break;
                case clr_CteError.CteError_CONFERENCE: AResourceKey = "CteError_CONFERENCE"; break;
                case clr_CteError.CteError_SWCA_CALL_PARKED: AResourceKey = "CteError_SWCA_CALL_PARKED"; break;
                case clr_CteError.CteError_REMAINING_TRUNCATED: AResourceKey = "CteError_REMAINING_TRUNCATED"; break;
                // CteError_ALREADY_LOGGED_IN2 shares the key of CteError_ALREADY_LOGGED_IN, so one
                // language entry serves both codes.
                case clr_CteError.CteError_ALREADY_LOGGED_IN2: AResourceKey = "CteError_ALREADY_LOGGED_IN"; break;
                case clr_CteError.CteError_TRUNCATED: AResourceKey = "CteError_TRUNCATED"; break;
                // An empty string is the "no key" signal that LocalizedCteErrorMessage tests with
                // String.IsNullOrEmpty, so no real key may ever be empty or it would be taken for
                // an unknown code.
                default: AResourceKey = String.Empty; break;
            }
            // Single exit; the value is either a key from the table above or String.Empty, never
            // null.
            return AResourceKey;
        }

        /// <summary>
        /// Returns a fixed English phrase for a code without consulting any language data, so the
        /// result is the same whatever language is active. It names more codes than
        /// _ReturnCodeToLocalizationID, for example CteError_BAD_PARAMETER and the FEATURECODE, DN
        /// and TERMINAL codes. Any code it does not list still gets a non-empty string from the
        /// default branch, so the result is never null or empty.
        /// </summary>
        public static string NonLocalizedCteErrorMessage(clr_CteError AReturnCode)
        {
            // Set in every branch of the switch below, so it is always assigned before the return.
            string AResult;

            // As in _ReturnCodeToLocalizationID, each case assigns and breaks, so exactly one
            // phrase is chosen for each code.
            switch (AReturnCode)
            {
                case clr_CteError.CteError_OKAY: AResult = "Success"; break;
                case clr_CteError.CteError_CTE_NOT_INSTALLED: AResult = "LanCte not installed"; break;
                case clr_CteError.CteError_NOT_SUPPORTED: AResult = "Not supported"; break;
                // Codes like this one that have no case in _ReturnCodeToLocalizationID read
                // differently in the two methods: this one gives "Bad parameter", while
                // LocalizedCteErrorMessage shows the unknown-code text for the same code.
                case clr_CteError.CteError_BAD_PARAMETER: AResult = "Bad parameter"; break;
                case clr_CteError.CteError_INVALID_CLASS: AResult = "Invalid class"; break;
                case clr_CteError.CteError_NOT_ACQUIRED: AResult = "Not acquired"; break;
                case clr_CteError.CteError_NOT_REGISTERED: AResult = "Not registered"; break;
                case clr_CteError.CteError_ALREADY_REGISTERED: AResult = "Already registered"; break;
                case clr_CteError.CteError_ALREADY_ACTIVE: AResult = "Already active"; break;
                case clr_CteError.CteError_COMMAND_FAILED: AResult = "Command failed"; break;
                case clr_CteError.CteError_ALREADY_ACQUIRED: AResult = "Already acquired"; break;
                case clr_CteError.CteError_SESSION_SUSPENDED: AResult = "Session suspended"; break;
                case clr_CteError.CteError_SESSION_REJECTED: AResult = "Session rejected"; break;
                case clr_CteError.CteError_BAD_BITFIELD: AResult = "Bad bitfield"; break;
                case clr_CteError.CteError_INVALID_DEVID: AResult = "Invalid deviceId"; break;
                case clr_CteError.CteError_INVALID_CALLID: AResult = "Invalid callId"; break;
                case clr_CteError.CteError_NO_MEMORY: AResult = "No memory"; break;
                case clr_CteError.CteError_NO_AVAIL_DEVID: AResult = "No available deviceId"; break;
                case clr_CteError.CteError_NOT_MONITORED: AResult = "Not monitored"; break; 
                case clr_CteError.CteError_ALREADY_MONITORED: AResult = "Already monitored"; break;
                case clr_CteError.CteError_DEVICE_NOT_RESPONDING: AResult = "Device not responding"; break;
                case clr_CteError.CteError_FEATURECODE_IN_USE: AResult = "FeatureCode in use"; break;
                case clr_CteError.CteError_TOO_MANY_REGISTERED: AResult = "Too many registered"; break;
                case clr_CteError.CteError_NO_DIALPAD: AResult = "No dialpad"; break;
                case clr_CteError.CteError_NO_DISPLAY_BUTTONS: AResult = "No display buttons"; break;
                case clr_CteError.CteError_FEATURECODE_TABLE_FULL: AResult = "FeatureCode table full"; break;
                case clr_CteError.CteError_FEATURECODE_TABLE_BUSY: AResult = "FeatureCode table busy"; break;
                case clr_CteError.CteError_FEATURECODE_NOT_ASSIGNED: AResult = "FeatureCode not assigned"; break;
                case clr_CteError.CteError_NO_FEATURECODE_MEMORY: AResult = "No FeatureCode memory"; break;
                case clr_CteError.CteError_FEATURECODE_CAN_STEAL: AResult = "FeatureCode can steal"; break;
                case clr_CteError.CteError_SESSION_RELEASED: AResult = "Session released"; break;
                case clr_CteError.CteError_DEST_NOT_RESPONDING: AResult = "Dest not responding"; break;
                case clr_CteError.CteError_MAKE_CALL_FAILED: AResult = "Make call failed"; break;
                case clr_CteError.CteError_CALL_COLLISION: AResult = "Call collision"; break;
                case clr_CteError.CteError_OWN_DN: AResult = "Own dn"; break;
                case clr_CteError.CteError_NO_LINES: AResult = "No lines"; break;
                case clr_CteError.CteError_LINE_ACTIVE_HERE: AResult = "Line active here"; break;
                case clr_CteError.CteError_TOO_MANY_DIGITS: AResult = "Too many digits"; break;
                case clr_CteError.CteError_BAD_CALLID_STATE: AResult = "Bad callId state"; break;
                case clr_CteError.CteError_NO_CALL_APPEARANCE: AResult = "No call appearance"; break;
                case clr_CteError.CteError_ALREADY_ANSWERED: AResult = "Already answered"; break;
                case clr_CteError.CteError_CONF_ALREADY_ACTIVE: AResult = "Conf already active"; break;
                case clr_CteError.CteError_CALL_PARKED: AResult = "Call parked"; break;
                case clr_CteError.CteError_CONF_NOT_ALLOWED: AResult = "Conf not allowed"; break;
                case clr_CteError.CteError_CONF_FAILED: AResult = "Conf failed"; break;
                case clr_CteError.CteError_HOLD_FAILED: AResult = "Hold failed"; break;
                case clr_CteError.CteError_UNHOLD_FAILED: AResult = "Unhold failed"; break;
                case clr_CteError.CteError_DISCONNECT_FAILED: AResult = "Disconnect failed"; break;
                case clr_CteError.CteError_SPLIT_FAILED: AResult = "Split failed"; break;
                case clr_CteError.CteError_DIAL_FAILED: AResult = "Dial failed"; break;
                case clr_CteError.CteError_CALL_NOT_EXTERNAL: AResult = "Call not external"; break;
                case clr_CteError.CteError_NO_LINE_APPEARANCE: AResult = "No line appearance"; break;
                case clr_CteError.CteError_BAD_DN: AResult = "Bad dn"; break;
                case clr_CteError.CteError_QUERY_FAILED: AResult = "Query failed"; break;
                case clr_CteError.CteError_FAR_END_HOLD: AResult = "Far end hold"; break;
                case clr_CteError.CteError_BAD_FEATURE_STATE: AResult = "Bad feature state"; break;
                case clr_CteError.CteError_ALREADY_BLOCKING: AResult = "Already blocking"; break;
                case clr_CteError.CteError_NO_SYSTEM_SUPPORT: AResult = "No system support"; break;
                case clr_CteError.CteError_BAD_RINGAGAIN_OFFERID: AResult = "Bad ringagain offerId"; break;
                case clr_CteError.CteError_ALREADY_FORWARDED: AResult = "Already forwarded"; break;
                case clr_CteError.CteError_NOT_FORWARDED: AResult = "Not forwarded"; break;
                case clr_CteError.CteError_INCOMING_ONLY: AResult = "Incoming only"; break;
                case clr_CteError.CteError_NO_LINE_ACTIVE: AResult = "No line active"; break;
                case clr_CteError.CteError_MUTE_NOT_ENABLED: AResult = "Mute not enabled"; break;
                case clr_CteError.CteError_NO_DISA_APPEARANCE: AResult = "No disa appearance"; break;
                case clr_CteError.CteError_DISABLE_SET_FAILED: AResult = "Disable set failed"; break;
                case clr_CteError.CteError_ENABLE_SET_FAILED: AResult = "Enable set failed"; break;
                case clr_CteError.CteError_MWI_TABLE_FULL: AResult = "MWI table full"; break;
                case clr_CteError.CteError_PROMPT_TABLE_FULL: AResult = "Prompt table full"; break;
                case clr_CteError.CteError_PROMPT_REJECTED: AResult = "Prompt rejected"; break;
                case clr_CteError.CteError_DATA_INVALID: AResult = "Data invalid"; break;
                case clr_CteError.CteError_CALLS_DISALLOWED: AResult = "Calls disallowed"; break;
                case clr_CteError.CteError_BAD_ILG_CALL_STATE: AResult = "Bad ILG call state"; break;
                case clr_CteError.CteError_NO_FREE_INTERCOMS: AResult = "No free intercoms"; break;
                case clr_CteError.CteError_REQUEST_DENIED: AResult = "Request denied"; break;
                case clr_CteError.CteError_NO_FREE_DN: AResult = "No free dn"; break;
                case clr_CteError.CteError_NO_ACTIVE_CALL: AResult = "No active call"; break;
                case clr_CteError.CteError_NO_OVERRIDE: AResult = "No override"; break;
                case clr_CteError.CteError_OVERRIDE_FAILED: AResult = "Override failed"; break;
                case clr_CteError.CteError_OVERRIDE_ALREADY_SET: AResult = "Override already set"; break;
                case clr_CteError.CteError_OVERRIDE_NO_CALLS: AResult = "Override no calls"; break;
                case clr_CteError.CteError_OVERRIDE_NO_FREE_IC: AResult = "Override no free ic"; break;
                case clr_CteError.CteError_cte_NOT_READY: AResult = "CTE not ready"; break;
                case clr_CteError.CteError_INVALID_LINE: AResult = "Invalid line"; break;
                case clr_CteError.CteError_INVALID_APPL_PASSWORD: AResult = "Invalid appl password"; break;
                case clr_CteError.CteError_INVALID_SERVER_PASSWORD: AResult = "Invalid server password"; break;
                case clr_CteError.CteError_NO_DISC_SUP_ON_LINES: AResult = "No disc sup on lines"; break;
                case clr_CteError.CteError_TIMEOUT: AResult = "Timeout"; break;
                case clr_CteError.CteError_QUEUE_FLUSHED: AResult = "Queue flushed"; break;
                case clr_CteError.CteError_DND_TIMEOUT: AResult = "DND timeout"; break;
                case clr_CteError.CteError_CONNECT_FAILED: AResult = "Connect failed"; break;
                case clr_CteError.CteError_SESSION_NOT_SUPPORTED: AResult = "Session not supported"; break;
                case clr_CteError.CteError_CTX_PARK_DENIED: AResult = "Ctx park denied"; break;
                case clr_CteError.CteError_CALL_PARK_DENIED: AResult = "Call park denied"; break;
                case clr_CteError.CteError_CALL_PARK_FULL: AResult = "Call park full"; break;
                case clr_CteError.CteError_NO_CALL_PARKED: AResult = "No call parked"; break;
                case clr_CteError.CteError_PAGE_DENIED: AResult = "Page denied"; break;
                case clr_CteError.CteError_PAGING_BUSY: AResult = "Paging busy"; break;
                case clr_CteError.CteError_CALL_PICKUP_DENIED: AResult = "Call pickup denied"; break;
                case clr_CteError.CteError_CALL_CAMP_DENIED: AResult = "Call camp denied"; break;
                case clr_CteError.CteError_ALREADY_PARKED: AResult = "Already parked"; break;
                case clr_CteError.CteError_BAD_PARK_CODE: AResult = "Bad park code"; break;
                case clr_CteError.CteError_BAD_PARK_CODE_PREFIX: AResult = "Bad park code prefix"; break;
                case clr_CteError.CteError_DEST_BUSY: AResult = "Dest busy"; break;
                case clr_CteError.CteError_DEST_OUT_OF_SERVICE: AResult = "Dest out of service"; break;
                case clr_CteError.CteError_MAX_CALLDATA: AResult = "Max calldata"; break;
                case clr_CteError.CteError_NO_CALLDATA: AResult = "No calldata"; break;
                case clr_CteError.CteError_SERVER_BUSY: AResult = "Server busy"; break;
                case clr_CteError.CteError_DN_IN_USE: AResult = "Dn in use"; break;
                case clr_CteError.CteError_DN_TABLE_FULL: AResult = "Dn table full"; break;
                case clr_CteError.CteError_DN_ACTIVE: AResult = "Dn active"; break;
                case clr_CteError.CteError_TERMINAL_NOT_REGISTERED: AResult = "Terminal not registered"; break;
                case clr_CteError.CteError_TERMINAL_ACTIVE: AResult = "Terminal active"; break;
                case clr_CteError.CteError_TERMINAL_NOT_ACTIVE: AResult = "Terminal not active"; break;
                case clr_CteError.CteError_INVALID_TERMINAL_ID: AResult = "Invalid terminal id"; break;
                case clr_CteError.CteError_NO_CONFERENCE: AResult = "No conference"; break;
                case clr_CteError.CteError_CONF_FULL: AResult = "Conf full"; break;
                case clr_CteError.CteError_SAme_CALLID: AResult = "Same callId"; break;
                case clr_CteError.CteError_BOTH_CONF_CALLS: AResult = "Both conf calls"; break;
                case clr_CteError.CteError_LOGIN_FAILED: AResult = "Login failed"; break;
                case clr_CteError.CteError_ALREADY_LOGGED_IN: AResult = "Already logged in"; break;
                case clr_CteError.CteError_NOT_LOGGED_IN: AResult = "Not logged in"; break;
                case clr_CteError.CteError_SERVER_NOT_FOUND: AResult = "Server not found"; break;
                case clr_CteError.CteError_BAD_SERVER_CONNECTION: AResult = "Bad server connection"; break;
                case clr_CteError.CteError_RESPONSE_TIMEOUT: AResult = "Response timeout"; break;
                case clr_CteError.CteError_CLIENT_RESOURCE_ERROR: AResult = "Client resource error"; break;
              case clr_CteError.CteError_BAD_PACKET_TYPE: AResult = "Bad packet type"; break;
                case clr_CteError.CteError_CONNECTION_DISALLOWED_BY_USER: AResult = "Connection disallowed by user"; break;
                case clr_CteError.CteError_SHUTDOWN_PENDING: AResult = "Shutdown pending"; break;
                case clr_CteError.CteError_NOT_FOUND: AResult = "Not found"; break;
                // The phrase matches the "CteError_NO_EVENT" key used for this code in
                // _ReturnCodeToLocalizationID rather than the member name.
                case clr_CteError.CteError_NO_MORE_EVENTS: AResult = "No event"; break;
                case clr_CteError.CteError_NO_BUFFER_MEMORY: AResult = "No buffer memory"; break;
                case clr_CteError.CteError_QUEUE_OVERFLOW: AResult = "Queue overflow"; break;
                case clr_CteError.CteError_NO_STATE_MEMORY: AResult = "No state memory"; break;
                case clr_CteError.CteError_NO_HEAP_MEMORY: AResult = "No heap memory"; break;
                case clr_CteError.CteError_PRIORITY_TOO_LOW: AResult = "Priority too low"; break;
                case clr_CteError.CteError_QUEUE_EMPTY: AResult = "Queue empty"; break;
                case clr_CteError.CteError_STRING_TRUNCATED: AResult = "String truncated"; break;
                // The "2" variants repeat the phrases of their counterparts, here and for the
                // out-of-service and logged-in codes, so the text alone does not show which of the
                // pair was returned.
                case clr_CteError.CteError_DEST_BUSY2: AResult = "Dest busy"; break;
                case clr_CteError.CteError_DEST_OUT_OF_SERVICE2: AResult = "Dest out of service"; break;
                case clr_CteError.CteError_DND_ALREADY_ON: AResult = "DND already on"; break;
                case clr_CteError.CteError_DND_ALREADY_OFF: AResult = "DND already off"; break;
                case clr_CteError.CteError_COLLECTING_DIGITS: AResult = "Collecting digits"; break;
                case clr_CteError.CteError_TONE_INTERRUPTED: AResult = "Tone interrupted"; break;
                case clr_CteError.CteError_TIMER_FAILED: AResult = "Timer failed"; break;
                case clr_CteError.CteError_CLID_NOT_AVAILABLE: AResult = "CLID not available"; break;
                case clr_CteError.CteError_ALREADY_ALERTING: AResult = "Already alerting"; break;
                case clr_CteError.CteError_CONFERENCE: AResult = "Conference"; break;
                case clr_CteError.CteError_SWCA_CALL_PARKED: AResult = "SWCA call parked"; break;
                case clr_CteError.CteError_REMAINING_TRUNCATED: AResult = "Remaining truncated"; break;
                case clr_CteError.CteError_ALREADY_LOGGED_IN2: AResult = "Already logged in"; break;
                case clr_CteError.CteError_TRUNCATED: AResult = "Truncated"; break;
                case clr_CteError.CteError_INVALID_VIRTUAL_TERMINAL_ID: AResult = "Invalid virtual terminal id"; break;
                case clr_CteError.CteError_CC_AGENTS_FULL: AResult = "CC agents full"; break;
                case clr_CteError.CteError_INVALID_SKILLSET: AResult = "Invalid skillset"; break;
                case clr_CteError.CteError_INVALID_AGENT_STATE: AResult = "Invalid agent state"; break;
                case clr_CteError.CteError_INVALID_ACTIVITY_CODE: AResult = "Invalid activity code"; break;
                // The code is cast to ushort and written as four uppercase, zero-padded hex
                // digits. For example, an underlying value of 300 prints as "Unknown returnCode
                // 0x012C". In an unchecked context a value outside 0 to 65535 wraps modulo 65536,
                // so 70000 prints as "1170" and -1 as "FFFF". More than four digits are never
                // produced.
                default: AResult = "Unknown returnCode 0x" + ((ushort)AReturnCode).ToString("X4"); break;
            }

            // Single exit; AResult always holds either a listed phrase or the hex fallback at this
            // point.
            return AResult;


        }

        /// <summary>
        /// Returns the current language's text for a code. Each stored entry may hold a short and a
        /// long form separated by its first '|', and AShortMessage chooses between them. A code
        /// without a key falls back to the entry "CteError_UnknownReturnCode", whose text is then
        /// formatted with the code's numeric value. Unlike NonLocalizedCteErrorMessage, the result
        /// depends on which language is current when the call is made.
        /// </summary>
        public static string LocalizedCteErrorMessage(clr_CteError AReturnCode, bool AShortMessage)
        {
            // Starts as the mapped key and is replaced by the unknown-code key when the mapping
            // gives an empty string.
            String AResourceKey;
            // Remembers whether the fallback key was used, because only that text is passed
            // through string.Format at the end.
            bool IsUnknown;
            // First holds the whole stored entry, then the chosen short or long part, then for
            // unknown codes the formatted text.
            String AResult;

            // Relies on the mapping returning String.Empty, not an exception, for a code it does
            // not list; that empty value is what routes the code to the generic text.
            AResourceKey = _ReturnCodeToLocalizationID(AReturnCode);
            IsUnknown = false;
            // IsNullOrEmpty also covers null, although _ReturnCodeToLocalizationID returns
            // String.Empty rather than null for unlisted codes.
            if (String.IsNullOrEmpty(AResourceKey))
            {
                // Every unknown code shares this one entry, so its text has to describe the code
                // through the number inserted by the formatting step below.
                AResourceKey = "CteError_UnknownReturnCode";
                IsUnknown = true;
            }

            // The lookup goes through the language that is current at the time of the call;
            // nothing is cached here, so the same code can yield different text after the language
            // changes.
            AResult = ZentaTor.Localization.LanguageManager.Instance.CurrentLanguage[AResourceKey];
            // A count of 2 splits at the first '|' only. A stored "A|B|C" gives ["A", "B|C"], so
            // later '|' characters stay in the long part, and text without any '|' gives a single
            // element holding the whole text.
            var ResultList = AResult.Split(new char[] { '|' }, 2);
            // Guards the index into ResultList; when there are no parts the result becomes empty
            // instead.
            if (ResultList.Length>0)
            {
               // The long form is used only when it is asked for and actually present; otherwise
               // the first part is used. An entry without '|' therefore serves both requests, so
               // "Timeout" comes back as "Timeout" either way, while "A|B" gives "A" when short
               // and "B" when long.
               if (!(AShortMessage) && (ResultList.Length>1))
               {
                  // The second part is everything after the first '|', with any further separators
                  // kept as they are.
                  AResult = ResultList[1];
               }
               else 
               {
                  // This serves both a short request and a long request whose entry has no '|'; an
                  // entry beginning with '|' gives an empty short form.
                  AResult = ResultList[0];
               }
            }
            else
            {
               // Leaves an empty string so the method still returns a non-null value when there
               // are no parts.
               AResult = String.Empty;
            }

            // Formatting runs after the split, so the placeholder must be in whichever part was
            // chosen; a part with no braces comes back unchanged, and malformed braces make
            // string.Format throw FormatException. The value is passed as a decimal int, unlike
            // the hex form in NonLocalizedCteErrorMessage: with a plain {0}, a code of 300 shows
            // as "300" here but as "0x012C" there. Ordinary entries skip this step, so braces in
            // their text are shown literally.
            if (IsUnknown)
            {
                // special hack because the string contains a FormatSpecifier
                AResult = string.Format(AResult, (int)AReturnCode);
            }
            // The result can be empty, for example when the short part of an entry like "|Long
            // text" is requested; callers get whatever the chosen part held.
            return AResult;
        }
    }
}
