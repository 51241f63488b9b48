/*
 * Tests a log utility's entry point, how the add-in takes back an event-log source held by another
 * log, and phrase lookup in the current language. The log utility tests run the utility on a copy
 * of an assembly in a fresh temp folder and then look for a message file beside that copy. The
 * event-log test starts OUTLOOK.exe under mono as a child process with its own home, mailbox and
 * file event log. Before the run it creates a folder for the outlook.exe source under another log,
 * and it checks that this folder moves to the application log.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.Localization;

namespace ZentaTor.Tests.Base
{
    [Collection("Settings")]
    public class LogAndLanguageTests
    {
        /// <summary>
        /// Each call copies the assembly into a new folder named by a GUID, so the copy's directory
        /// starts out empty; returns the copy's path.
        /// </summary>
        static string CopyToTemp(Type typeInAssembly)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, Path.GetFileName(typeInAssembly.Assembly.Location));
            File.Copy(typeInAssembly.Assembly.Location, path);
            return path;
        }

        [Fact]
        public void LogUtilsWritesTheMessageFileOfAnAssemblyWithCategories()
        {
            string assembly = CopyToTemp(typeof(LangLogCategories));
            ZentaTor.BriraTia.LogUtils.EntryPoint.Main(new[] { assembly });
            string mc = File.ReadAllText(assembly + ".categories.mc");
            // The first message has id 0x0, and the file uses bare \n line endings.
            Assert.Contains("MessageId=0x0\nLanguage=English\n", mc);
            foreach (string name in Enum.GetNames(typeof(LangLogCategories)))
                Assert.Contains("\n" + name.Replace('_', ' ') + "\n.\n", mc);
        }

        [Fact]
        public void LogUtilsWritesNothingForAnAssemblyWithoutCategories()
        {
            // The Dispatcher type's assembly is expected to give the utility no categories, so no
            // .mc file may appear.
            string assembly = CopyToTemp(typeof(System.Windows.Threading.Dispatcher));
            ZentaTor.BriraTia.LogUtils.EntryPoint.Main(new[] { assembly });
            Assert.False(File.Exists(assembly + ".categories.mc"));
        }

        [Fact]
        public void TheLogTakesItsSourceBackFromAnotherLogAndLeavesThatLog()
        {
            // Outlook with the add-in, in a home and event log of its own, where its source (outlook.exe) is
            // registered under another log: Mono's file event log keeps each source as a folder in its log's.
            string home = Path.Combine(TestEnvironment.AppData, "log-" + Guid.NewGuid().ToString("N"));
            // The other log holds a folder for its own source and one for outlook.exe, as Mono's
            // file event log lays them out.
            string other = Path.Combine(home, "log", "InTouch Test Other");
            Directory.CreateDirectory(Path.Combine(other, "InTouch Test Other"));
            Directory.CreateDirectory(Path.Combine(other, "outlook.exe"));
            File.Copy(Path.Combine(TestEnvironment.Root, "stubs", "Outlook", "mailbox.xml"), Path.Combine(home, "mailbox.xml"));
            Func<string, Process> outlook = args =>
            {
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.Root, "bin", "OUTLOOK.exe") + "\" " + args) { UseShellExecute = false };
                // HOME and XDG_CONFIG_HOME both point at the test home; the local: prefix puts
                // Mono's file event log under home/log.
                start.EnvironmentVariables["HOME"] = start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(home, "log");
                start.EnvironmentVariables["OUTLOOK_MAILBOX"] = Path.Combine(home, "mailbox.xml");
                return Process.Start(start);
            };
            using (Process register = outlook("/register"))
                Assert.True(register.WaitForExit(60000));
            using (Process running = outlook(""))
            {
                // Checks are made for up to 60 seconds; the process is killed before the assert,
                // so a timeout does not leave it running.
                bool logged = TestEnvironment.PumpUntil(() => Directory.Exists(Path.Combine(home, "log", LogConstants.ApplicationLogName, "outlook.exe")), 60000);
                running.Kill();
                Assert.True(logged);
            }
            // The source has to leave the other log, while that log's own source stays.
            Assert.False(Directory.Exists(Path.Combine(other, "outlook.exe")));
            Assert.True(Directory.Exists(Path.Combine(other, "InTouch Test Other")));
        }

        [Fact]
        public void PhrasesComeFromTheDefaultLanguageAndMissingOnesShowTheFallback()
        {
            Assert.Equal("Contacts", LanguageManager.Instance.CurrentLanguage["InTouchPanel_Title_PrimeContacts"]);
            // A phrase missing from the language gives "???".
            Assert.Equal("???", LanguageManager.Instance.CurrentLanguage["No_Such_Phrase"]);
        }
    }
}
