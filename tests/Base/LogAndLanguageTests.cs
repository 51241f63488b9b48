using System;
using System.IO;
using Xunit;
using ZentaTor.Localization;

namespace ZentaTor.Tests.Base
{
    [Collection("Settings")]
    public class LogAndLanguageTests
    {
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
            Assert.Contains("MessageId=0x0\nLanguage=English\n", mc);
            foreach (string name in Enum.GetNames(typeof(LangLogCategories)))
                Assert.Contains("\n" + name.Replace('_', ' ') + "\n.\n", mc);
        }

        [Fact]
        public void LogUtilsWritesNothingForAnAssemblyWithoutCategories()
        {
            string assembly = CopyToTemp(typeof(System.Windows.Threading.Dispatcher));
            ZentaTor.BriraTia.LogUtils.EntryPoint.Main(new[] { assembly });
            Assert.False(File.Exists(assembly + ".categories.mc"));
        }

        [Fact]
        public void TheLogTakesItsSourceBackFromAnotherLogAndLeavesThatLog()
        {
            // The source is named as the log names it: the entry assembly's file, else the process's.
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            string source = (entry == null ? Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                : Path.GetFileName(entry.CodeBase)).ToLower();
            if (System.Diagnostics.EventLog.SourceExists(source))
                System.Diagnostics.EventLog.DeleteEventSource(source);
            System.Diagnostics.EventLog.CreateEventSource(source, "InTouch Test Other");
            System.Diagnostics.EventLog.WriteEntry(source, "kept");
            // A closed type of its own, so its log is set up here.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ZentaTor.BriraTia.LogUtils.ApplicationLog<DayOfWeek>).TypeHandle);
            Assert.Equal(ZentaTor.BriraTia.LogUtils.LogConstants.ApplicationLogName, System.Diagnostics.EventLog.LogNameFromSourceName(source, "."));
            Assert.True(System.Diagnostics.EventLog.Exists("InTouch Test Other"));
        }

        [Fact]
        public void PhrasesComeFromTheDefaultLanguageAndMissingOnesShowTheFallback()
        {
            Assert.Equal("Contacts", LanguageManager.Instance.CurrentLanguage["InTouchPanel_Title_PrimeContacts"]);
            Assert.Equal("???", LanguageManager.Instance.CurrentLanguage["No_Such_Phrase"]);
        }
    }
}
