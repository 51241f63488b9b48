using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts;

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
    }
}
