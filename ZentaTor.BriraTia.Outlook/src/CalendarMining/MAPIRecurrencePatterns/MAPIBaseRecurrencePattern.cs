/*
 * Provides the state and time checks that the recurrence pattern types build on. That state is the
 * first occurrence's start and end, the series' last day, the recurrence kind and an exceptions
 * offset, all set once by the protected constructor and only read afterwards. Each derived pattern
 * calls OccursAt here first, which accepts a moment only when its date lies within the series and
 * its time of day lies in the appointment's window. The derived pattern then applies its own day
 * test. DateTimeToDaysOfWeek and GetNthOccuranceOfDayInMonth serve those day tests by turning
 * dates into day bits and finding the nth or last matching day of a month.
 */
using System;
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.CalendarMining.MAPIRecurrencePatterns
{
	/// <summary>
	/// Encapsulates generic attributes and behaviors to build a Recurrence pattern.
	/// </summary>
	abstract class MAPIBaseRecurrencePattern
	{
		/// <summary>
		/// Each day is a separate bit, so one value can hold several days at once, and tests use
		/// bitwise AND against a single-day value.
		/// </summary>
		[Flags]
		internal enum DaysOfWeek
		{
			OccursSunday = 1 << 0,
			OccursMonday = 1 << 1,
			OccursTuesday = 1 << 2,
			OccursWednesday = 1 << 3,
			OccursThursday = 1 << 4,
			OccursFriday = 1 << 5,
			OccursSaturday = 1 << 6,
		}

		private RecurrenceType _RecurrenceType;
		private DateTime _AppointmentStartTime;
		private DateTime _AppointmentEndTime;
		private DateTime _LastDay;
		private int _ExceptionsOffset;

		#region Helper Methods
		/// <summary>
		/// Maps a DayOfWeek to the single matching bit. Because the switch covers all seven days,
		/// the default branch is never reached for a valid DateTime.
		/// </summary>
		internal static DaysOfWeek DateTimeToDaysOfWeek(ref DateTime DateTimeToCheck)
		{
			DaysOfWeek Result = DaysOfWeek.OccursSunday;
			switch (DateTimeToCheck.DayOfWeek)
			{
				case DayOfWeek.Sunday:
					Result = DaysOfWeek.OccursSunday;
					break;
				case DayOfWeek.Monday:
					Result = DaysOfWeek.OccursMonday;
					break;
				case DayOfWeek.Tuesday:
					Result = DaysOfWeek.OccursTuesday;
					break;
				case DayOfWeek.Wednesday:
					Result = DaysOfWeek.OccursWednesday;
					break;
				case DayOfWeek.Thursday:
					Result = DaysOfWeek.OccursThursday;
					break;
				case DayOfWeek.Friday:
					Result = DaysOfWeek.OccursFriday;
					break;
				case DayOfWeek.Saturday:
					Result = DaysOfWeek.OccursSaturday;
					break;
				default:
					Result = DaysOfWeek.OccursSunday;
					break;
			}

			return Result;
		}

		/// <summary>
		/// Searches the month for the day occurring in "daysOfWeek" whose ordinal number is "instance" (5 means the last one)
		/// </summary>
		internal DateTime GetNthOccuranceOfDayInMonth(uint instance, DaysOfWeek daysOfWeek, int year, int month)
		{
			// Starts from the first of the month and always returns a date inside that month for
			// instances 1 to 5.
			DateTime DateTimeResult = new DateTime(year, month, 1);
			uint CurentOccuranceNumber = 1;
			bool InstanceFound = false;

			// Instances 1 to 4 count forward from the 1st. Instance 5 means the last match and
			// searches backward from the month's final day.
			switch(instance)
			{
				case 1:
				case 2:
				case 3:
				case 4:
					do
					{					
						DaysOfWeek CurrentDay = DateTimeToDaysOfWeek(ref DateTimeResult);				
						if ((CurrentDay & daysOfWeek) != 0)
						{
							// Any day matching any bit in the mask is counted. For example, if the
							// 1st is a Wednesday and the mask is Monday with instance 2, Monday
							// the 6th counts as 1 and Monday the 13th is returned.
							InstanceFound = (CurentOccuranceNumber == instance);
							CurentOccuranceNumber++;
						}

						if (!InstanceFound)
							DateTimeResult = DateTimeResult.AddDays(1);
					}
					while(!InstanceFound);
					break;
				case 5:
					// Moves to the month's last day, for example the 30th in a 30-day month, and
					// then steps back one day at a time until a day's bit is in the mask.
					DateTimeResult = DateTimeResult.AddDays(DateTime.DaysInMonth(year,month) - 1);
					do
					{
						DaysOfWeek CurrentDay = DateTimeToDaysOfWeek(ref DateTimeResult);
						if ((CurrentDay & daysOfWeek) != 0)
							InstanceFound = true;
						else
							DateTimeResult = DateTimeResult.AddDays(-1);
					}
					while(!InstanceFound);
					break;
				default:
					// Instances 0 and anything above 5 end here with an exception instead of a
					// date.
					throw new ZentaTor.BriraTia.Model.Error.PhoneStarModelException("invalid instance - <1 or >5");
			}

			return DateTimeResult;
		}  
		#endregion

		#region Public Methods
		public virtual bool OccursAt(DateTime DateTimeToCheck)
		{
			// A midnight end time is read as 23:59:59, so an appointment ending at 00:00 matches
			// any later time on its own day.
			TimeSpan EndTime = (AppointmentEndTime.TimeOfDay.Equals(TimeSpan.Zero)) ?
				(EndTime = new TimeSpan(23, 59, 59)) : AppointmentEndTime.TimeOfDay;

			// Only dates are compared, so both the first start day and LastDay are included
			// whatever their times of day.
			bool OccursInRange = DateTimeToCheck.Date >= AppointmentStartTime.Date
				&& DateTimeToCheck.Date <= this.LastDay.Date;
			// An end time of day before the start is on the next day, so the evening part matches.
			bool OccursAtTime = DateTimeToCheck.TimeOfDay >= AppointmentStartTime.TimeOfDay
				&& (DateTimeToCheck.TimeOfDay <= EndTime || EndTime < AppointmentStartTime.TimeOfDay);

			// A moment outside the date range is rejected even when its time of day fits.
			if (OccursInRange)
				return OccursAtTime;

			return false;
		}
		
		#endregion

		#region Public Properties
		public DateTime AppointmentStartTime
		{
			get { return _AppointmentStartTime; }
		}

		public DateTime AppointmentEndTime
		{
			get { return _AppointmentEndTime; }
		}

		public RecurrenceType RecurrenceType
		{
			get { return _RecurrenceType; }
		}

		public int ExceptionsOffset
		{
			get { return _ExceptionsOffset; }
		}

		public DateTime LastDay
		{
			get { return _LastDay; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Stores the values as given without checking them. The derived constructors pass their
		/// own RecurrenceType here.
		/// </summary>
		protected MAPIBaseRecurrencePattern(DateTime AppointmentStartTime, DateTime AppointmentEndTime, DateTime lastDay, RecurrenceType recurrencetype, int exceptionsOffset)
		{
			_RecurrenceType = recurrencetype;
			_AppointmentEndTime = AppointmentEndTime;
			_AppointmentStartTime = AppointmentStartTime;
			_ExceptionsOffset = exceptionsOffset;
			_LastDay = lastDay;
		}
		#endregion
	}
}
