/*
 * Checks DialingTranslationManager and phone number entries on the model thread. Intracompany
 * prefixing follows the dialing rules settings. Overrides are written to and cleared from the
 * "Phone numbers.xml" settings file. Loading that file skips an item whose provider is unknown.
 * Numbers match by raw text or by digits. The settings are saved before a manager is built, and
 * the rules are switched off again in finally, so other tests in the "Settings" collection see no
 * prefixing.
 */
using System.IO;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.Tests.Model
{
    [Collection("Settings")]
    public class DialingTranslationTests
    {
        private static string OverridesFile
        {
            // The overrides file lives in the test settings directory. One test overwrites it with
            // its own document.
            get { return Path.Combine(TestEnvironment.SettingsDir, "Phone numbers.xml"); }
        }

        [Fact]
        public void IntracompanyRulesComeFromTheDialingRulesSettings()
        {
            ModelThread.Run(d =>
            {
                var rules = (DialingRulesSection)PhoneStarConfiguration.Instance;
                // The rules are saved before the manager is created, so the new manager sees
                // prefix 9 for four-digit numbers.
                rules.IntraBCMDialingRulesEnabled = true;
                rules.IntraBCMPrefix = "9";
                rules.IntraBCMLength = 4;
                PhoneStarConfiguration.Instance.Save();
                try
                {
                    var manager = new DialingTranslationManager();
                    DialingTranslation done;
                    // "12-34" reduces to the four digits 1234. That matches the length of 4, so 9
                    // is put in front, giving "91234".
                    Assert.Equal("91234", manager.TranslateNumberForDialing("12-34", out done));
                    Assert.Equal(DialingTranslation.IntracompanyPrefix, done);
                    // "(123)" reduces to three digits. That doesn't match the length of 4, so it
                    // only loses its brackets and no translation is reported.
                    Assert.Equal("123", manager.TranslateNumberForDialing("(123)", out done));
                    Assert.Equal(DialingTranslation.None, done);
                    // A ten-digit number is not intracompany and goes to TAPI. Only the kind of
                    // translation is checked, not the resulting text.
                    manager.TranslateNumberForDialing("0298765432", out done);
                    Assert.Equal(DialingTranslation.TAPITranslation, done);
                }
                finally
                {
                    rules.IntraBCMDialingRulesEnabled = false;
                    PhoneStarConfiguration.Instance.Save();
                }
            });
        }

        [Fact]
        public void AnOverrideIsKeptInThePhoneNumbersFileAndCleared()
        {
            ModelThread.Run(d =>
            {
                var contact = new UnassociatedContact(null, "override-test");
                var entry = new PhoneNumberContactEntry(contact, "555-1234");
                // The call returns true when it accepts the override, and the entry then dials the
                // override instead of its own number.
                Assert.True(entry.OverrideDialablePhoneNumber("0015551234"));
                Assert.True(entry.IsOverridden);
                Assert.Equal("0015551234", entry.DialablePhoneNumber);
                // The file is written later on the dispatcher, so the file's text is polled.
                Assert.True(TestEnvironment.PumpUntil(() => File.Exists(OverridesFile) && File.ReadAllText(OverridesFile).Contains("0015551234")));
                // A newly built manager finds the override by the entry's ID.
                Assert.Equal("0015551234", new DialingTranslationManager().GetOverrideForPhoneNumber(entry.ID));

                entry.ClearOverridenPhoneNumber();
                Assert.False(entry.IsOverridden);
                // Once the override is cleared, the entry dials the digits of its raw "555-1234"
                // again.
                Assert.Equal("5551234", entry.DialablePhoneNumber);
                Assert.True(TestEnvironment.PumpUntil(() => !File.ReadAllText(OverridesFile).Contains("0015551234")));
                Assert.Null(new DialingTranslationManager().GetOverrideForPhoneNumber(entry.ID));
            });
        }

        [Fact]
        public void AnItemWithAnUnknownProviderIsSkippedWhenLoading()
        {
            ModelThread.Run(d =>
            {
                // Two items: the first names the provider "Nowhere" and the second names "LanCte",
                // with contact text y and number 202.
                var doc = "<phonenumbers><overridetable>"
                    + "<Item><phonenumberid><number>201</number><contact provider=\"Nowhere\">x</contact></phonenumberid><override>1</override></Item>"
                    + "<Item><phonenumberid><number>202</number><contact provider=\"LanCte\">y</contact></phonenumberid><override>2</override></Item>"
                    + "</overridetable></phonenumbers>";
                // The file is replaced before the manager is built, so the manager loads this
                // document.
                File.WriteAllText(OverridesFile, doc);
                var manager = new DialingTranslationManager();
                var contact = new UnassociatedContact(null, "y");
                // The contact's ID "y" and its provider class LanCte match the second item.
                contact.ContactProviderClass = ContactProviderType.LanCte;
                // The override of the second item is still found, showing that the bad first item
                // didn't stop the load.
                Assert.Equal("2", manager.GetOverrideForPhoneNumber(new PhoneNumberContactEntryID(contact, "", "202")));
                // SelectSingleNode returns the first phonenumberid, the one naming "Nowhere".
                // Building an ID from it throws the XmlException that loading skips over.
                Assert.Throws<System.Xml.XmlException>(() => new PhoneNumberContactEntryID(
                    (System.Xml.XmlElement)new System.Xml.XmlDocument { InnerXml = doc }.SelectSingleNode("//phonenumberid")));
            });
        }

        [Fact]
        public void NumbersMatchByRawOrCanonicalForm()
        {
            ModelThread.Run(d =>
            {
                var contact = new UnassociatedContact(null, "match-test");
                var entry = new PhoneNumberContactEntry(contact, "555-1234");
                Assert.True(entry.MatchesPhoneNumber(new PhoneNumberContactEntry(contact, "555-1234")));
                // "(555) 1234" and "555-1234" share the digits 5551234, so they match even though
                // their text differs.
                Assert.True(entry.MatchesPhoneNumber(new PhoneNumberContactEntry(contact, "(555) 1234")));
                Assert.False(entry.MatchesPhoneNumber(new PhoneNumberContactEntry(contact, "555-9999")));
                // An entry with an empty number matches nothing.
                Assert.False(new PhoneNumberContactEntry(contact, "").MatchesPhoneNumber(entry));
                // text with no digits has no canonical form, so it matches no other such text
                var withheld = new PhoneNumberContactEntry(contact, "N/A");
                Assert.False(withheld.MatchesPhoneNumber("Private"));
                Assert.False(withheld.MatchesPhoneNumber(new PhoneNumberContactEntry(contact, "Private")));
            });
        }
    }
}
