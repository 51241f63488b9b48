/*
 * Models calendar time slots as presence values and builds them from a calendar. OutlookPresence
 * stores a state, start, duration and subject. Its PresenceState getter layers the current clock
 * over the stored state, so one object reports NotStarted, then its stored state, then Finished as
 * time passes. OutlookPresenceFactory walks an OOMCalendar and maps each entry's free/busy type to
 * a presence state. It returns one OutlookPresence for each entry whose mapped state is not Away.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Outlook.CalendarMining;

namespace ZentaTor.BriraTia.Outlook.Contacts.Presence
{
    public class OutlookPresence : IOutlookPresence
    {
        #region Properties

        private OutlookPresenceEnumeration _PresenceState;
        /// <summary>
        /// The value is worked out from the clock on every read: NotStarted before Start, Finished
        /// once Start + Duration has passed, otherwise the stored value. For Start 10:00 and
        /// Duration 1 hour, a read at 10:30 gives the stored state and a read at 11:00:01 gives
        /// Finished. The setter changes only the stored value, which GetRawPresenceState and Equals
        /// read.
        /// </summary>
        public OutlookPresenceEnumeration PresenceState
        {
            get
            {
                if (IsStarted())
                {
                    if (IsFinished())
                    {
                        return OutlookPresenceEnumeration.Finished;
                    }
                    return _PresenceState;
                }
                return OutlookPresenceEnumeration.NotStarted;
            }

            set
            {
                _PresenceState = value;
            }
        }

        private DateTime _Start;
        public DateTime Start
        {
            get { return _Start; }
            set { _Start = value; }
        }

        private TimeSpan _Duration;
        public TimeSpan Duration
        {
            get { return _Duration; }
            set { _Duration = value; }
        }

        private string _Subject;
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        #endregion

        #region Methods

        public bool IsFinished()
        {
            return IsFinished(DateTime.Now);
        }

        public bool IsFinished(DateTime by_time)
        {
            // The comparison is strict, so at exactly Start + Duration the slot is not yet
            // finished.
            return (Start + Duration < by_time);
        }

        public bool IsStarted()
        {
            return IsStarted(DateTime.Now);
        }

        public bool IsStarted(DateTime by_time)
        {
            // The comparison is inclusive, so a slot counts as started at exactly its Start time.
            return Start <= by_time;
        }

        public OutlookPresenceEnumeration GetRawPresenceState()
        {
            return _PresenceState;
        }

        public override string ToString()
        {
            // This uses the clock-derived PresenceState, so the text for one object can change
            // between calls. Start and end appear as times without dates.
            return string.Format("Subject: {0}\r\nStart: {1}\r\nEnd: {2}\r\nState:{3}\r\n", Subject, Start.ToLongTimeString(), (Start + Duration).ToLongTimeString(), PresenceState.ToString());
        }

        /// <summary>
        /// Equality compares the stored fields, taking the raw state rather than the clock-derived
        /// one. An object of any other type never matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            OutlookPresence other = obj as OutlookPresence;
            if (other == null)
            {
                return false;
            }
            if (other._Start != _Start)
            {
                return false;
            }
            if (other._Duration != _Duration)
            {
                return false;
            }
            if (other._PresenceState != _PresenceState)
            {
                return false;
            }
            if (other._Subject != _Subject)
            {
                return false;
            }
            return true;
        }

        internal OutlookPresence(OutlookPresenceEnumeration presenceState, DateTime start, TimeSpan duration, string subject)
        {
            _PresenceState = presenceState;
            _Start = start;
            _Duration = duration;
            _Subject = subject;
        }

        public OutlookPresence()
        {
        }

        #endregion
    }

    class OutlookPresenceFactory
    {
        /// <summary>
        /// Busy and Away map to themselves. Free, Tentative and any other value map to Free.
        /// </summary>
        static OutlookPresenceEnumeration _FreeBusyTypeToPresence(FreeBusyType freebusytype)
        {
            OutlookPresenceEnumeration result = OutlookPresenceEnumeration.Free;
            switch (freebusytype)
            {
                case FreeBusyType.Busy:
                    {
                        result = OutlookPresenceEnumeration.Busy;
                    } break;
                case FreeBusyType.Free:
                    {
                        result = OutlookPresenceEnumeration.Free;
                    } break;
                case FreeBusyType.Tentative:
                    {
                        result = OutlookPresenceEnumeration.Free;
                    } break;
                case FreeBusyType.Away:
                    {
                        result = OutlookPresenceEnumeration.Away;
                    } break;
                default:
                    {
                        result = OutlookPresenceEnumeration.Free;
                    } break;
            }
            return result;
        }

        public static IOutlookPresence[] OutlookPresenceFromOOMCalendar(
            OOMCalendar calendar)
        {
            List<IOutlookPresence> result = new List<IOutlookPresence>();
            // A null calendar gives an empty array rather than null.
            if (calendar != null)
            {
                OutlookPresenceEnumeration presence_enum;
                IOutlookPresence presence;
                foreach (OOMCalendarEntry calendar_entry in
                    calendar)
                {
                    presence_enum = _FreeBusyTypeToPresence(calendar_entry.GetFreeBusyType());
                    // Entries that map to Away are dropped, so the result can be shorter than the
                    // calendar.
                    if( OutlookPresenceEnumeration.Away != presence_enum )
                    {
                        // Duration is end minus start, so an entry whose end precedes its start
                        // gets a negative duration.
                        presence =
                            new OutlookPresence(
                                presence_enum,
                                calendar_entry.GetStartTime(),
                                calendar_entry.GetEndTime() - calendar_entry.GetStartTime(),
                                calendar_entry.GetTopic());
                        result.Add(presence);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
