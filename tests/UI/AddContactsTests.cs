/*
 * Drives the add-contacts form through UIRig from the panel's button. It picks the directory whose
 * name starts with 'Contacts (', waits for its two rows, filters them by search text, ticks the
 * one left so it is included in the panel, then uses the new-contact button and fills the item the
 * interop inspector opens, expecting it as a panel row once saved.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.Tests.UI
{
    /// <summary>The panel's add-contacts form: a directory chosen, searched, its contacts ticked, a new contact made.</summary>
    [Collection("Host")]
    public class AddContactsTests
    {
        [Fact]
        public void ContactsOfAChosenDirectoryAreSearchedTickedIntoThePanelAndANewOneIsCreated()
        {
            UIRig.Run(rig =>
            {
                rig.Panel.AddContactsButton.PerformClick();
                AddContactsForm form = UIRig.OpenForm<AddContactsForm>();
                ComboBox directories = form.DirectoryDropDown;
                // The directory is matched by the start of its text alone, so whatever follows the
                // bracket does not affect the match.
                directories.SelectedItem = directories.Items.Cast<object>().First(i => i.ToString().StartsWith("Contacts ("));
                Assert.True(form.NewContactButtonEnabled);
                Assert.True(UIRig.Pump(() => Rows(form).Count() == 2));

                form.SearchTextBox.TextBox.Text = "car";
                CheckableContactPresenter carol = null;
                // Both the filter leaving one row and that row getting a view are waited for,
                // since the checkbox is looked up inside the view next.
                Assert.True(UIRig.Pump(() => Rows(form).Count() == 1 && (carol = Rows(form).Single()).View != null));
                Assert.Contains("Carol", carol.Contact.Name.DisplayName);
                TestEnvironment.All<CheckBox>(carol.View).Single().Checked = true;
                // The panel row for Carol is looked up once her box is ticked.
                rig.Row("Carol");

                TestEnvironment.All<Button>(form).Single(b => b.Text == LanguageManager.Instance.CurrentLanguage["UI_AddContact_NewContactCaption"]).PerformClick();
                // The host's private Outlook application field is read by reflection to reach the
                // inspector the new-contact button opened.
                var outlook = (ApplicationClass)typeof(InTouchHost).GetField("_outlookApp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rig.Host);
                var created = (ContactItem)outlook.ActiveInspector().CurrentItem;
                created.FirstName = "Dan";
                created.LastName = "Dale";
                created.BusinessTelephoneNumber = "4051";
                // The 'Dan Dale' row is looked up only after Save.
                created.Save();
                rig.Row("Dan Dale");
            });
        }

        private static System.Collections.Generic.IEnumerable<CheckableContactPresenter> Rows(AddContactsForm form)
        {
            // Only the grid source's CheckableContactPresenter items count as rows; other item
            // types are skipped.
            return form.ContactDirectoryGrid.Source.OfType<CheckableContactPresenter>();
        }
    }
}
