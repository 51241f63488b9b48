/*
 * Pairs the presence slots read from a calendar with the calendar folder they came from. Presence
 * starts as an empty array and rejects null, while CalendarFolder may be null.
 */
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    public class PresenceCalendarPair
    {
        IOutlookPresence[] _presence = new IOutlookPresence[0];
        public IOutlookPresence[] Presence
        {
            get { return _presence; }
            set 
            {
                if (value == null)
                {
                    throw new System.NullReferenceException();
                }
                _presence = value; 
            }
        }

        IMAPIFolder _calendarFolder = null;
        public IMAPIFolder CalendarFolder
        {
            get { return _calendarFolder; }
            set { _calendarFolder = value; }
        }
    }
}
