/*
 * Checks the language manager against the built language libraries. Every key in the Italian
 * dictionary must have English text. A counted phrase must take its one or many form. Loading
 * German must raise LanguageChanged, and an Italian gap must fall back to English. A missing
 * library, or one without a language, must end in LanguageError while the default stays current.
 * The localization directory in the shared settings is reset both when each test starts and when
 * it is disposed, and the default language is reloaded, so one test's changes to the directory or
 * the language don't carry into the next.
 */
using System;
using System.IO;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.Localization;

namespace ZentaTor.Tests.Localization
{
    [Collection("Settings")]
    public class LanguageTests : IDisposable
    {
        /// <summary>
        /// The process-wide configuration is cast to its language section, so a directory set here
        /// is the one LanguageManager reads. That is also why the class sits in the "Settings"
        /// collection.
        /// </summary>
        static readonly LanguageSection Section = (LanguageSection)PhoneStarConfiguration.Instance;

        // The language libraries are built into bin/localization under the repository root.
        static string BuiltLocalizationDir()
        {
            return Path.Combine(TestEnvironment.Root, "bin", "localization");
        }

        /// <summary>
        /// Each test starts from the built directory, because two of the tests point the section
        /// somewhere else.
        /// </summary>
        public LanguageTests() { Section.LocalizationDir = BuiltLocalizationDir(); }

        public void Dispose()
        {
            Section.LocalizationDir = BuiltLocalizationDir();
            // Reloading the default language after a test switched to German or Italian leaves
            // later tests with English as current.
            LanguageManager.Instance.LoadLanguage(LanguageId.Default);
        }

        [Fact]
        public void EveryPhraseOfTheDictionaryKeyListHasItsEnglishText()
        {
            // The Italian localization's Dictionary.Designer.cs lists the keys by name, one property each.
            Type keys = Type.GetType("ZentaTor.BriraTia.ItalianLocalization.Dictionary, Language(it-IT)")
                ?? System.Reflection.Assembly.LoadFrom(Path.Combine(BuiltLocalizationDir(), "Language(it-IT).dll")).GetType("ZentaTor.BriraTia.ItalianLocalization.Dictionary");
            // Names of keys without English text are collected, so a failure lists all of them at
            // once.
            var missing = new System.Collections.Generic.List<string>();
            // A resource Designer class exposes its keys as internal static string properties. The
            // type check skips its ResourceManager and Culture properties, which are not strings.
            foreach (var key in keys.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                if (key.PropertyType == typeof(string) && LanguageManager.Instance.DefaultLanguage[key.Name] == "???")
                    missing.Add(key.Name);
            Assert.Empty(missing);
        }

        [Fact]
        public void CountedPhraseTakesTheOneFormForOne()
        {
            ILanguage lang = LanguageManager.Instance.DefaultLanguage;
            // The count picks the form: 1 gives "1 missed call", and 3 gives "3 missed calls".
            Assert.Equal("1 missed call", lang.FormWithCount("InTouchPlugin_MissedCallsButton_MissedCallsActive", 1));
            Assert.Equal("3 missed calls", lang.FormWithCount("InTouchPlugin_MissedCallsButton_MissedCallsActive", 3));
        }

        [Fact]
        public void SwitchingLanguageLoadsItsAssemblyAndRaisesLanguageChanged()
        {
            // changedTo starts at Default, so it only equals German if the handler ran with the
            // new language.
            LanguageId changedTo = LanguageId.Default;
            LanguageManagerEventHandler handler = (sender, oldLang, newLang) => changedTo = newLang;
            LanguageManager.Instance.LanguageChanged += handler;
            // The handler is removed in finally so that the singleton manager doesn't keep calling
            // it in later tests.
            try
            {
                LanguageManager.Instance.LoadLanguage(LanguageId.German);
                Assert.Equal(LanguageId.German, changedTo);
                Assert.Equal("Abbrechen", LanguageManager.Instance.CurrentLanguage["UI_CancelButtonCaption"]);
            }
            finally { LanguageManager.Instance.LanguageChanged -= handler; }
        }

        [Fact]
        public void PhraseMissingInTheLanguageFallsBackToEnglish()
        {
            LanguageManager.Instance.LoadLanguage(LanguageId.Italian);
            Assert.Equal("Annulla", LanguageManager.Instance.CurrentLanguage["UI_CancelButtonCaption"]);
            // The Italian dictionary keeps its own key list, which lacks the validation message.
            Assert.Equal("The options are not valid: {0}", LanguageManager.Instance.CurrentLanguage["Options_Validation_Error"]);
        }

        [Fact]
        public void MissingLanguageAssemblyEndsInLanguageErrorAndTheDefaultStays()
        {
            // The temporary directory holds no Swedish library, so the load has no file to open.
            Section.LocalizationDir = Path.GetTempPath();
            Assert.Throws<LanguageError>(() => LanguageManager.Instance.LoadLanguage(LanguageId.Swedish));
            Assert.Equal(LanguageId.Default, LanguageManager.Instance.CurrentLanguage.LanguageId);
        }

        [Fact]
        public void AssemblyWithoutALanguageEndsInLanguageError()
        {
            string dir = Path.Combine(TestEnvironment.AppData, "badlocalization");
            Directory.CreateDirectory(dir);
            // The configuration assembly is copied under the Swedish library's file name. It loads
            // as an assembly but holds no ILanguage class. Passing true for overwrite lets a rerun
            // replace an earlier copy.
            File.Copy(typeof(LanguageSection).Assembly.Location, Path.Combine(dir, "Language(sv-SE).dll"), true);
            Section.LocalizationDir = dir;
            var error = Assert.Throws<LanguageError>(() => LanguageManager.Instance.LoadLanguage(LanguageId.Swedish));
            // The message is checked so that this failure can be told apart from a missing-file
            // failure.
            Assert.Contains("does not contain non-abstract classes that implement ILanguage", error.Message);
            Assert.Equal(LanguageId.Default, LanguageManager.Instance.CurrentLanguage.LanguageId);
        }
    }
}
