/*
 * Checks that the shared PhoneStarConfiguration singleton round-trips through its settings file:
 * section values survive a Save and Load, a file trimmed to two language assemblies loads and
 * saves only those two, a main file that no longer parses still loads the saved values, and
 * Modified compares extensions by count rather than order. Every test works on the same Instance
 * and the same file in TestEnvironment.SettingsDir, so a test that changes the language restores
 * it before it ends.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.Tests.Base
{
    /// <summary>
    /// xUnit runs no two tests of one collection at the same time, and these tests share the
    /// configuration singleton and its file.
    /// </summary>
    [Collection("Settings")]
    public class ConfTests
    {
        [Fact]
        public void SectionsAreSavedAndReadBack()
        {
            var config = PhoneStarConfiguration.Instance;
            Assert.True(File.Exists(Path.Combine(TestEnvironment.SettingsDir, PhoneStarConfiguration.FileName)));
            var lancte = (LANCTESection)config;
            lancte.Extensions.Clear();
            lancte.Extensions.Add("201");
            lancte.BcmIpAddress = "127.0.0.1";
            lancte.VoicemailNumber = "299";
            lancte.ForwardTargets["300"] = "Reception";
            ((LanguageSection)config).ActiveLanguage = LanguageId.Italian;
            config.Save();
            Assert.False(config.Modified);

            // Clearing these in memory before Load makes the assertions below prove that the
            // values came back from the file.
            lancte.Extensions.Clear();
            lancte.BcmIpAddress = "";
            config.Load();
            Assert.Equal(new[] { "201" }, lancte.Extensions.ToArray());
            Assert.Equal("127.0.0.1", lancte.BcmIpAddress);
            Assert.Equal("299", lancte.VoicemailNumber);
            Assert.Equal("Reception", lancte.ForwardTargets["300"]);
            Assert.Equal(LanguageId.Italian, ((LanguageSection)config).ActiveLanguage);
            ((LanguageSection)config).ActiveLanguage = LanguageId.Default;
            config.Save();
        }

        [Fact]
        public void AFileWithSomeLanguagesLoadsAndSavesThem()
        {
            var config = PhoneStarConfiguration.Instance;
            var languages = (LanguageSection)config;
            string file = Path.Combine(TestEnvironment.SettingsDir, PhoneStarConfiguration.FileName);
            // The Save makes the file match memory first, and the saved text lets the finally
            // block restore it exactly; the query then removes every Assembly element whose LangId
            // is neither Default nor German.
            config.Save();
            string saved = File.ReadAllText(file);
            var doc = XDocument.Load(file);
            doc.Descendants("Assembly").Where(a => (string)a.Attribute("LangId") != "Default" && (string)a.Attribute("LangId") != "German").Remove();
            doc.Save(file);
            try
            {
                config.Load();
                Assert.Equal(new[] { LanguageId.Default, LanguageId.German }, languages.Languages.OrderBy(l => l).ToArray());
                config.Save();
                // After loading only two languages, a Save must write back exactly those two
                // Assembly elements, not the full set.
                Assert.Equal(2, XDocument.Load(file).Descendants("Assembly").Count());
            }
            finally
            {
                File.WriteAllText(file, saved);
                config.Load();
            }
        }

        [Fact]
        public void DamagedMainFileFallsBackToTheCopy()
        {
            var config = PhoneStarConfiguration.Instance;
            var lancte = (LANCTESection)config;
            lancte.Extensions.Clear();
            lancte.Extensions.Add("202");
            config.Save();
            // Memory was cleared and the main file no longer parses, so "202" can only come back
            // from the copy the test name refers to.
            File.WriteAllText(Path.Combine(TestEnvironment.SettingsDir, PhoneStarConfiguration.FileName), "<broken");
            lancte.Extensions.Clear();
            config.Load();
            Assert.Equal(new[] { "202" }, lancte.Extensions.ToArray());
        }

        [Fact]
        public void ExtensionsCompareAsAMultiset()
        {
            var config = PhoneStarConfiguration.Instance;
            var lancte = (LANCTESection)config;
            lancte.Extensions.Clear();
            // After saving 10, 20, 20, the order 20, 10, 20 leaves Modified false because each
            // value still appears as often, while 10, 10, 20 changes the counts (two 10s, one 20)
            // and sets it.
            foreach (var e in new[] { "10", "20", "20" }) lancte.Extensions.Add(e);
            config.Save();
            Assert.False(config.Modified);
            lancte.Extensions.Clear();
            foreach (var e in new[] { "20", "10", "20" }) lancte.Extensions.Add(e);
            Assert.False(config.Modified);
            lancte.Extensions.Clear();
            foreach (var e in new[] { "10", "10", "20" }) lancte.Extensions.Add(e);
            Assert.True(config.Modified);
        }
    }
}
