using System;
using System.Diagnostics;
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

        /// <summary>The checkout's root: the folder holding Directory.Build.props.</summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Directory.Build.props")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// Starts OUTLOOK as run-outlook.sh does, detached from this process: Mono names its own child processes
        /// by their path, so only a detached one is found by the name OUTLOOK, as the Outlook service looks for it.
        /// </summary>
        public static bool StartOutlook()
        {
            string script = Path.Combine(Root, "stubs", "Outlook", "App", "run-outlook.sh");
            Process.Start(new ProcessStartInfo("/bin/sh", "-c '\"" + script + "\" >/dev/null 2>&1 &'") { UseShellExecute = false }).WaitForExit();
            return PumpUntil(() => Process.GetProcessesByName("OUTLOOK").Length > 0, 60000);
        }

        public static void StopOutlook()
        {
            foreach (Process outlook in Process.GetProcessesByName("OUTLOOK"))
            {
                outlook.Kill();
                outlook.WaitForExit(5000);
            }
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
