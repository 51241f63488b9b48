using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

// The parts keep process-wide singletons (settings, language, timers, stand-in programs): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZentaTor.Tests
{
    /// <summary>
    /// Gives the test process its own settings folder (AppData is $XDG_CONFIG_HOME under Mono) before the
    /// configuration singleton first reads it, and pumps the current thread's message loop, which runs the
    /// work queued on a dispatcher created on this thread.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "intouch-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        public static string SettingsDir
        {
            get { return Path.Combine(AppData, "Minotra", "InTouch"); }
        }

        public static bool PumpUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
