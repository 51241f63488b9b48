using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.UI.Controls.Decorators;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.Tests.UI
{
    /// <summary>The contacts panel of the UI test program: its list, search, and each contact's menus.</summary>
    [Collection("Host")]
    public class PanelTests
    {
        [Fact]
        public void PanelShowsItsContactsAndSearchFiltersThemAfterTheDelay()
        {
            UIRig.Run(rig =>
            {
                ContactPresenter bob = rig.Include("Bob");
                rig.Include("Carol");
                var view = (ExpandableContactView)bob.View;
                Assert.Contains("Bob", view.Text);

                rig.Panel.SearchTextBox.TextBox.Text = "carol";
                Assert.Equal(2, rig.Rows<ContactPresenter>().Count());
                Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Count() == 1));
                Assert.Contains("Carol", rig.Rows<ContactPresenter>().Single().Contact.Name.DisplayName);
            });
        }

        [Fact]
        public void PanelShowsConnectingThenTheSwitchsErrorWhileItIsUnreachableAndTheListOnceItAnswers()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                PrimeContactsDecorator decorator = rig.Panel.PrimeContactsDecorator;
                Func<string> shown = () => decorator.Controls.OfType<ErrorView>().Select(v => v.Text).SingleOrDefault();
                Assert.Equal(lang["InTouchPlugin_Panel_Connecting"], shown());

                var lancte = (LANCTESection)PhoneStarConfiguration.Instance;
                lancte.BcmIpAddress = "127.0.0.2";
                rig.Button("Initialize").PerformClick();
                Assert.True(UIRig.Pump(() => shown() == lang["InTouchPlugin_Panel_ConnectionLost"]), shown());
                Assert.Equal(lang["InTouchPlugin_Title_Error"], decorator.Text);

                lancte.BcmIpAddress = "127.0.0.1";
                Assert.True(UIRig.Pump(() => decorator.Controls.Contains(rig.Panel.PrimeContactsGrid)), shown());
                Assert.Equal(lang["InTouchPanel_Title_PrimeContacts"], decorator.Text);
            }, false);
        }
    }
}
