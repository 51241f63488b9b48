/*
 * Tests the add-in's options page and the instant-message button, as part of the same test class
 * and inside Run. OpenOptions waits for every service, asks the module for the page and hosts it
 * in a plain form. The tests find controls by name, set values, call ApplyChanges and then check
 * the saved settings file, the registry logging level, the dialing translation and the toolbar.
 * The dialing and language settings are shared configuration, so the tests reset them before Run
 * and again in finally. The messenger test first finds Bob in two contact directories, includes
 * him from both and merges the two entries, and undoes all of this in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using MSNMessengerAPI;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.Localization;
using ZentaTor.Tests;

namespace Tests.Plugin
{
    /// <summary>
    /// The add-in's page in Outlook's Tools > Options, created and applied as the OUTLOOK program does, and the
    /// IM menu of the explorer toolbar.
    /// </summary>
    public partial class AddinTests
    {
        /// <summary>
        /// A second view of the same shared configuration instance, giving the dialing rules
        /// section.
        /// </summary>
        private readonly DialingRulesSection _dialing = (DialingRulesSection)PhoneStarConfiguration.Instance;
        /// <summary>
        /// Registry key holding the logging level, which the first options test reads and puts
        /// back.
        /// </summary>
        private const string LogKey = @"HKEY_CURRENT_USER\SOFTWARE\Minotra\InTouch";

        /// <summary>Once the services run, the add-in module creates its page and the options dialog shows it;
        /// the dialog's Apply button is enabled on each change the page reports.</summary>
        private ADXOlPropertyPage OpenOptions(Action changed)
        {
            // The page is created only after every service reports Available.
            Assert.True(Pump(() => _host.Services.All(s => s.Status == ServiceAvailabilityStatus.Available)));
            ADXOlPropertyPage page = _module.CreatePropertyPage();
            // Each change the page reports calls the caller's callback; the first test expects
            // none before any edit and one as soon as a field changes.
            page.StatusChange += (s, e) => changed();
            // A plain form hosts the page, in the place Outlook's options dialog would take.
            var dialog = new Form();
            page.Dock = DockStyle.Fill;
            dialog.Controls.Add(page);
            dialog.Show();
            return page;
        }

        /// <summary>
        /// Searches the whole control tree; Single throws unless exactly one control has the name.
        /// </summary>
        private static T Find<T>(Control page, string name) where T : Control
        {
            return (T)TestEnvironment.All<Control>(page).Single(c => c.Name == name);
        }

        private static string SavedSettings()
        {
            // Reads the settings file under the name the configuration gives it.
            return File.ReadAllText(Path.Combine(TestEnvironment.SettingsDir, PhoneStarConfiguration.FileName));
        }

        /// <summary>Intra-company dialling off with no prefix, no voicemail number and no forward targets.</summary>
        private void ResetDialing()
        {
            // Called before Run and again in finally, because these settings live on the shared
            // configuration and would carry over to later tests.
            _dialing.IntraBCMDialingRulesEnabled = false;
            _dialing.IntraBCMPrefix = "";
            _lancte.VoicemailNumber = "";
            _lancte.ForwardTargets.Clear();
        }

        [Fact]
        public void OptionsPageShowsTheSettingsAndApplySavesAndAppliesTheEdits()
        {
            ResetDialing();
            _lancte.VoicemailNumber = "4090";
            Run("12.0", () =>
            {
                // The current level is kept to be written back in finally; a null result means no
                // value was present, and then nothing is restored.
                object logging = Microsoft.Win32.Registry.GetValue(LogKey, "Logging level", null);
                try
                {
                    bool changed = false;
                    ADXOlPropertyPage page = OpenOptions(() => changed = true);
                    Assert.Equal("4050", Find<ComboBox>(page, "cbxExtension").Text);
                    // Any of the switch's extensions may be chosen.
                    Assert.Equal(new[] { "4050", "4051", "5095" }, Find<ComboBox>(page, "cbxExtension").Items.Cast<string>().OrderBy(x => x));
                    Assert.Equal("4090", Find<TextBox>(page, "txtVMNumber").Text);
                    Assert.Equal("English (United States)", Find<ComboBox>(page, "cbxLang").Text);
                    Assert.False(Find<CheckBox>(page, "chkEnableIntraCompanyDialling").Checked);
                    Assert.False(changed);

                    // Changing the text raises the page's status change at once, before anything
                    // is applied.
                    Find<TextBox>(page, "txtVMNumber").Text = "4091";
                    Assert.True(changed);
                    // When the dialog opens, a handler adds one forward target row to its grid.
                    TestEnvironment.WhenShown<ForwardTargetsDialog>(f => TestEnvironment.All<DataGridView>(f).Single().Rows.Add("Desk", "5095"));
                    Find<Button>(page, "btnForwardTargets").PerformClick();
                    Find<CheckBox>(page, "chkEnableIntraCompanyDialling").Checked = true;
                    Find<TextBox>(page, "txtIntraCompanyPrefix").Text = "9";
                    Find<NumericUpDown>(page, "numIntraCompanyNumberLength").Value = 7;
                    Find<CheckBox>(page, "chkExtended").Checked = true;
                    // ApplyChanges saves the voicemail number, the forward target and the
                    // intra-company rule to the settings file. With the extended box ticked, it
                    // also sets the registry logging level to High.
                    page.ApplyChanges();

                    string saved = SavedSettings();
                    Assert.Contains("VoiceMail=\"4091\"", saved);
                    Assert.Contains("<ForwardTarget Number=\"5095\" Name=\"Desk\"", saved);
                    Assert.Contains("Enabled=\"true\" IntraBCMPrefix=\"9\" IntraBCMLength=\"7\"", saved);
                    Assert.Equal(ZentaTor.BriraTia.LogUtils.LogDetailLevel.High.ToString(), Microsoft.Win32.Registry.GetValue(LogKey, "Logging level", null));
                    // The host dials a seven-digit number with the prefix; the toolbar offers the new target.
                    Assert.Equal(DialingTranslation.IntracompanyPrefix, PhoneNumberContactEntry.DialingTranslationManager.TranslationRequired("5551234"));
                    Assert.True(Pump(() => Button(_explorer.CommandBars, "Desk (5095)") != null), Captions(_explorer.CommandBars));
                }
                finally
                {
                    ResetDialing();
                    if (logging != null)
                        Microsoft.Win32.Registry.SetValue(LogKey, "Logging level", logging);
                }
            });
        }

        [Fact]
        public void OptionsPageRefusesAnIntraCompanyPrefixAndLengthTheSwitchCannotDial()
        {
            ResetDialing();
            Run("12.0", () =>
            {
                try
                {
                    ADXOlPropertyPage page = OpenOptions(() => { });
                    var prefix = Find<TextBox>(page, "txtIntraCompanyPrefix");
                    var length = Find<NumericUpDown>(page, "numIntraCompanyNumberLength");
                    // Ticking the box takes the focus through the prefix and the length, which checks both.
                    Find<CheckBox>(page, "chkEnableIntraCompanyDialling").Checked = true;
                    // A length of 4 is refused with the too-short message, formatted with 4, next
                    // to the empty-prefix message.
                    length.Value = 4;
                    // Moving the focus away from the length box validates the value just set.
                    page.ActiveControl = Find<TextBox>(page, "txtVMNumber");

                    ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                    Assert.Equal(lang["Options_EmptyIntraCompanyPrefix"], GetError(page, "intraCompanyPrefixErrorProvider", prefix));
                    Assert.Equal(string.Format(lang["Options_IntraCompanyLengthTooShort"], 4), GetError(page, "intraCompanyLengthErrorProvider", length));
                    // Applying with both errors shown saves the rule as disabled, so the
                    // seven-digit number keeps TAPI translation.
                    page.ApplyChanges();

                    Assert.Contains("Enabled=\"false\"", SavedSettings());
                    Assert.Equal(DialingTranslation.TAPITranslation, PhoneNumberContactEntry.DialingTranslationManager.TranslationRequired("5551234"));
                }
                finally
                {
                    ResetDialing();
                }
            });
        }

        private static string GetError(Control page, string provider, Control control)
        {
            // Reads a non-public ErrorProvider field of the page by reflection, so the provider
            // name passed must match the page's field name.
            var errors = (ErrorProvider)page.GetType().GetField(provider, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page);
            return errors.GetError(control);
        }

        [Fact]
        public void ChoosingALanguageInTheOptionsPageLoadsItAndTheTextsChange()
        {
            var languages = (LanguageSection)PhoneStarConfiguration.Instance;
            // The language libraries are built beside the programs, in bin/localization.
            languages.LocalizationDir = Path.Combine(TestEnvironment.Root, "bin", "localization");
            Run("12.0", () =>
            {
                // Starts at Default, so the later assertion proves that the change event reported
                // German.
                LanguageId changedTo = LanguageId.Default;
                LanguageManagerEventHandler handler = (sender, oldLang, newLang) => changedTo = newLang;
                LanguageManager.Instance.LanguageChanged += handler;
                try
                {
                    ADXOlPropertyPage page = OpenOptions(() => { });
                    Assert.Equal("Language:", Find<Label>(page, "lblLang").Text);
                    Find<ComboBox>(page, "cbxLang").SelectedItem = "German (Germany)";
                    page.ApplyChanges();

                    Assert.Equal(LanguageId.German, changedTo);
                    // Applying the choice loads the German language library into the application
                    // domain, and the page's texts switch to it.
                    Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "Language(de-DE)");
                    Assert.Equal("Sprache:", Find<Label>(page, "lblLang").Text);
                }
                finally
                {
                    LanguageManager.Instance.LanguageChanged -= handler;
                    // Restores the default language on the shared configuration for the tests that
                    // follow.
                    languages.ActiveLanguage = LanguageId.Default;
                }
            });
        }

        /// <summary>A directory's contact, as the add-contacts form lists it.</summary>
        private static IContact Listed<T>(IRootContactProvider root, string name, out ContactDirectoryBase found_in) where T : ContactDirectoryBase
        {
            // Pumps until a contact whose display name contains the name comes back from a
            // directory of type T, and returns that contact and its directory. A later match
            // replaces an earlier one.
            IContact found = null;
            ContactDirectoryBase directory = null;
            EventHandler<GetContactResponseArgs> handler = (s, e) =>
            {
                if (e.Contact != null && e.Contact.Name.DisplayName.Contains(name)) { found = e.Contact; directory = (ContactDirectoryBase)s; }
            };
            var asked = new List<T>();
            Assert.True(Pump(() =>
            {
                // Except and ToList pick out only directories not seen before, so a directory that
                // appears on a later pass is subscribed exactly once.
                foreach (T d in root.ChildProviders.SelectMany(p => p.ContactDirectories).OfType<T>().Except(asked).ToList())
                {
                    asked.Add(d);
                    d.GetContactAt_Response += handler;
                }
                // Each pass asks every subscribed directory for its whole range, from 0 to its
                // Count.
                asked.ForEach(d => d.GetContactsAt(0, d.Count));
                return found != null;
            }), name);
            // The handlers are removed so that later requests do not write into the local
            // variables.
            asked.ForEach(d => d.GetContactAt_Response -= handler);
            found_in = directory;
            return found;
        }

        [Fact]
        public void ExplorerToolbarOpensAConversationWithTheMessengerContactJoinedToTheSelectedContact()
        {
            Run("12.0", () =>
            {
                IRootContactProvider root = _host.RootContactProvider;
                // As the user does in the panel: Bob of the Outlook contacts and Bob of Messenger ticked in the
                // add-contacts form, then one dropped on the other and the association confirmed.
                var directories = new ContactDirectoryBase[2];
                var contacts = new[] { Listed<OutlookContactDirectory>(root, "Bob", out directories[0]), Listed<MsnContactDirectory>(root, "Bob", out directories[1]) };
                // Including each contact from its own directory puts it in the root's panel.
                for (int i = 0; i < 2; i++)
                    directories[i].Include(contacts[i]);
                Func<string, IContact> inPanel = id => root.Contacts.FirstOrDefault(c => c.UniqueIdentifier == id);
                // Waits until both included contacts can be found in the root's contacts by unique
                // identifier.
                Assert.True(Pump(() => contacts.All(c => inPanel(c.UniqueIdentifier) != null)));
                // Merges the two panel entries without making the merge prime; finally deletes the
                // merge and excludes the contacts again.
                IAmalgamatedContact joined = root.CreateAssociation(inPanel(contacts[0].UniqueIdentifier), inPanel(contacts[1].UniqueIdentifier), false);
                try
                {
                    Select(_bob);
                    Assert.True(Pump(() => Button(_explorer.CommandBars, "Send an instant message to bob@example.com") != null), Captions(_explorer.CommandBars));
                    Button(_explorer.CommandBars, "Send an instant message to bob@example.com").Execute();
                    Assert.Contains(MessengerProgram.Running.Conversations, c => c.SequenceEqual(new[] { "bob@example.com" }));
                }
                finally
                {
                    root.DeleteAssociations(joined);
                    for (int i = 0; i < 2; i++)
                        directories[i].Exclude(contacts[i]);
                }
            });
        }
    }
}
