/*
 * Represents one calendar entry with its start, end, topic, free/busy status, vacation flag and
 * entry and store ids. An entry can be built from an Outlook appointment, from a start, end and
 * busy status, or from a MAPI table row. The row path goes through CreateFromRow, which checks the
 * row's shape, logs the result and returns null for invalid rows. FromFreeBusyData decodes month
 * and event arrays from free/busy properties and adds an entry to the given calendar for each
 * event that spans a given moment. Outlook busy statuses and numeric row statuses are both mapped
 * onto FreeBusyType.
 */
using System;
using System.Text;

namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    using MAPI33;
    using MAPI33.MapiTypes;
    using Outlook = global::Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Calendar Entry
    /// </summary>
    public class OOMCalendarEntry
    {
        // As used by the FreeBusy calculation engine
        // Used to pull free/busy data from public folder
        internal const Tags PR_FREEBUSY_EMAIL_ADDRESS = (Tags)0x6849001E;

        /// <summary>
        /// In each tag the low word is the MAPI property type: 0x1003 marks multi-valued 32-bit
        /// integers and 0x1102 marks multi-valued binary. Each months tag pairs with the events tag
        /// of the same status.
        /// </summary>
        internal const Tags PR_FREEBUSY_ALL_MONTHS = (Tags)0x684F1003;
        internal const Tags PR_FREEBUSY_ALL_EVENTS = (Tags)0x68501102;

        internal const Tags PR_FREEBUSY_TENTITATIVE_MONTHS = (Tags)0x68511003;
        internal const Tags PR_FREEBUSY_TENTITATIVE_EVENTS = (Tags)0x68521102;
    
        internal const Tags PR_FREEBUSY_BUSY_MONTHS = (Tags)0x68531003;
        internal const Tags PR_FREEBUSY_BUSY_EVENTS = (Tags)0x68541102;

        internal const Tags PR_FREEBUSY_OOO_MONTHS = (Tags)0x68551003;
        internal const Tags PR_FREEBUSY_OOO_EVENTS = (Tags)0x68561102;

        /// <summary>
        /// RowIsValid requires exactly this many columns, and the row constructor reads columns 0
        /// through 12.
        /// </summary>
        public const int CalendarColumnCount = 13;

        private DateTime _StartTime;
        private DateTime _EndTime;
        private string _Topic;
        private FreeBusyType _Status;
        private bool _IsVacation;
        private string _EntryID;
        private string _StoreID;
        private OOMCalendar _Calendar;

        /// <summary>
        /// Uses the appointment's own start and end.
        /// </summary>
        public OOMCalendarEntry(Outlook.AppointmentItem item)
        {
            initialise(item, item.Start, item.End);
        }

        /// <summary>
        /// Uses a caller-supplied start and end in place of the item's own times, while taking the
        /// subject, status, categories and EntryID from the item.
        /// </summary>
        public OOMCalendarEntry(Outlook.AppointmentItem item, DateTime start, DateTime end)
        {
            initialise(item, start, end);
        }
        
        /// <summary>
        /// Builds an entry with a placeholder topic, no vacation flag and no EntryID or StoreID.
        /// Both ids stay null.
        /// </summary>
        public OOMCalendarEntry(DateTime starttime, DateTime endtime, Outlook.OlBusyStatus status)
        {
            initialise(starttime, endtime, "<Unknown>", status, false);
        }

        /// <summary>
        /// EntryID is set here because the shared initialise overload does not touch the ids.
        /// </summary>
        private void initialise(Outlook.AppointmentItem item, DateTime start, DateTime end)
        {
			_EntryID = item.EntryID;
            // Categories is checked with a substring test, so "Vacation" anywhere in the category
            // text sets the flag, and the test is case-sensitive.
            initialise(start, end, item.Subject, item.BusyStatus, item.Categories!=null && item.Categories.Contains("Vacation"));
		}

		/// <summary>
		/// Status defaults to Busy, so olBusy and any status not listed below stay Busy.
		/// </summary>
		private void initialise(DateTime starttime, DateTime endtime, string topic, Outlook.OlBusyStatus status, bool isvacation)
        {
            _StartTime = starttime;
            _EndTime = endtime;
            _Topic = topic;
            _Status = FreeBusyType.Busy;
            _IsVacation = isvacation;
            switch (status)
            {
                case Outlook.OlBusyStatus.olFree:
                    _Status = FreeBusyType.Free;
                    break;
                case Outlook.OlBusyStatus.olOutOfOffice:
                    _Status = FreeBusyType.Away;
                    break;
                case Outlook.OlBusyStatus.olTentative:
                    _Status = FreeBusyType.Tentative;
                    break;
            }
        }


        public FreeBusyType GetFreeBusyType()
        {
            return _Status;
        }

        public DateTime GetStartTime()
        {
            return _StartTime;
        }

        public DateTime GetEndTime()
        {
            return _EndTime;
        }

        public string GetTopic()
        {
            return _Topic;
        }

        public bool ShowAppointment()
        {
            bool Result = false;
            if (!string.IsNullOrEmpty(_EntryID))
            {
            }
            return Result;
        }

        public bool IsVacation()
        {
            return _IsVacation;
        }

        public string EntryID()
        {
            return _EntryID;
        }

        public string StoreID()
        {
            return _StoreID;
        }

        #region Constructor(s)
        /// <summary>
        /// Only the count and the types of columns 0 to 3 and 6 are checked. Optional columns such
        /// as 4, 7, 8, 11 and 12 are type-tested when the constructor reads them.
        /// </summary>
        protected static bool RowIsValid(Value[] row)
        {
            return (
			 (row.Length == OOMCalendarEntry.CalendarColumnCount)
			 && (row[0] is MapiBinary)
			 && (row[1] is MapiSysTime)
			 && (row[2] is MapiSysTime)
			 && (row[3] is MapiInt32)
			 && (row[6] is MapiBoolean)
			 );
        }

        public override string ToString()
        {
            // This text is what CreateFromRow writes to the log for a valid row.
            return string.Format("Start: {0}\nEnd: {1}\nTopic: {2}\nStatus: {3}\nVacation: {4}\nEntryID: {5}\nStoreID: {6}\n"
                , this._StartTime, this._EndTime, this._Topic, this._Status, this._IsVacation, this._EntryID, this._StoreID);
        }

        /// <summary>
        /// Produces one "tag : value" line per column, for logging rows that fail validation.
        /// </summary>
        protected static string rowToString(Value[] row)
        {
            StringBuilder aBuilder = new StringBuilder();
            foreach (MAPI33.MapiTypes.Value val in row)
            {
                aBuilder.AppendLine(string.Format("{0} : {1}", val.PropTag, val.ToString()));
            }

            return aBuilder.ToString();
        }
        
		/// <summary>
		/// Create calendar item from data
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public static OOMCalendarEntry CreateFromRow(Value[] row)
		{
			// Valid rows become entries. Invalid rows are logged column by column and yield null,
			// so callers must expect null.
			if (RowIsValid(row))
			{
				OOMCalendarEntry newEntry = new OOMCalendarEntry(row);
                LogUtils.InTouchApplicationLog.WriteEntry("A valid Calendar Entry was found:\n " + newEntry.ToString()
                    , LogUtils.LogDetailLevel.Error, LogUtils.InTouchLogCategory.Calendar, LogUtils.InTouchEventIdOperation.Other
                    , System.Diagnostics.EventLogEntryType.Information);

				return newEntry;
			}

            LogUtils.InTouchApplicationLog.WriteEntry("An invalid Calendar Entry was found:\n " + rowToString(row)
                , LogUtils.LogDetailLevel.Error, LogUtils.InTouchLogCategory.Calendar, LogUtils.InTouchEventIdOperation.Other
                    , System.Diagnostics.EventLogEntryType.Information);

			return null;
		}

        /// <summary>
        /// Create a calendar from a row entry
        /// </summary>
		protected OOMCalendarEntry(Value[] row)
		{
			// Start and end come from columns 1 and 2 and are converted to local time.
			_StartTime = ((MapiSysTime)row[1]).Value.ToLocalTime();
			_EndTime = ((MapiSysTime)row[2]).Value.ToLocalTime();

			// The topic falls back to an empty string when column 8 is not a string, for example
			// when the property is missing.
			_Topic = (row[8] is MapiString) ? ((MapiString)row[8]).Value : "";

            // Prefers column 12 as the entry id and falls back to column 0 when column 12 holds an
            // error. Any other non-binary value in column 12 makes the cast fail.
            if (row[12] is MapiError)
            {
                _EntryID = ((MapiBinary)row[0]).ToString();
            }
            else
            {
                _EntryID  = ((MapiBinary)row[12]).ToString();
            }

            // Also falls back to column 0 when column 12 yields an empty string.
            if (string.IsNullOrEmpty(_EntryID))
            {
                _EntryID = ((MapiBinary)row[0]).ToString();
            }

            if (row[11] is MapiBinary)
            {
                _StoreID = ((MapiBinary)row[11]).ToString();
            }
            else
            {
                _StoreID = "";
            }

            // Column 4 is optional. Any non-integer value leaves the flag false before the
            // category check.
            if (row[4] is MapiInt32)
            {
                _IsVacation = ((MapiInt32)row[4]).Value == 4; //code number for vacancy is 4
            }
            else
            {
                _IsVacation = false;
            }

            // A category exactly equal to "Vacation", compared case-sensitively, also sets the
            // flag. Once the flag is true it stays true.
            if (row[7] is MapiUnicodeArray)
            {
                foreach(string category in ((MapiUnicodeArray)row[7]).Value)
                {
                    _IsVacation = _IsVacation || (string.Compare(category, "Vacation", false) == 0);
                }
            }

            // Values outside 0 to 3 leave _Status at the enum's default value.
            switch (((MapiInt32)row[3]).Value)
            {
                case 0:
                    _Status = FreeBusyType.Free;
                    break;
                case 1:
                    _Status = FreeBusyType.Tentative;
                    break;
                case 2:
                    _Status = FreeBusyType.Busy;
                    break;
                case 3:
                    _Status = FreeBusyType.Away;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Not set by any constructor, so it stays null until a caller assigns it.
        /// </summary>
        public OOMCalendar Calendar
        {
            get { return _Calendar; }
            set{ _Calendar = value; }
        }

        #region FreeBusy data
        /// <summary>
        /// Walks parallel arrays in which element i of months gives a month and year and element i
        /// of events gives a start and end offset within that month. An entry is added for a slot
        /// only when it spans calendar_time.
        /// </summary>
        internal static void FromFreeBusyData(DateTime calendar_time, MapiInt16Array months, MapiBinaryArray events, OOMCalendar calendar, Outlook.OlBusyStatus status)
        {
            // Trace.Assert reports a length mismatch but does not stop the loop. If events is
            // shorter, indexing past its end throws.
            System.Diagnostics.Trace.Assert(months.Value.Length == events.Value.Length, "Invalid Free/Busy data");

            for (int i = 0; i < months.Value.Length; i++)
            {
                short month_year = months.Value[i];
                byte[] bytes = BitConverter.GetBytes(month_year);
                // The low byte's low four bits hold the month.
                byte month = bytes[0];

                month &= 15;
                // Bits 4 to 15 are years past 2000. For example, 0x00C5 gives month 5 from the low
                // nibble, and 0xC0 >> 4 = 12 years past 2000.
                short year = (short)(((month_year & 65520) >> 4) + 2000);

                DateTime start = new DateTime(year, month, 1);
                DateTime end = new DateTime(year, month, 1);

                byte[] start_end = (byte[])events.Value[i];

                // The first four bytes hold two little-endian minute offsets from the first of the
                // month. For example, a start offset of 1500 is the 2nd at 01:00.
                ushort start_offset = BitConverter.ToUInt16(start_end, 0);
                ushort end_offset = BitConverter.ToUInt16(start_end, 2);

                start = start.AddMinutes(start_offset);
                // The date is built with an unspecified Kind, which ToLocalTime treats as UTC.
                start = start.ToLocalTime();

                end = end.AddMinutes(end_offset);
                end = end.ToLocalTime();

                // The start is inclusive and the end exclusive, so an event ending exactly at
                // calendar_time is skipped.
                if (start <= calendar_time && end > calendar_time)
                    calendar.AddEntry(new OOMCalendarEntry(start, end, status));
            }
        }

        #endregion
	}
}
