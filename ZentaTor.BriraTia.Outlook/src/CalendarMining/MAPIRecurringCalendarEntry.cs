using System;
using MAPI33;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    /// <summary>
    /// This class is a fact about recurring calendar appointments per-occurrence
    /// </summary>
    internal class MAPIRecurringCalendarEntry : OOMCalendarEntry
    {
        #region Create Factory Methods

        /// <summary>
        /// Create a CalendarImageEntry from a recurring meeting's image
        /// We get the base recurring meeting and decode its recurrence information.
        /// </summary>
        /// <param name="recurringmeeting">The base recurring meeting IMessage</param>
        /// <param name="calendar_time">The calendar time we are dealing with</param>
        /// <returns></returns>
        public static MAPIRecurringCalendarEntry CreateFromRecurrenceData(MAPI33.IMessage recurringmeeting, DateTime calendar_time)
        {
            MAPIRecurringCalendarEntry ret = null;
            DateTime StartDateTime, EndDateTime;
            MapiBinary RecurrenceData = null;
            int Offset = 0;
            // Three checks in order: the pattern says the day qualifies, the day was not deleted
            // or moved, and the moment falls within the occurrence's own hours. The end time is
            // exclusive.
            if (true == AppointmentIsDueAtTime(recurringmeeting, calendar_time, out StartDateTime, out EndDateTime, out RecurrenceData, out Offset))
            {
                if (false == AppointmentDeletedOrMovedAway(RecurrenceData, StartDateTime, EndDateTime, Offset))
                {
                    // The due check looks only at the day, so this step rejects moments before the
                    // start or at or after the end on that same day.
                    if (StartDateTime <= calendar_time && calendar_time < EndDateTime)
                    {
                        ret = CreateFromIMessage(recurringmeeting, StartDateTime, EndDateTime);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Check if a given recurring appointment is due at the given 
        /// calendar time (Called from CreateFromRecurrenceData)
        /// </summary>
        /// <param name="recurringmeeting">The base recurring appointment</param>
        /// <param name="calendar_time">The calendar time we are dealing with</param>
        /// <param name="expectedstarttime">What the recurring appointment's start time should be on that calendar time</param>
        /// <param name="expectedendtime">What the recurring appointment's end time should be on that calendar time</param>
        /// <param name="Data">The raw recurrence data in binary form</param>
        /// <param name="offset">The offset from the beginning of Data where the real recurrence data starts</param>
        /// <returns></returns>
        private static bool AppointmentIsDueAtTime(MAPI33.IMessage recurringmeeting, DateTime calendar_time, out DateTime expectedstarttime, out DateTime expectedendtime, out MapiBinary Data, out int offset)
        {
            bool ret = false;
            
            // When nothing is due, the outputs stay at 1 January 1601 with no data and offset 0.
            // Callers only use them when the method returns true.
            expectedstarttime = new DateTime(1601, 1, 1);
            expectedendtime = new DateTime(1601, 1, 1);
            offset = 0;
            Data = null;

            // First we find out what the base recurrence type is
            Tags[] recurrence_type = new Tags[1]
                {
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_TYPE
                };

            Value[] props;

            Error result = recurringmeeting.GetProps(recurrence_type, 0, out props);

            // Anything other than a single 32-bit integer, such as a missing or error value, means
            // not due.
            if (Error.SUCCESS == result && props.Length == 1 && props[0] is MapiInt32)
            {
                // The Recurrence type
                MAPIRecurrencePatterns.RecurrenceType recurrencetype = (MAPIRecurrencePatterns.RecurrenceType)(((MapiInt32)props[0]).Value);

                // Now set up for the actual recurrence properties
                Tags[] recurrenceprops = new Tags[5]
                {
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_PATTERN,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_START,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_END,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_START,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_END
                };

                Value[] recurrencedata;
                result = recurringmeeting.GetProps(recurrenceprops, 0, out recurrencedata);

                // Only the pattern's type is checked here. The four time values are cast directly,
                // so a missing one throws instead of returning false.
                if (Error.SUCCESS == result && recurrencedata.Length == 5 && recurrencedata[0] is MapiBinary)
                {
                    // Local version of recurrence start and end datetimes
                    DateTime recurrence_start = ((MapiSysTime)recurrencedata[3]).Value.ToLocalTime();
                    DateTime recurrence_end = ((MapiSysTime)recurrencedata[4]).Value.ToLocalTime();

                    // Local version of start and end datetimes
                    DateTime start = ((MapiSysTime)recurrencedata[1]).Value.ToLocalTime();
                    DateTime end = ((MapiSysTime)recurrencedata[2]).Value.ToLocalTime();

                    MAPIRecurrencePatterns.MAPIBaseRecurrencePattern the_pattern = null;
                    Data = (MapiBinary)recurrencedata[0];

                    // Only rtNone and unknown types leave the pattern null. For those, the method
                    // returns false.
                    switch (recurrencetype)
                    {
                        case MAPIRecurrencePatterns.RecurrenceType.rtNone:
                            ret = false; // not a recurring event at all
                            break;
                        case MAPIRecurrencePatterns.RecurrenceType.rtDaily:
                            the_pattern = MAPIRecurrencePatterns.MAPIDailyRecurrencePattern.CreateFromRecurrenceData(recurringmeeting, Data, start, end, recurrence_start, recurrence_end);
                            break;
                        case MAPIRecurrencePatterns.RecurrenceType.rtWeekly:
                            the_pattern = MAPIRecurrencePatterns.MAPIWeeklyRecurrencePattern.CreateFromRecurrenceData(recurringmeeting, Data, start, end, recurrence_start, recurrence_end);
                            break;
                        case MAPIRecurrencePatterns.RecurrenceType.rtMonthly:
                            the_pattern = MAPIRecurrencePatterns.MAPIMonthlyRecurrencePattern.CreateFromRecurrenceData(recurringmeeting, Data, start, end, recurrence_start, recurrence_end);
                            break;
                        case MAPIRecurrencePatterns.RecurrenceType.rtYearly:
                            the_pattern = MAPIRecurrencePatterns.MAPIYearlyRecurrencePattern.CreateFromRecurrenceData(recurringmeeting, Data, start, end, recurrence_start, recurrence_end);
                            break;
                        default:
                            ret = false; // type we dont know how to handle
                            break;
                    }

                    if (null != the_pattern)
                    {
                        // Just after midnight, an occurrence that crosses midnight began on the day before.
                        DateTime occurrence_day = calendar_time.Date;
                        bool due = the_pattern.OccursAt(calendar_time);
                        if (!due && end.TimeOfDay != TimeSpan.Zero && end.TimeOfDay < start.TimeOfDay && calendar_time.TimeOfDay <= end.TimeOfDay)
                        {
                            occurrence_day = occurrence_day.AddDays(-1);
                            due = the_pattern.OccursAt(occurrence_day + start.TimeOfDay);
                        }
                        if (due)
                        {
                            ret = true;
                            offset = the_pattern.ExceptionsOffset;
                            // The occurrence is placed on the day it began with the first
                            // occurrence's time of day; an occurrence that crosses midnight
                            // ends on the following day.
                            expectedstarttime = occurrence_day + start.TimeOfDay;

                            // if the end time is set to midnight, this is really for an all-day event
                            // so set the end time to just something before midnight. This will make 
                            // sure the next days all-day event from getting caught in the same range as
                            // today
                            TimeSpan realend = (end.TimeOfDay.Equals(TimeSpan.Zero) == true) ? new TimeSpan(23, 59, 59) : end.TimeOfDay;
                            
                            // Always add the full datetimes, because this may not be the day of the
                            // start or end dates.
                            expectedendtime = occurrence_day + realend;
                            if (expectedendtime < expectedstarttime)
                            {
                                expectedendtime = expectedendtime.AddDays(1);
                            }
                        }
                    }
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Round a given date-time to the nearest minute by setting 
        /// the seconds to zero
        /// </summary>
        /// <param name="time_to_round">The time you want to round</param>
        /// <returns></returns>
        private static DateTime RoundToMinutes(DateTime time_to_round)
        {
            // get rid of the seconds
            return new DateTime(time_to_round.Year, time_to_round.Month, time_to_round.Day, time_to_round.Hour, time_to_round.Minute, 0);
        }

        /// <summary>
        /// Check that a field of the given size at the given offset lies
        /// inside the recurrence data
        /// </summary>
        /// <param name="data">The raw recurrence data</param>
        /// <param name="offset">The offset of the field</param>
        /// <param name="size">The size of the field in bytes</param>
        /// <returns>True if the whole field can be read</returns>
        private static bool HasBytes(byte[] data, int offset, int size)
        {
            // Written as offset <= Length - size instead of offset + size <= Length, so a large
            // offset cannot overflow the sum. A null array or negative offset counts as too short.
            return null != data && offset >= 0 && offset <= data.Length - size;
        }

        /// <summary>
        /// The PR_RECURRENCE_UNMODIFIED flag will tell us if the base
        /// recurring meeting has ever been modified by the user. False means 
        /// that there are some exceptions to the recurrence times or dates
        /// </summary>
        /// <param name="recurringmeeting">The base recurring appointment IMessage</param>
        /// <returns></returns>
        private static bool RecurrenceModified(MAPI33.IMessage recurringmeeting)
        {
            bool ret = false;

            Tags[] unmodified_prop = new Tags[1]
                {
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_UNMODIFIED
                };

            Value[] props;

            Error result = recurringmeeting.GetProps(unmodified_prop, 0, out props);

            if (Error.SUCCESS == result && props.Length == 1 && props[0] is MapiBoolean)
            {
                // The property is stored as "unmodified", so it is inverted here. A missing or
                // non-boolean value is reported as not modified.
                ret = !(((MapiBoolean)props[0]).Value);
            }
            return ret;
        }

        /// <summary>
        /// If the given calendar appointment was deleted on the day that this
        /// meeting was a recurring event (first, last, or some date in between), then this method
        /// returns true, so the day is not included in the list of days this appointment occurs on.
        /// If a modified occurrence keeps the original start and end time, we return false and this
        /// appointment should be counted in the list of days the recurring event occurs on.
        /// </summary>
        /// <param name="Data">The recurrence data</param>
        /// <param name="StartDateTime">The date and time an appointment was supposed to start</param>
        /// <param name="EndDateTime">The date and time another occurrence of this appointment would end</param>
        /// <param name="Offset">The offset which the deleted/moved/exception date data starts at in Data</param>
        /// <returns>True if the appointment was deleted or moved away, False otherwise</returns>
        private static bool AppointmentDeletedOrMovedAway(MapiBinary Data, DateTime StartDateTime, DateTime EndDateTime, int Offset)
        {
            bool ret = false;

            // Missing or truncated data is treated as having no deleted days, so the occurrence
            // counts as taking place.
            if (null == Data || false == HasBytes(Data.Value, Offset, 2))
            {
                return false;
            }

            // there is a list of deleted days here
            short exceptions = BitConverter.ToInt16(Data.Value, Offset);

            if (0 == exceptions) 
            {
                return false; // no exceptions / modifications to this appointment
            }

            // step through the deleted dates
            for (int i = 0; i < exceptions; i++)
            {
                // Each entry in this list is 4 bytes, so the offset moves before every read. The
                // first step also skips the count field and whatever comes right after it, which
                // is why the offset starts 4 bytes early.
                Offset += 4;
                if (false == HasBytes(Data.Value, Offset, 4))
                {
                    return ret;
                }
                int NumMinutes = BitConverter.ToInt32(Data.Value, Offset);
                DateTime ExceptionDate = new DateTime(1601, 1, 1);
                // The stored value is a count of minutes since 1 January 1601. Only the date part
                // is kept, so a deleted entry removes the whole day, whatever its time.
                ExceptionDate = ExceptionDate.AddMinutes(NumMinutes);
                ExceptionDate = ExceptionDate.Date;
                DateTime sdt = StartDateTime.Date;
                // No break here: every entry is read, so the offset ends after the whole deleted
                // list whether or not a match was found.
                if (sdt == ExceptionDate)
                {
                    // this recurring event should not be included in the 
                    // list of days that it occurs on
                    ret = true;
                }
            }

            // One more 4-byte step moves past the last deleted entry and onto the count of the
            // modified list.
            Offset += 4; // now we are at the list of modified dates section
            
            // step through the moved/modified/exception records
            if (false == HasBytes(Data.Value, Offset, 2))
            {
                return ret;
            }
            exceptions = BitConverter.ToInt16(Data.Value, Offset);
            
            if (0 == exceptions)
            {
                return ret; // no exceptions / modifications
            }
            
            // hop over the ID list. These are just indices for the recipients
            Offset += (exceptions * 4);

            // Now, we have to hop over a bunch of unnecessary fields.
            Offset += 28;

            // So, the next 2 bytes are a count of the number of exceptions
            // defined for this recurring event. Next, for each exception
            // there is a record of this form
            // |Start Minutes (4 bytes)|End Minutes (4 bytes)|Original Start Minutes (4 bytes)|Override Flags (2 bytes)|
            // followed by one field for each flag that is set, in flag order: the subject (0x0001)
            // and the location (0x0010) are |string len|string len|string data (second len bytes)|,
            // every other field is 4 bytes

            if (false == HasBytes(Data.Value, Offset, 2))
            {
                return ret;
            }
            exceptions = BitConverter.ToInt16(Data.Value, Offset);
            
            if (0 == exceptions)
            {
                return ret; // no exceptions / modifications
            }
            
            // go back to before the exception count
            Offset -= 2;

            for (int i = 0; i < exceptions; i++)
            {
                // Each turn moves 4 bytes before reading; the turn before left the offset 4 bytes
                // short of this record.
                Offset += 4;
                StartEndRecord exception_record = new StartEndRecord();

                // now we are in the time part of the exception
                if (false == HasBytes(Data.Value, Offset, 8))
                {
                    return ret;
                }
                exception_record.StartTime = BitConverter.ToUInt32(Data.Value, Offset);
                DateTime ExceptionStartTime = new DateTime(1601, 1, 1);
                ExceptionStartTime = ExceptionStartTime.AddMinutes(exception_record.StartTime);

                // the End is stored in minutes the same way as the Start
                Offset += 4;
                exception_record.EndTime = BitConverter.ToUInt32(Data.Value, Offset);
                DateTime ExceptionEndTime = new DateTime(1601, 1, 1);
                ExceptionEndTime = ExceptionEndTime.AddMinutes(exception_record.EndTime);

                // The occurrence is built from local time-of-day values and the record is decoded
                // from minutes, so dropping the seconds lets two times that differ only in seconds
                // still count as equal.
                StartDateTime = RoundToMinutes(StartDateTime);
                ExceptionStartTime = RoundToMinutes(ExceptionStartTime);
                EndDateTime = RoundToMinutes(EndDateTime);
                ExceptionEndTime = RoundToMinutes(ExceptionEndTime);

                // A match sets the result back to false even when the deleted list matched this
                // day. A record that keeps the original start and end therefore keeps the
                // occurrence.
                if (StartDateTime == ExceptionStartTime && EndDateTime == ExceptionEndTime)
                {
                    // This recurring event still takes place at its original time,
                    // so it is included in the list of days that it occurs on
                    ret = false;
                }

                // Past the end, the original start and the override flags, then over the fields
                // that the flags announce, to 4 bytes short of the next record.
                if (false == HasBytes(Data.Value, Offset + 8, 2))
                {
                    return ret;
                }
                int overrides = BitConverter.ToUInt16(Data.Value, Offset + 8);
                Offset += 10;
                for (int flag = 0x0001; flag <= 0x0100; flag <<= 1)
                {
                    if (0 != (overrides & flag))
                    {
                        if (false == HasBytes(Data.Value, Offset, 4))
                        {
                            return ret;
                        }
                        Offset += (flag == 0x0001 || flag == 0x0010) ? 4 + BitConverter.ToUInt16(Data.Value, Offset + 2) : 4;
                    }
                }
                Offset -= 4;
            }
            return ret;
        }

        /// <summary>
        /// Create a recurring calendar appointment from the IMessage
        /// </summary>
        /// <param name="recurringmeeting">The Base Recurring Meeting IMessage</param>
        /// <param name="StartDate">The date when this appointment starts</param>
        /// <param name="EndDate">The date when another occurrence of this appointment would end</param>
        /// <returns>The created calendar entry or null.</returns>
        public static MAPIRecurringCalendarEntry CreateFromIMessage(MAPI33.IMessage recurringmeeting, DateTime StartDate, DateTime EndDate)
        {
            MAPIRecurringCalendarEntry ret = null;

            Tags[] desiredprops =
            {
                    Tags.PR_ENTRYID,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_START,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_END,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_SHOW_TIME_AS,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_LABEL,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_ALL_DAY,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_IS_RECURRING,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_KEYWORDS,
					Tags.PR_SUBJECT,
					global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_START,
                    global::ZentaTor.BriraTia.Outlook.MAPINamedPropTags.PR_RECURRENCE_END,
                    Tags.PR_STORE_ENTRYID,
                    Tags.PR_LONGTERM_ENTRYID_FROM_TABLE
            };

            Value[] props;

            // The result code is not checked. The two casts below assume the start and end slots
            // came back as system times.
            recurringmeeting.GetProps(desiredprops, 0, out props);

            // The PR_START and PR_END props we get back will be the occurrence times
            ((MapiSysTime)props[1]).Value = StartDate.ToUniversalTime();
            ((MapiSysTime)props[2]).Value = EndDate.ToUniversalTime();

            ret = CreateFromRow(props);
            return ret;
        }

        /// <summary>
        /// Create a recurring calendar entry from a row of MAPI properties.
        /// Null row fields are handled in the base calendar entry.
        /// </summary>
        /// <param name="row">A MAPI CalendarEntry row</param>
        public static MAPIRecurringCalendarEntry CreateFromRow(MAPI33.MapiTypes.Value[] row)
        {
            // The entry is built only when RowIsValid accepts the row; otherwise null is returned.
            if (RowIsValid(row) == true)
            {
                // 	Create a CalendarEntry out of the MapiCalendarEntry
                    return new MAPIRecurringCalendarEntry(row);
            }

            return null;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="row">The row of MAPI properties for this appointment</param>
        private MAPIRecurringCalendarEntry(MAPI33.MapiTypes.Value[] row)
            : base(row)
        {
        }
        #endregion
    }
}
