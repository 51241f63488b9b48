using System.Linq;
using System.Windows.Forms;
using BcmSwitch;
using Xunit;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.Tests.UI
{
    /// <summary>The panel's missed calls: the button's count of new ones, the list, and deleting one.</summary>
    [Collection("Host")]
    public class MissedCallsTests
    {
        [Fact]
        public void UnansweredCallRaisesTheButtonsCountAndCanBeDeletedFromTheList()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                Assert.Equal(0, Switch.Instance.Call(UIRig.Outside, "4050"));
                UIRig.Pump(() => false, 1000);
                Switch.Instance.HangUp(UIRig.Outside);
                Assert.True(UIRig.Pump(() => rig.Panel.MissedCallsButton.Text == lang.FormWithCount("InTouchPlugin_MissedCallsButton_MissedCallsActive", 1)),
                    rig.Panel.MissedCallsButton.Text);

                rig.Panel.MissedCallsButton.PerformClick();
                MissedCallPresenter missed = null;
                Assert.True(UIRig.Pump(() => (missed = rig.Rows<MissedCallPresenter>().SingleOrDefault()) != null && missed.View != null));
                Assert.Equal(UIRig.Outside, missed.MissedCall.RemoteNumber);
                UIRig.Click(missed.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_DeleteMissedCall"]).PerformClick();
                Assert.True(UIRig.Pump(() => !rig.Rows<MissedCallPresenter>().Any()));
                Assert.Empty(rig.Host.MissedCallsProvider.MissedCalls);
            });
        }
    }
}
