using System;
using System.Runtime.InteropServices;

namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// HighResolution Timer class uses the Win32 API QueryPerformance* 
    /// to improve the timer accuracy if the system supports the high performance
    /// counters (actually if it doesn't it collapses to the regular timer).
    /// The class exposes the timer frequency and the current value of the counter.
    /// Neither has any meaning if considered apart.
    /// </summary>
    public class HighResTimer
    {
        private const string lib = "kernel32.dll";
        bool isPerfCounterSupported;
        long frequency;
        long startValue;
        [DllImport(lib, EntryPoint = "QueryPerformanceCounter")]
        private static extern int QueryPerformanceCounter(ref long count);
        [DllImport(lib, EntryPoint = "QueryPerformanceFrequency")]
        private static extern int QueryPerformanceFrequency(ref long frequency);
        /// <summary>
        /// Ticks per second: the performance counter rate, or 1000 when falling back to TickCount
        /// milliseconds.
        /// </summary>
        public long Frequency { get { return frequency; } } // counts per second
        public long StartValue { get { return startValue; } }
        public long Value
        {
            get
            {
                long timer;
                if (isPerfCounterSupported)
                {
                    timer = 0;
                    // The return value is not checked; on failure timer stays 0.
                    QueryPerformanceCounter(ref timer);
                    return (timer);
                }
                else
                    return (Environment.TickCount);
            }
        }

        public HighResTimer()
        {
            try
            {
                int result = QueryPerformanceFrequency(ref frequency);

                // A reported rate of exactly 1000 is handled like the millisecond fallback.
                if (result != 0 && frequency != 1000)
                {
                    // Performance counter is supported
                    isPerfCounterSupported = true;
                }
                else
                {
                    frequency = 1000; // Use regular timer val
                }
            }
            catch
            {
                frequency = 1000; // Use regular timer val
            }
            // Set last, after isPerfCounterSupported is known, so StartValue comes from the same
            // clock as later Value reads.
            startValue = Value; // Remember the starting value
        }
    }   
}
