/*
 * Decides whether a moment falls on a monthly recurring appointment, either a fixed day number or
 * the nth weekday of the month, repeating every given number of months. CreateFromRecurrenceData
 * reads the interval, day mask and day value from fixed blob offsets and picks the kind and
 * exceptions offset. OccursAt runs the base range and time check, then the month interval test,
 * and then the day rule.
 */
using System;
using MAPI33;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
	/// <summary>
	/// Represents monthlyrecurrence pattern.
	/// </summary>
	class MAPIMonthlyRecurrencePattern : MAPIBaseRecurrencePattern
	{
		/// <summary>
		/// Selects between a fixed day of the month and an ordinal weekday. The value is chosen in
		/// CreateFromRecurrenceData.
		/// </summary>
		internal enum MonthlyRecurrenceType
		{
			nthDay = 0,
			nthTypeOfDay = 1
		}

		private long _Interval;
		/// <summary>
		/// Only used by the nthTypeOfDay rule.
		/// </summary>
		private DaysOfWeek _OccursOn;
		/// <summary>
		/// Holds a calendar day for nthDay and an ordinal from 1 to 5 for nthTypeOfDay.
		/// </summary>
		private uint _DayOfMonth;
		private MonthlyRecurrenceType _RecurrenceType;

		/// <summary>
		/// Redefines the virtual method OccursAt
		/// </summary>
		#region Public Methods
		public override bool OccursAt(DateTime DateTimeToCheck)
		{
			// The month count below is measured from the first start's month. For example, a March
			// start checked in the following January with interval 2 gives (1*12) + 1 - 3 = 10,
			// which is divisible by 2 and so passes the interval test.
			bool result = false;
			if (!base.OccursAt(DateTimeToCheck))
				return false;

			//get RecurrencePattern months
			int months =
				(DateTimeToCheck.Year - this.AppointmentStartTime.Year) * 12
				+ DateTimeToCheck.Month - this.AppointmentStartTime.Month;

			//if appointment is correct by months interval
			if ((months == 0) || months % _Interval == 0)
			{
				// If neither case matches, result stays false.
				switch (_RecurrenceType)
				{
					case MonthlyRecurrenceType.nthDay://ex. 29th day of the month
						// Clamps the stored day to the month's length, so day 31 matches the 30th
						// in a 30-day month and the 28th or 29th in February.
						result = (DateTimeToCheck.Day == Math.Min(_DayOfMonth
							, DateTime.DaysInMonth(DateTimeToCheck.Year, DateTimeToCheck.Month)));
						break;
					case MonthlyRecurrenceType.nthTypeOfDay://ex. second Thursday of the month
						// The stored value is the ordinal here, and 5 selects the last matching
						// weekday of the month.
						DateTime DateTimeResult = GetNthOccuranceOfDayInMonth(
							_DayOfMonth, 
							_OccursOn, 
							DateTimeToCheck.Year, 
							DateTimeToCheck.Month
						);
						result = (DateTimeResult.Date == DateTimeToCheck.Date);
						break;
				}
			}
			return result;
		}
		#endregion

		#region Static helper methods
		public static MAPIMonthlyRecurrencePattern CreateFromRecurrenceData(IMessage appointment, MapiBinary recurrencedata 
			, DateTime FirstStart, DateTime FirstEnd, DateTime RecurrenceStart, DateTime RecurrenceEnd)
		{
			// The interval, day mask and day value are read as 32-bit unsigned integers at byte
			// offsets 14, 22 and 26 of the blob.
			uint interval = BitConverter.ToUInt32(recurrencedata.Value, 14);
			uint dayOfWeekMask = BitConverter.ToUInt32(recurrencedata.Value, 22);
			uint dayOfMonth = BitConverter.ToUInt32(recurrencedata.Value, 26);
			int exceptionsOffset = 38;
			uint dayOfMonthOut = 0;
			DaysOfWeek dayOfWeekMaskOut = 0;
			MonthlyRecurrenceType recurrencetype = MonthlyRecurrenceType.nthDay;

			// At or above this threshold, the value at offset 22 is used as the day of month.
			// Otherwise offset 22 is a weekday mask, offset 26 is the ordinal, and the exceptions
			// offset grows to 42.
			if (dayOfMonth >= 0x2021)
			{
				dayOfMonthOut = dayOfWeekMask;
				recurrencetype = MonthlyRecurrenceType.nthDay;
			}
			else
			{
				dayOfWeekMaskOut = (DaysOfWeek)dayOfWeekMask;
				exceptionsOffset += 4;
				dayOfMonthOut = dayOfMonth;
				recurrencetype = MonthlyRecurrenceType.nthTypeOfDay;
			}

			// RecurrenceEnd becomes the pattern's last day. FirstStart anchors both the month
			// count and the time window.
			MAPIMonthlyRecurrencePattern pattern = new MAPIMonthlyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, exceptionsOffset
				, interval, dayOfWeekMaskOut, dayOfMonthOut, recurrencetype);

			return pattern;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor for monthly appointments
		/// Appointments which occurs each "interval" months
		/// </summary>
		public MAPIMonthlyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay, int exceptionsOffset
			, long interval, DaysOfWeek occursOn, uint dayOfMonth, MonthlyRecurrenceType recurrenceType)
			: base(AppointmentStartTime, AppointmentEndTime, lastDay, RecurrenceType.rtMonthly, exceptionsOffset)
		{
			// The values are stored unchecked, so an ordinal outside 1 to 5 only fails later, when
			// GetNthOccuranceOfDayInMonth throws.
			this._Interval = interval;
			this._OccursOn = occursOn;
			this._DayOfMonth = dayOfMonth;
			this._RecurrenceType = recurrenceType;
		}
		#endregion
	}
}
