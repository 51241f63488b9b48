/*
 * Decides whether a moment falls on a daily recurring appointment, either every n days counted
 * from the first start or every Monday to Friday. CreateFromRecurrenceData reads the period from
 * the recurrence blob and chooses between the two constructors. OccursAt applies the base range
 * and time-window check before the day rule.
 */
using System;
using MAPI33;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
	/// <summary>
	/// Represents a Daily recurrence pattern.
	/// </summary>
	class MAPIDailyRecurrencePattern : MAPIBaseRecurrencePattern
	{
		/// <summary>
		/// Selects which rule OccursAt applies. Each constructor fixes it.
		/// </summary>
		internal enum DailyRecurrenceType
		{
			weekdays = 0,
			ndays = 1
		}

		private DailyRecurrenceType _DailyRecurrenceType;
		private long _Interval;

		#region Public Methods
		public override bool OccursAt(DateTime DateTimeToCheck)
		{
			bool result = false;
			if (!base.OccursAt(DateTimeToCheck))
				return false;
			
			switch (this._DailyRecurrenceType)
			{
				case DailyRecurrenceType.ndays:
					// The base check has already required the time of day to be at or after the
					// start time, so Days equals the number of calendar days since the first
					// start. For example, a Monday 09:00 start checked on Thursday at 10:00 gives
					// 3 days, which matches an interval of 3.
					TimeSpan deltaTimespan = (DateTimeToCheck - this.AppointmentStartTime);
					result = ( deltaTimespan.Days == 0 )
						|| ( deltaTimespan.Days % _Interval == 0);
					break;

				case DailyRecurrenceType.weekdays:
					// Only Saturday and Sunday are rejected. The interval plays no part in this
					// rule.
					switch (DateTimeToCheck.DayOfWeek)
					{
						case DayOfWeek.Sunday:
						case DayOfWeek.Saturday:
							result = false;
							break;
						default:
							result = true;
							break;
					}
					break;
				default:
					throw new ZentaTor.BriraTia.Model.Error.PhoneStarModelException("Invalid daily recurrence type!");
			}

			return result;
		}
		#endregion

		#region Static helper methods
		public static MAPIDailyRecurrencePattern CreateFromRecurrenceData(IMessage appointment, MapiBinary recurrencedata 
			, DateTime FirstStart, DateTime FirstEnd, DateTime RecurrenceStart, DateTime RecurrenceEnd)
		{
			MAPIDailyRecurrencePattern pattern = null;

			// Reads a 32-bit unsigned value at byte 14 of the recurrence blob.
			uint period = BitConverter.ToUInt32(recurrencedata.Value, 14);                
			// A period of 1 builds the weekday pattern with exceptions offset 38. Any other value
			// is read as minutes and becomes the ndays pattern with offset 34.
			if (period == 1)
			{
				pattern = new MAPIDailyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, 38);
			}
			else
			{
				long remainder = 0;
				// Converts minutes to whole days and drops the remainder. For example, 2880
				// minutes gives an interval of 2 days, and 3000 also gives 2.
				long nindays = Math.DivRem(period, 1440, out remainder);
				pattern = new MAPIDailyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, 34, nindays);
			}


			return pattern;
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Constructor for daily appointments
		/// Appointments which occurs each each "interval" days
		/// </summary>
		public MAPIDailyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay, int exceptionsOffset, long interval)
			: base(AppointmentStartTime, AppointmentEndTime, lastDay, RecurrenceType.rtDaily, exceptionsOffset)
		{
			// RecurrenceEnd from the factory becomes lastDay, which bounds the base range check.
			this._DailyRecurrenceType = DailyRecurrenceType.ndays;
			this._Interval = interval;
		}
		
		/// <summary>
		/// Constructor for week day appointments
		/// </summary>
		public MAPIDailyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay, int exceptionsOffset)
			: base(AppointmentStartTime, AppointmentEndTime, lastDay,RecurrenceType.rtDaily, exceptionsOffset)
		{
			// The interval is set to 1 but is not read by the weekdays rule.
			this._DailyRecurrenceType = DailyRecurrenceType.weekdays;
			this._Interval = 1;
		}
		#endregion
	}
}
