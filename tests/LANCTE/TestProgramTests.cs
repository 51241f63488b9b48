/*
 * Opens the LANCTE test window on the model thread, with the switch given the rig's dial plan and
 * a loopback address. It waits for the line box to fill with the switch's four extensions, dials
 * one of them and waits for a call view to appear. The configured address is saved first and put
 * back at the end, after the window has been closed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BcmSwitch;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LANCTE.LANCTETestUi;
using ZentaTor.BriraTia.Utils.Timers;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.LANCTE
{
    /// <summary>The LANCTE test program's window (LANCTETestUi) against the switch stand-in, as README starts it.</summary>
    [Collection("Settings")]
    public class TestProgramTests
    {
        [Fact]
        public void LineBoxListsTheSwitchsExtensionsAndACallToTheDeskShowsItsView()
        {
            // The dial plan is set through the environment before the window is built, so the
            // switch that the window reaches answers with the rig's extensions.
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, LancteRig.Plan);
            LANCTESection settings = (LANCTESection)PhoneStarConfiguration.Instance;
            string address = settings.BcmIpAddress;
            // The old address is kept in a local so that it can be restored once the window's run
            // is over.
            settings.BcmIpAddress = "127.0.0.1";
            // The settings start with no configured extensions, so every item counted below is one
            // the window filled in after showing.
            settings.Extensions.Clear();
            ModelThread.Run(_ =>
            {
                LANCTETestUIForm form = new LANCTETestUIForm();
                try
                {
                    form.Show();
                    ComboBox lines = TestEnvironment.All<ComboBox>(form).Single(c => c.Name == "_lineToUseComboBox");
                    // The box fills after the window has shown, so this polls through
                    // LancteRig.Pump. Assert.True fails if the pump reports that four items never
                    // arrived.
                    Assert.True(LancteRig.Pump(() => lines.Items.Count == 4));
                    // The items are sorted first, so the order in which the window adds them
                    // doesn't matter.
                    Assert.Equal(new[] { "4050", "4051", "4052", "5095" }, lines.Items.Cast<object>().Select(i => i.ToString()).OrderBy(x => x));

                    TestEnvironment.All<TextBox>(form).Single(t => t.Name == "_numberToDialTextBox").Text = "5095";
                    TestEnvironment.All<Button>(form).Single(b => b.Name == "_makeCallButton").PerformClick();
                    // Clicking the call button with 5095 typed in should add a CallView somewhere
                    // in the form's control tree, which is found by searching all controls of that
                    // type.
                    Assert.True(LancteRig.Pump(() => TestEnvironment.All<ZentaTor.BriraTia.LANCTE.LANCTETestUi.CallView>(form).Any()));
                }
                finally
                {
                    form.Close();
                    // Closing the window stops the shared timer, which the other parts' tests use.
                    MultiTimer.Instance.Start();
                }
            });
            settings.BcmIpAddress = address;
        }
    }
}
