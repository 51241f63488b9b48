using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Outlook.Scheduler
{
    /// <summary>
    /// Schedules call-back reminders as Outlook appointments.
    /// </summary>
    public interface IOutlookScheduler : IScheduler
    {
    }
}
