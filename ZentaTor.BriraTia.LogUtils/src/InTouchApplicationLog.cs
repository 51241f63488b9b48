/*
 * Writes event log entries through ApplicationLog<InTouchLogCategory>, prefixing each message with
 * the milliseconds elapsed since a shared static HighResTimer was created, and turning an
 * InTouchEventIdOperation into a numeric event id through InTouchEventIds. The log level is the
 * one ApplicationLog holds for this category type, so setting it here affects every writer of that
 * type.
 */
namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// InTouchApplicationLog prefixes messages with a high resolution time stamp and
    /// writes them via ApplicationLog&lt;InTouchLogCategory&gt;
    /// </summary>
    public class InTouchApplicationLog
    {
        private static HighResTimer precisionTimer = new HighResTimer();

        private static string _prefixTickCount(string message)
        {
            try
            {
                // Elapsed counts are divided by counts per millisecond: with a frequency of
                // 10,000,000, Frequency / 1000 is 10,000, and 25,000,000 elapsed counts print as
                // [2500.000000 ms]; with the fallback of 1000 per second the divisor is 1.
                return string.Format("[{0:F6} ms] {1}", ((double)(precisionTimer.Value - precisionTimer.StartValue) / ((double)(precisionTimer.Frequency / 1000))), message);
            }
            catch
            {
                // If formatting fails, the message is written without a stamp.
                return message;
            }
        }

        public static LogDetailLevel LogLevel
        {
            get { return ApplicationLog<InTouchLogCategory>.LogLevel; }
            set { ApplicationLog<InTouchLogCategory>.SetLogLevel(value); }
        }

        public static void WriteEntry(string message, LogDetailLevel level, InTouchLogCategory category, InTouchEventIdOperation eventIdOperation, System.Diagnostics.EventLogEntryType message_type)
        {
            ApplicationLog<InTouchLogCategory>.WriteEntry(_prefixTickCount(message), level, category, InTouchEventIds.NormalEventId(eventIdOperation), message_type);
        }

        public static void WriteTraceEntry(string message, LogDetailLevel level, InTouchLogCategory category, InTouchEventIdOperation eventIdOperation, System.Diagnostics.EventLogEntryType message_type)
        {
            ApplicationLog<InTouchLogCategory>.WriteEntry(_prefixTickCount(message), level, category, InTouchEventIds.TraceEventId(eventIdOperation), message_type);
        }

        public static void WriteCriticalEntry(string message, LogDetailLevel level, InTouchLogCategory category, InTouchEventIdOperation eventIdOperation, System.Diagnostics.EventLogEntryType message_type)
        {
            ApplicationLog<InTouchLogCategory>.WriteEntry(_prefixTickCount(message), level, category, InTouchEventIds.CriticalEventId(eventIdOperation), message_type);
        }

        public static void WriteCriticalEntry(string message)
        {
            // This shorthand logs at Basic level, so it is written when the global level is Basic
            // or Extended, with event id 64000 and the Error type.
            WriteCriticalEntry(message, LogDetailLevel.Basic, InTouchLogCategory.Utils, InTouchEventIdOperation.UnexpectedException, System.Diagnostics.EventLogEntryType.Error);
        }

        public static void WriteCustomEntry(string message, LogDetailLevel level, InTouchLogCategory category, int eventId, System.Diagnostics.EventLogEntryType message_type)
        {
            ApplicationLog<InTouchLogCategory>.WriteEntry(_prefixTickCount(message), level, category, eventId, message_type);
        }

        public static string FormatLikeLogEntry(string message)
        {
            // Returns the same stamped text a log entry would get, without writing anything.
            return _prefixTickCount(message);
        }
    }
}
