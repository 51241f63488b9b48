/*
 * Decides whether a moment falls on a yearly recurring appointment in a fixed month, either on a
 * day number or on the nth weekday of that month. CreateFromRecurrenceData turns a minute offset
 * from the blob into a month number and picks the kind, day values and exceptions offset. OccursAt
 * runs the base range and time check, then requires the moment's month to equal the stored month,
 * then applies the day rule. Whether a year matches is decided only by the base date range.
 */
using System;
using MAPI33;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
	/// <summary>
	/// Represents a yearly recurrence pattern.
	/// </summary>
    internal class MAPIYearlyRecurrencePattern : MAPIBaseRecurrencePattern
    {
        /// <summary>
        /// Chooses between a fixed day number and an ordinal weekday inside the stored month.
        /// </summary>
        internal enum YearlyRecurrenceType
        {
            nthDayOfMonth = 0,
            nthTypeOfDayOfMonth = 1
        }

        /// <summary>
        /// Holds a calendar month from 1 to 12, derived in CreateFromRecurrenceData.
        /// </summary>
        private int _Month;
        private DaysOfWeek _OccursOn;
        /// <summary>
        /// Holds a day number for nthDayOfMonth and an ordinal from 1 to 5 for nthTypeOfDayOfMonth.
        /// </summary>
        private uint _DayOfMonth;
        private YearlyRecurrenceType _RecurrenceType;

        #region Public Methods
        /// <summary>
        /// Any moment outside the stored month returns false before the day rule runs.
        /// </summary>
        public override bool OccursAt(DateTime DateTimeToCheck)
        {
            bool result = false;
            if (!base.OccursAt(DateTimeToCheck))
                return false;

            //if yearly event is occured this month
            if (this._Month == DateTimeToCheck.Month)
            {
                switch (this._RecurrenceType)
                {
                    case YearlyRecurrenceType.nthDayOfMonth://ex. 12March
                        // Requires an exact day number. The day is not clamped to the month's
                        // length.
                        result = DateTimeToCheck.Day == (long)this._DayOfMonth;
                        break;
                    case YearlyRecurrenceType.nthTypeOfDayOfMonth://ex. second Thursday of the March
                        // Finds the nth weekday of the stored month in the checked year and
                        // compares dates only, ignoring the time of day.
                        DateTime DateTimeResult = GetNthOccuranceOfDayInMonth(this._DayOfMonth, this._OccursOn, DateTimeToCheck.Year, DateTimeToCheck.Month);
                        result = (DateTimeResult.Date == DateTimeToCheck.Date);
                        break;
                }
            }
            return result;
        }
        #endregion

        #region Static helper methods
		public static MAPIYearlyRecurrencePattern CreateFromRecurrenceData(IMessage appointment, MapiBinary recurrencedata 
			, DateTime FirstStart, DateTime FirstEnd, DateTime RecurrenceStart, DateTime RecurrenceEnd)
		{
			// The signed 32-bit value at byte 10 is a number of minutes counted from the start of
			// the year.
			int monthnumber = BitConverter.ToInt32(recurrencedata.Value, 10);
			uint dayOfWeekMask = BitConverter.ToUInt32(recurrencedata.Value, 22);
			uint dayOfMonth = BitConverter.ToUInt32(recurrencedata.Value, 26);

			//calculate month - check if it is Feb and February has 28/29 days and of Feb has leap year
			DateTime datetime = new DateTime(RecurrenceStart.Year, 1, 1);
			// Places those minutes in RecurrenceStart's year to find the month. For example, 44640
			// minutes is 31 days, which lands on February 1 and gives month 2.
			datetime = datetime.AddMinutes(monthnumber);
			// Adds a day in leap years past January. For example, 84960 minutes (59 days) lands on
			// February 29, and the added day moves it to March 1, giving month 3.
			if (DateTime.IsLeapYear(datetime.Year))
			{
				if (datetime.Month > 1)
					datetime = datetime.AddDays(1);
			}
			monthnumber = datetime.Month;

			DaysOfWeek dayOfWeekMaskOut = 0;
			YearlyRecurrenceType recurrenceType = YearlyRecurrenceType.nthDayOfMonth;
			MAPIYearlyRecurrencePattern pattern = null;
			int exceptionsOffset = 38;

			// Uses the same threshold test as the monthly pattern. In this branch the value read
			// at offset 22 is passed as the day of month and the exceptions offset stays 38.
			if (dayOfMonth >= 0x2021)
			{
				recurrenceType = YearlyRecurrenceType.nthDayOfMonth;
				pattern = new MAPIYearlyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, monthnumber
					, dayOfWeekMask, recurrenceType, exceptionsOffset);
			}
			else
			{
				recurrenceType = YearlyRecurrenceType.nthTypeOfDayOfMonth;
				dayOfWeekMaskOut = (DaysOfWeek)dayOfWeekMask;
				// The ordinal-weekday layout moves the exceptions offset to 42.
				exceptionsOffset += 4;
				pattern = new MAPIYearlyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, monthnumber
					, dayOfMonth, dayOfWeekMaskOut, recurrenceType, exceptionsOffset);
			}

			return pattern;
		}
		#endregion

        #region Constructors
        /// <summary>
        /// Creates YearlyRecurrencePattern by specified month and its day
        /// </summary>
        public MAPIYearlyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay
			, int month, uint dayOfMonth, YearlyRecurrenceType recurrenceType, int offset)
            : base(AppointmentStartTime, AppointmentEndTime, lastDay, RecurrenceType.rtYearly, offset)
        {
            // Clears the day mask because the fixed-day rule never reads it.
            this._Month = month;
            this._OccursOn = 0;
            this._DayOfMonth = dayOfMonth;
            this._RecurrenceType = recurrenceType;
        }

        /// <summary>
        /// Defines YealRecurrencePattern by month and specified count of specified day
        /// ex. second Thursday of the march
        /// </summary>
        public MAPIYearlyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay
			, int month, uint CountOfDay, DaysOfWeek occursOn, YearlyRecurrenceType recurrenceType, int offset)
            : base(AppointmentStartTime, AppointmentEndTime, lastDay, RecurrenceType.rtYearly, offset)
        {
            // CountOfDay is the ordinal passed to GetNthOccuranceOfDayInMonth, where 5 means the
            // last matching weekday.
            this._Month = month;
            this._OccursOn = occursOn;
            this._DayOfMonth = CountOfDay;
            this._RecurrenceType = recurrenceType;
        }
        #endregion
    }
}
