using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

// The parts keep process-wide singletons (settings, language, timers, stand-in programs): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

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

        /// <summary>Sets the folder as the test assembly loads, before any test can touch the configuration.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize() { }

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

        private static Process _outlook;

        /// <summary>
        /// Starts OUTLOOK as run-outlook.sh does, detached from this process: Mono names its own child processes
        /// by their path, so only a detached one is found by the name OUTLOOK, as the Outlook service looks for it.
        /// Waits for this one (other checkouts may run an OUTLOOK of their own) through /proc, not a Process:
        /// Mono keeps the name it first read for a process while any Process object holds it, so one taken
        /// before the exec would hide OUTLOOK from the service.
        /// </summary>
        public static bool StartOutlook()
        {
            string script = Path.Combine(Root, "stubs", "Outlook", "App", "run-outlook.sh");
            int pid;
            using (var sh = Process.Start(new ProcessStartInfo("/bin/sh", "-c '\"" + script + "\" >/dev/null 2>&1 & echo $!'")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                pid = int.Parse(sh.StandardOutput.ReadLine());
                sh.WaitForExit();
            }
            bool started = PumpUntil(() =>
            {
                try { return File.ReadAllText("/proc/" + pid + "/comm").Trim() == "OUTLOOK"; }
                catch (IOException) { return false; }
            }, 60000);
            if (started)
                _outlook = Process.GetProcessById(pid);
            return started;
        }

        /// <summary>Stops the OUTLOOK this process started, if it runs.</summary>
        public static void StopOutlook()
        {
            if (_outlook == null)
                return;
            try { _outlook.Kill(); }
            catch (InvalidOperationException) { }
            _outlook.WaitForExit(5000);
            _outlook = null;
        }

        /// <summary>When a dialog of type T (and class name) opens, modally in its own loop, answers it as the user does:
        /// fills it in, then presses the button given, else its accept button, its OK button or its cancel button.</summary>
        public static void WhenShown<T>(Action<T> fill, Func<T, Button> press = null, string class_name = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (class_name == null || f.GetType().Name == class_name));
                if (form == null)
                    return;
                timer.Dispose();
                fill(form);
                (press != null ? press(form) : (Button)form.AcceptButton
                    ?? All<Button>(form).FirstOrDefault(b => b.DialogResult == DialogResult.OK) ?? (Button)form.CancelButton).PerformClick();
            };
            timer.Start();
        }

        /// <summary>The controls of type T below root, each before its own children.</summary>
        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T t in All<T>(c))
                    yield return t;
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
