using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.UI.Controls.Calls;
using ZentaTor.BriraTia.UI.Presenters.Contacts;

namespace ZentaTor.Tests.UI
{
    /// <summary>A contact's context menu in the panel.</summary>
    [Collection("Host")]
    public class ContactMenuTests
    {
        [Fact]
        public void ContactMenuOffersEachServicesActions()
        {
            UIRig.Run(rig =>
            {
                ContactPresenter bob = rig.Include("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                UIRig.Click(bob.View, MouseButtons.Right);
                // A group per service that takes one of Bob's entries (telephony, e-mail with the call-back, Skype), each
                // with its actions, then the managing group.
                ToolStripItem[] items = UIRig.MenuItems().Cast<ToolStripItem>().ToArray();
                Assert.Equal(5, items.OfType<ToolStripLabel>().Count());
                Assert.Equal(4, items.OfType<ToolStripMenuItem>().Count(i => i.Text.Contains("4051") || i.Text.Contains("bob@example.com")));

                // The first group's action, the call, runs: the call shows in the active call area.
                items.OfType<ToolStripMenuItem>().First().PerformClick();
                Assert.True(UIRig.Pump(() => UIRig.All<CallView>(rig.Panel.ActiveCallArea).Any(v => v.ContactInfo.Contains("Bob"))));
                BcmSwitch.Switch.Instance.HangUp("4051");
            });
        }
    }
}
