/*
 * Calls the user's extension 4050 from the outside number, lets it ring for about a second and
 * hangs up. It then follows the missed call through the panel: the button's count goes to one, and
 * clicking the button lists one row from that number. Double-clicking the row and then its number
 * entry calls the number back. The row's context menu deletes it from both the grid and the host's
 * missed-calls provider.
 */
using System.Linq;
using System.Windows.Forms;
using BcmSwitch;
using Xunit;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.Localization;
using CallView = ZentaTor.BriraTia.UI.Controls.Calls.CallView;

namespace ZentaTor.Tests.UI
{
    /// <summary>The panel's missed calls: the button's count of new ones, the list, calling one back and deleting one.</summary>
    [Collection("Host")]
    public class MissedCallsTests
    {
        [Fact]
        public void UnansweredCallRaisesTheButtonsCountIsCalledBackAndDeletedFromTheList()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                Assert.Equal(Code.OKAY, Switch.Instance.Call(UIRig.Outside, "4050"));
                // The condition never holds, so this only pumps messages for a second while the
                // call rings; the result is ignored.
                UIRig.Pump(() => false, 1000);
                Switch.Instance.HangUp(UIRig.Outside);
                // If the wait fails, the button's actual text is the failure message.
                Assert.True(UIRig.Pump(() => rig.Panel.MissedCallsButton.Text == lang.FormWithCount("InTouchPlugin_MissedCallsButton_MissedCallsActive", 1)),
                    rig.Panel.MissedCallsButton.Text);

                rig.Panel.MissedCallsButton.PerformClick();
                MissedCallPresenter missed = null;
                // The row is captured inside the condition, and its View is null until it is
                // presented, so both are awaited.
                Assert.True(UIRig.Pump(() => (missed = rig.Rows<MissedCallPresenter>().SingleOrDefault()) != null && missed.View != null));
                Assert.Equal(UIRig.Outside, missed.MissedCall.RemoteNumber);

                // Expanded, the missed call shows the caller's number; a double-click on it calls back.
                CallView[] before = TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).ToArray();
                UIRig.Click(missed.View, MouseButtons.Left, true);
                PhoneNumberEntryView number = null;
                Assert.True(UIRig.Pump(() => (number = TestEnvironment.All<PhoneNumberEntryView>(missed.View).SingleOrDefault()) != null));
                UIRig.Click(number, MouseButtons.Left, true);
                // Except(before) counts only the call views created by the call back, not ones
                // that were already there.
                Assert.True(UIRig.Pump(() => TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).Except(before)
                    .Any(v => v.ContactInfo.Contains(UIRig.Outside) && v.HangupAvailable)));

                // The right-click shows the shared context menu, and MenuItem reads its items as
                // last shown, so the click has to come first.
                UIRig.Click(missed.View, MouseButtons.Right);
                UIRig.MenuItem(lang["UI_ContextMenu_DeleteMissedCall"]).PerformClick();
                Assert.True(UIRig.Pump(() => !rig.Rows<MissedCallPresenter>().Any()));
                Assert.Empty(rig.Host.MissedCallsProvider.MissedCalls);
            });
        }
    }
}
