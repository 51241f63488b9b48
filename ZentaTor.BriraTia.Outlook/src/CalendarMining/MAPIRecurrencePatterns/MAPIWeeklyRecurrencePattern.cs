using System;
using MAPI33;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
	/// <summary>
	/// Represents a weekly recurrence Pattern
	/// </summary>
	class MAPIWeeklyRecurrencePattern : MAPIBaseRecurrencePattern
	{
		private DaysOfWeek _OccursOn;
		private uint _Interval;
		private DayOfWeek _FirstDayOfWeek;
		
		#region Public Methods
		public override bool OccursAt(DateTime DateTimeToCheck)
		{
			bool result = base.OccursAt(DateTimeToCheck);
			if(result)
			{
				//calculate current day of week
				DaysOfWeek CurrentDay = DateTimeToDaysOfWeek(ref DateTimeToCheck);

				//if appointment occurs in this day -> aggree
				if((this._OccursOn & CurrentDay) == CurrentDay)
				{
					DateTime firstWeekStart = this.AppointmentStartTime.Date.AddDays(-(((int)this.AppointmentStartTime.DayOfWeek - (int)_FirstDayOfWeek + 7) % 7));
					TimeSpan timeSpan = DateTimeToCheck - firstWeekStart;
					int remainingDays = 0;
					// Weeks are counted from the first day of the first start's week; weeks holds the quotient,
					// i.e. full weeks elapsed, e.g. 15 days gives 2.
					int weeks = Math.DivRem(timeSpan.Days, 7, out remainingDays);
					result = (weeks == 0) || (weeks % _Interval == 0);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		#endregion

		#region Static helper methods
		public static MAPIWeeklyRecurrencePattern CreateFromRecurrenceData(IMessage appointment, MapiBinary recurrencedata
			, DateTime FirstStart, DateTime FirstEnd, DateTime RecurrenceStart, DateTime RecurrenceEnd)
		{
			MAPIWeeklyRecurrencePattern pattern = null;
			uint interval = BitConverter.ToUInt32(recurrencedata.Value, 14);                
			// Only the low byte of the mask is read; Sunday to Saturday fit in bits 0 to 6.
			DaysOfWeek dayOfWeekMask = (DaysOfWeek)recurrencedata.Value[22];
			DayOfWeek firstDayOfWeek = (DayOfWeek)BitConverter.ToUInt32(recurrencedata.Value, 34);
			pattern = new MAPIWeeklyRecurrencePattern(FirstStart, FirstEnd, RecurrenceEnd, 38, interval, dayOfWeekMask, firstDayOfWeek);

			return pattern;
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Constructor for weekly schedules
		/// </summary>
		public MAPIWeeklyRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay, int exceptionsOffset
			, uint interval, DaysOfWeek occursOn, DayOfWeek firstDayOfWeek) : base(AppointmentStartTime, AppointmentEndTime, lastDay, RecurrenceType.rtWeekly, exceptionsOffset)
		{
			this._OccursOn = occursOn;
			this._Interval = interval;
			this._FirstDayOfWeek = firstDayOfWeek;
		}
		#endregion
	}
}
