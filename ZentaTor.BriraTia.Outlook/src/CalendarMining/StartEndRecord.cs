/*
 * Holds a pair of unsigned 32-bit start and end times as a value type.
 */
namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    internal struct StartEndRecord
    {
        public uint StartTime;
        public uint EndTime;
    }
}
