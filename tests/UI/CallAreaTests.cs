/*
 * Drives the panel's dial box and active call area through UIRig and the BcmSwitch switch. The
 * outgoing test types digits key by key, dials, waits for an in-call view with a running duration,
 * hangs up through the view's private button, then dials a number the switch refuses and expects
 * the localized bad-number error in a view. The incoming test places a call from UIRig.Outside to
 * 4050 at the switch, then answers, holds and unholds it from the view.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZentaTor.BriraTia.LANCTE.Error;
using ZentaTor.BriraTia.UI.Controls.Calls;

namespace ZentaTor.Tests.UI
{
    /// <summary>The dial box and the active call area of the UI test program's panel.</summary>
    [Collection("Host")]
    public class CallAreaTests
    {
        private static void Type(UIRig rig, string text)
        {
            // Each character goes through the text box's protected OnKeyPress, so the panel's key
            // handling runs instead of a direct Text assignment.
            foreach (char c in text)
                UIRig.Raise(rig.Panel.DialNumberTextBox.TextBox, "OnKeyPress", new KeyPressEventArgs(c));
        }

        [Fact]
        public void DialedNumberShowsItsCallInTheAreaHangUpEndsItAndAnUnknownNumberIsRefused()
        {
            UIRig.Run(rig =>
            {
                // Nothing typed: the dial button stays off.
                Assert.False(rig.Panel.DialButton.Enabled);
                Type(rig, "5095");
                Assert.True(rig.Panel.DialNumberTextBox.Enabled);
                Assert.True(rig.Panel.DialButton.Enabled);
                rig.Panel.DialButton.PerformClick();
                // Dialing clears the box for the next number.
                Assert.Equal("", rig.Panel.DialNumberTextBox.Text);

                CallView view = null;
                // The message argument reports what the view showed when the wait ended, for a
                // failing assertion.
                Assert.True(UIRig.Pump(() => (view = TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).FirstOrDefault()) != null
                    && view.Icon == CallStateIcons.InCall && view.HangupAvailable), view == null ? "no view" : view.Icon + " " + view.HangupAvailable + " " + view.ErrorInfo);
                // A duration above zero shows the call's timer runs; this wait is shortened to
                // three seconds.
                Assert.True(UIRig.Pump(() => view.Duration > TimeSpan.Zero, 3000), "duration");
                Press(view, "_hangupButton");
                Assert.True(UIRig.Pump(() => !TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).Any()));

                Type(rig, "9999");
                rig.Panel.DialButton.PerformClick();
                // The expected text is built the way the program localizes a BAD_DN error, so the
                // comparison holds in any language.
                string refused = ErrorMessages.LocalizedCteErrorMessage(clr_CteApi.clr_CteError.CteError_BAD_DN, true);
                Assert.True(UIRig.Pump(() => TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).Any(v => v.ErrorInfo == refused)));
            });
        }

        /// <summary>
        /// The view's buttons are private fields reached by name; a wrong name makes GetField
        /// return null and GetValue throw.
        /// </summary>
        private static void Press(CallView view, string button)
        {
            ((Button)typeof(CallView).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).PerformClick();
        }

        [Fact]
        public void IncomingCallRingsInTheAreaIsAnsweredThereAndHeldAndUnheld()
        {
            UIRig.Run(rig =>
            {
                // The switch is called directly, outside the UI, and must return OKAY for the
                // panel to show the ringing call.
                Assert.Equal(BcmSwitch.Code.OKAY, BcmSwitch.Switch.Instance.Call(UIRig.Outside, "4050"));
                CallView view = null;
                Assert.True(UIRig.Pump(() => (view = TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).FirstOrDefault()) != null
                    && view.Icon == CallStateIcons.Ringing && view.AnswerAvailable), view == null ? "no view" : view.Icon.ToString());
                Assert.Contains(UIRig.Outside, view.ContactInfo);

                Press(view, "_answerButton");
                Assert.True(UIRig.Pump(() => view.Icon == CallStateIcons.InCall && !view.AnswerAvailable && view.HoldAvailable), view.Icon.ToString());
                Press(view, "_holdButton");
                Assert.True(UIRig.Pump(() => view.Icon == CallStateIcons.Hold && view.Held), view.Icon.ToString());
                // The same hold button toggles: pressed again it returns the call to InCall.
                Press(view, "_holdButton");
                Assert.True(UIRig.Pump(() => view.Icon == CallStateIcons.InCall && !view.Held), view.Icon.ToString());
            });
        }
    }
}
