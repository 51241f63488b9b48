using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;

namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// ApplicationLog is a helper class for working with Win32 event logs. 
    /// 
    /// The idea is to use the generic ApplicationLog with a value type T. If T is an
    /// Int16-based Enum (i.e. any type can have its category representation using Int16
    /// value) this class would also work to fully support category logging in Win32 event
    /// logs.
    /// 
    /// ApplicationLog provides a convenient way for choosing the desired log level via 
    /// <see cref="ApplicationLog&lt;T&gt;.LogLevel">LogLevel property</see>.
    /// 
    /// Here are some functions to be used:
    /// <see cref="ApplicationLog&lt;T&gt;.SetLogLevel">SetLogLevel()</see> or 
    /// <see cref="ApplicationLog&lt;T&gt;.LogLevel">LogLevel</see>
    /// 
    /// <see cref="ApplicationLog&lt;T&gt;.WriteEntry">WriteEntry()</see>
    /// 
    /// </summary>
    /// <typeparam name="T">An Int16-based enum that holds the event log
    /// categories.</typeparam>
    /// <remarks>
    /// <code>
    /// // set global application log level:
    /// ApplicationLog&lt;AppEvents&gt;.LogLevel = LogDetailLevel.Basic;
    /// 
    /// // primary use:
    /// ApplicationLog&lt;AppEvents&gt;.WriteEntry("Some message", LogDetailLevel.Basic,
    ///     category, (int)AppEvents.Event_1, EventLogEntryType.Error);
    /// </code>
    /// Changing the log level is also supported in a static way:
    /// <code>
    /// ApplicationLog&lt;AppEvents&gt;.LogLevel = LogDetailLevel.Extended;
    /// </code>
    /// </remarks>
    public class ApplicationLog<T> where T : struct
    {
        /// <summary>
        /// The log size is 10M by default
        /// </summary>
        const int cDefaultLogSize = 10240;
        /// <summary>
        /// Basic is the starting level, so Extended messages are dropped until the level is raised.
        /// </summary>
        static LogDetailLevel _LogLevel = LogDetailLevel.Basic;
        /// <summary>
        /// Stays null if Initialize fails; WriteEntry then writes nothing.
        /// </summary>
        static EventLog _EventLog = null;

        /// <summary>
        /// Runs once per closed type T, so each category enum gets its own EventLog instance bound
        /// to the same log and source.
        /// </summary>
        static ApplicationLog()
        {
            ValidateGenericType();
            Initialize();
        }

        static void Initialize()
        {
            string log_name = LogConstants.ApplicationLogName;
            string source_name = null;
            // When there is no managed entry assembly, the lowercased process file name is tried
            // first as the source name.
            Assembly entry_assembly = Assembly.GetEntryAssembly();
            // idea to get the source_name name of the current application...
            if (entry_assembly == null && Process.GetCurrentProcess().MainModule != null)
                source_name = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).ToLower();
            // the above could return null, so use the assemblies
            if (string.IsNullOrEmpty(source_name))
            {
                // try to use the assemblies:
                if (entry_assembly == null)
                    entry_assembly = Assembly.GetCallingAssembly();
                // Falls back to the executing assembly when neither an entry nor a calling
                // assembly is found.
                if (entry_assembly == null)
                    entry_assembly = Assembly.GetExecutingAssembly();
                // CodeBase is a URI, but its last segment still gives a file name such as
                // "myapp.exe".
                source_name = Path.GetFileName(entry_assembly.CodeBase).ToLower();
            }
            bool source_exists = false;
            try
            {
                // Checking sources can need rights to read every log; a SecurityException leaves
                // source_exists false so creation is attempted.
                source_exists = EventLog.SourceExists(source_name);
            }
            catch (SecurityException)
            { }
            try
            {
                bool need_create = true;                
                // A source can belong to only one log, so a source registered under another log
                // must be removed before it is created here.
                if (source_exists)
                {
                    string log_name_for_source = EventLog.LogNameFromSourceName(source_name, ".");
                    if (log_name_for_source.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == log_name.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                        need_create = false;
                    else
                    {
                        // this source is found in another log, so delete the source and recreate
                        // it in ours; the other log and its entries stay
                        EventLog.DeleteEventSource(source_name);
                    }
                }
                if (need_create)
                {
                    EventSourceCreationData new_source_data = new EventSourceCreationData(source_name, log_name);
                    EventLog.CreateEventSource(new_source_data);
                }
                // The instance is created only after the source exists, so Source below refers to
                // a registered source.
                _EventLog = new EventLog(log_name);
                _EventLog.Source = source_name;
                // set the log size and other stuff AFTER the object has been created (if OverwriteAsNeeded)
                if (_EventLog.OverflowAction != OverflowAction.OverwriteAsNeeded)
                    _EventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                // The size only grows: a log already above 10240 kB is left as it is.
                if (_EventLog.MaximumKilobytes < cDefaultLogSize)
                    _EventLog.MaximumKilobytes = cDefaultLogSize; // this is in kB
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not initialize event log: " + ex.Message);
            }
        }

        /// <summary>
        /// Placeholder for validating the generic type parameter.
        /// </summary>
        static void ValidateGenericType()
        {
        }

        /// <param name="level">The global log level</param>
        public static void SetLogLevel(LogDetailLevel level)
        {
            _LogLevel = level;
        }

        /// <summary>
        /// Allows to obtain the current log level, furthur calls
        /// to <see cref="ApplicationLog&lt;T&gt;.WriteEntry">WriteEntry()</see>
        /// will then be effected by the changed log level.
        /// </summary>
        public static LogDetailLevel LogLevel
        {
            get { return _LogLevel; }
	        set { SetLogLevel(value); }
        }

        /// <summary>
        /// Allows to specify different log event message level for a message. If
        /// <see cref="ApplicationLog&lt;T&gt;.LogLevel">LogLevel</see> is set to LogDetailLevel.Basic
        /// while passing a message with LogDetailLevel.Extended to WriteEntry() the passed message
        /// won't appear in the log (e.g. would not be logged at all). If LogLevel is LogDetailLevel.Extended,
        /// all messages will appear under any value of the level parameter
        /// </summary>
        /// <param name="message">An actual text which will appear in the event log</param>
        /// <param name="level">The event log message level</param>
        /// <param name="category">The event category (e.g. for filtered logging in event log viewer)</param>
        /// <param name="event_id">The event id value</param>
        /// <param name="message_type">The type of the message. Event log viewer
        /// makes all messages of error type RED, warning - YELLOW and information/success types GREEN</param>
        /// <remarks>Messages longer than 32766 characters are cut and marked as snipped.</remarks>
        public static void WriteEntry(string message, LogDetailLevel level,
            T category, int event_id, EventLogEntryType message_type)
        {
            // A message is dropped when it is empty, when logging is off, or when the log failed
            // to initialize.
            if (!string.IsNullOrEmpty(message))
                if (_LogLevel != LogDetailLevel.None)
                    if (_EventLog != null)
                        if ((level == _LogLevel) || (_LogLevel == LogDetailLevel.Extended))
                        {
                            // Boxing then unboxing to short works only when T is a short-based
                            // enum; any other T throws InvalidCastException here, outside the try.
                            short shrt_category = (short)(object)category;
                            try
                            {
                                // The event log caps a message at 32766 characters; a longer one
                                // would make WriteEntry throw.
                                if (message.Length > 32766)
                                {
                                    StringBuilder sb = new StringBuilder(32767);
                                    // Keeps 32754 characters, so with the 12-character marker the
                                    // result is exactly 32766.
                                    sb.Append(message.Substring(0,
                                        32766 - "...[snipped]".Length));
                                    sb.Append("...[snipped]");
                                    message = sb.ToString();
                                }
                                _EventLog.WriteEntry(message,
                                    message_type, event_id, shrt_category);
                            }
                            catch (Exception ex)
                            { Trace.TraceError("Could not write to event log: " + ex.Message); }
                        }
        }
    }
}
