using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Controls.Contacts;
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
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                ContactPresenter bob = rig.Include("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                UIRig.Click(bob.View, MouseButtons.Left, true);
                PhoneNumberEntryView entry = null;
                Assert.True(UIRig.Pump(() => (entry = UIRig.All<PhoneNumberEntryView>(bob.View).FirstOrDefault(v => v.FieldText == "4051")) != null));

                UIRig.Click(entry, MouseButtons.Right);
                Assert.False(UIRig.MenuItem(lang["UI_ContextMenu_ResetPhoneNumber"]).Enabled);
                UIRig.MenuItem(lang["UI_ContextMenu_EditPhoneNumber"]).PerformClick();
                Assert.True(entry.EditMode);
                PhoneNumberTextBox box = UIRig.All<PhoneNumberTextBox>(entry).Single();
                box.Text = "5095";
                UIRig.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Assert.False(entry.EditMode);
                Assert.True(UIRig.Pump(() => entry.FieldText == "5095"
                    && bob.Contact.Contacts.SelectMany(c => c.Entries).OfType<IPhoneNumberContactEntry>().Any(e => e.IsOverridden && e.DialablePhoneNumber == "5095")));

                UIRig.Click(entry, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_ResetPhoneNumber"]).PerformClick();
                Assert.True(UIRig.Pump(() => !bob.Contact.Contacts.SelectMany(c => c.Entries).OfType<IPhoneNumberContactEntry>().Any(e => e.IsOverridden)));
                Assert.True(UIRig.Pump(() => entry.FieldText == "4051"), entry.FieldText);
            });
        }
    }
}
