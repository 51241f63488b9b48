/*
 * Holds the MAPI property tags for appointment recurrence and timing properties as public static
 * writable fields, so every caller in the process shares one copy and any caller can reassign a
 * tag. Every tag starts with the same value.
 */
using MAPI33;

namespace ZentaTor.BriraTia.Outlook
{
    internal class MAPINamedPropTags
    {
        /// <summary>
        /// Starts false and is a public static field, so its value is shared by every reader in the
        /// process.
        /// </summary>
        public static bool IsNamesRetrieved = false;

        /////////////////////////////////////////////////
        // AppointmentRecurrencePattern named properties
        /////////////////////////////////////////////////
        public static Tags PR_RECURRENCE_TYPE = (Tags)1u;
        public static Tags PR_RECURRENCE_PATTERN = (Tags)1u;
        public static Tags PR_RECURRENCE_UNMODIFIED = (Tags)1u;
        public static Tags PR_SHOW_TIME_AS = (Tags)1u;
        public static Tags PR_LABEL = (Tags)1u;
        public static Tags PR_ALL_DAY = (Tags)1u;
        public static Tags PR_IS_RECURRING = (Tags)1u;
        public static Tags PR_KEYWORDS = (Tags)1u;
        public static Tags PR_START = (Tags)1u;
        public static Tags PR_END = (Tags)1u;
        public static Tags PR_RECURRENCE_START = (Tags)1u;
        public static Tags PR_RECURRENCE_END = (Tags)1u;
    }
}
