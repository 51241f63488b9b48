/*
 * Drives managing actions through the panel's menus and the control bar's buttons. The first test
 * edits Bob's phone entry in place, expecting an overridden dialable number, then resets it. The
 * second makes Bob prime, joins Carol to him by a simulated drop, then renames, splits, opens for
 * editing and removes contacts. The third presses Help, expecting the missing-help-file message,
 * and About, whose diagnostics are exported to a file through a chain of dialogs answered in
 * advance. Menu items are found by their captions in the current language.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.Tests.UI
{
    /// <summary>Managing the panel's contacts and entries, and the control bar's jobs.</summary>
    [Collection("Host")]
    public class ManageAndControlTests
    {
        [Fact]
        public void EntrysPhoneNumberIsOverriddenFromItsViewAndResetClearsIt()
        {
            UIRig.Run(rig =>
            {
                // Captions come from the current language so the test holds whichever language is
                // active.
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                ContactPresenter bob = rig.Include("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                // The double-click expands Bob so his entry views exist.
                UIRig.Click(bob.View, MouseButtons.Left, true);
                PhoneNumberEntryView entry = null;
                // The view showing 4051 is kept across the edit and the reset, so FieldText is
                // checked on the same object later.
                Assert.True(UIRig.Pump(() => (entry = TestEnvironment.All<PhoneNumberEntryView>(bob.View).FirstOrDefault(v => v.FieldText == "4051")) != null));

                UIRig.Click(entry, MouseButtons.Right);
                // Reset is disabled while nothing is overridden.
                Assert.False(UIRig.MenuItem(lang["UI_ContextMenu_ResetPhoneNumber"]).Enabled);
                UIRig.MenuItem(lang["UI_ContextMenu_EditPhoneNumber"]).PerformClick();
                Assert.True(entry.EditMode);
                PhoneNumberTextBox box = TestEnvironment.All<PhoneNumberTextBox>(entry).Single();
                box.Text = "5095";
                // Return is raised through the protected OnKeyDown, which commits the typed number
                // and leaves edit mode before the next line.
                UIRig.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Assert.False(entry.EditMode);
                // Both the view and the model must change: some entry of Bob's contacts is marked
                // overridden with 5095 as its dialable number.
                Assert.True(UIRig.Pump(() => entry.FieldText == "5095"
                    && bob.Contact.Contacts.SelectMany(c => c.Entries).OfType<IPhoneNumberContactEntry>().Any(e => e.IsOverridden && e.DialablePhoneNumber == "5095")));

                UIRig.Click(entry, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_ResetPhoneNumber"]).PerformClick();
                // After reset no entry is overridden and the view falls back to 4051.
                Assert.True(UIRig.Pump(() => !bob.Contact.Contacts.SelectMany(c => c.Entries).OfType<IPhoneNumberContactEntry>().Any(e => e.IsOverridden)));
                Assert.True(UIRig.Pump(() => entry.FieldText == "4051"), entry.FieldText);
            });
        }
    
        [Fact]
        public void ContactsAreMadePrimeAssociatedRenamedSplitEditedAndRemovedFromTheirMenu()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                ContactPresenter bob = rig.Include("Bob");
                ContactPresenter carol = rig.Include("Carol");
                Assert.True(UIRig.Pump(() => bob.View != null && carol.View != null));
                UIRig.Click(bob.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_MakeContactPrime"]).PerformClick();
                // Prime contacts have a PrimeSortIndex of zero or more.
                Assert.True(UIRig.Pump(() => rig.Row("Bob").Contact.PrimeSortIndex >= 0));

                // Carol dropped on Bob: the association dialog, confirmed, joins them into one row.
                object dragged = Activator.CreateInstance(typeof(ContactPresenter).GetNestedType("DraggedContact", BindingFlags.NonPublic), carol.Contact);
                // The empty fill leaves the dialog as opened, and WhenShown presses its accept
                // button, else its OK, else its cancel button.
                TestEnvironment.WhenShown<AssociateContactsForm>(f => { });
                UIRig.Raise(bob.View, "OnDragDrop", new DragEventArgs(new DataObject(dragged), 0, 5, 5, DragDropEffects.Link, DragDropEffects.Link));
                ContactPresenter joined = null;
                // The joined row is the one whose contact holds two contacts.
                Assert.True(UIRig.Pump(() => (joined = rig.Rows<ContactPresenter>().FirstOrDefault(p => p.Contact.ContactCount == 2)) != null && joined.View != null));

                UIRig.Click(joined.View, MouseButtons.Right);
                // The handler is set before the menu item, since the modal dialog blocks the click
                // until answered.
                TestEnvironment.WhenShown<RenameContactAssociationForm>(f => TestEnvironment.All<TextBox>(f).First(t => t.Name == "_textBoxAlias").Text = "Team");
                UIRig.MenuItem(lang["UI_ContextMenu_RenameContactAssociation"]).PerformClick();
                Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Any(p => p.Contact.ContactCount == 2 && p.Contact.Name.DisplayName.Contains("Team"))));

                // The row is fetched again by its new name before its view is used.
                joined = rig.Row("Team");
                Assert.True(UIRig.Pump(() => joined.View != null));
                UIRig.Click(joined.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_SplitContactAssociation"]).PerformClick();
                // Splitting leaves two rows, each with at most one contact.
                Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Count(p => p.Contact.ContactCount <= 1) == 2 && rig.Rows<ContactPresenter>().Count() == 2));

                bob = rig.Row("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                UIRig.Click(bob.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_EditContact"]).PerformClick();
                // Edit opens the contact in the interop inspector, whose full name must be Bob
                // Baker.
                var edited = (Microsoft.Office.Interop.Outlook.ContactItem)new Microsoft.Office.Interop.Outlook.ApplicationClass().ActiveInspector().CurrentItem;
                Assert.Equal("Bob Baker", edited.FullName);

                UIRig.Click(bob.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_RemoveContactFromInTouch"]).PerformClick();
                // Removal is checked both in the panel and in the directory whose name starts with
                // 'Contacts ('.
                Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Count() == 1 && !rig.Directory("Contacts (").IsIncluded(bob.Contact)));
            });
        }

        [Fact]
        public void ControlBarHelpShowsTheMissingFileMessageAndAboutsDiagnosticsExportToAFile()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                // Control bar buttons are found by control name, not caption.
                Func<string, Button> bar = name => TestEnvironment.All<Button>(rig.Panel.ControlBar).Single(b => b.Name == name);
                string caption = null, message = null;
                // The message box is matched by the class name MessageBoxForm and its text read
                // from the private msgbox_text field.
                TestEnvironment.WhenShown<Form>(box => { caption = box.Text; message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box); }, null, "MessageBoxForm");
                bar("btnHelp").PerformClick();
                Assert.Equal(lang["InTouchPlugin_ErrorDialogCaption"], caption);
                // Only the text before the first format placeholder is compared; the rest holds
                // the help file name, checked next.
                Assert.StartsWith(lang["InTouchPlugin_MissingHelpFile"].Split('{')[0], message);
                Assert.Contains(((LanguageSection)PhoneStarConfiguration.Instance)[lang.LanguageId].HelpFile, message);

                string export = Path.Combine(rig.Dir, "diagnostics.txt");
                // Three handlers are queued before About is pressed, each firing as its dialog
                // opens: About presses btnDiag, the diagnostics dialog presses Export, and the
                // save dialog, matched as DialogForm, gets the export path in the box showing the
                // default name, then its accept button is pressed.
                TestEnvironment.WhenShown<Form>(save => TestEnvironment.All<ComboBox>(save).Single(c => c.Text == "InTouchDiagnostics.txt").Text = export, null, "DialogForm");
                TestEnvironment.WhenShown<DiagnosticsDialog>(d => TestEnvironment.All<Button>(d).Single(b => b.Text == lang["UI_DiagnosticDialogExportCaption"]).PerformClick());
                TestEnvironment.WhenShown<AboutInTouch>(about => TestEnvironment.All<Button>(about).Single(b => b.Name == "btnDiag").PerformClick());
                bar("btnAbout").PerformClick();
                // The export must list the application's root service by internal name followed by
                // ': Online'.
                Assert.Contains(rig.Host.RootNode.Application.Service.InternalServiceName + ": Online", File.ReadAllText(export));
            });
        }
    }
}
