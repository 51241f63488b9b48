/*
 * Declares a callback type that takes a single OOMCalendar for calendar update notifications.
 */
namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    public delegate void CalendarUpdateEvent(OOMCalendar calendar);
}
