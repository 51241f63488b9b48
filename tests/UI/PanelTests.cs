/*
 * Holds three panel tests, each run on a fresh rig. The first includes Bob and Carol and checks
 * that a typed search leaves both rows at first, then filters to one after a delay. The second
 * includes one contact at a time from a named directory and waits for the row's presence image
 * from that source. It then changes the source and waits for a row of the same contact showing the
 * next image. The third starts without Initialize and checks the connecting message, then the
 * error and title while the switch address is wrong, then the contact grid once the address is
 * restored.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BcmSwitch;
using Microsoft.Office.Interop.Outlook;
using MSNMessengerAPI;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Skype.Types;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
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
                // Include looks Bob up in the directory whose name starts with "Contacts (",
                // includes him unless he already is, and waits for his row.
                ContactPresenter bob = rig.Include("Bob");
                rig.Include("Carol");
                var view = (ExpandableContactView)bob.View;
                Assert.Contains("Bob", view.Text);

                rig.Panel.SearchTextBox.TextBox.Text = "carol";
                // Right after the text is set, both rows remain, because the filter is not applied
                // at once.
                Assert.Equal(2, rig.Rows<ContactPresenter>().Count());
                Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Count() == 1));
                // The lower-case search still finds "Carol Cole".
                Assert.Contains("Carol", rig.Rows<ContactPresenter>().Single().Contact.Name.DisplayName);
            });
        }

        /// <summary>Each source's row (switch, Messenger, Skype, the address book's calendar) shows its presence
        /// image, and the next one once the source changes.</summary>
        [Fact]
        public void RowsShowEachSourcesPresenceAndFollowItsChanges()
        {
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                InTouchImageMaps maps = InTouchImageMaps.Instance;
                // The arguments are the directory, the contact name, which image of the row to
                // read, the image expected first, the change, and the image expected after it;
                // WithRowFrom excludes the contact again when the body ends.
                Action<string, string, Func<ExpandableContactView, Image>, Image, Action<ContactPresenter>, Image> shows = (directory, name, image, before, change, after) =>
                    rig.WithRowFrom(directory, name, row =>
                    {
                        Assert.True(UIRig.Pump(() => image((ExpandableContactView)row.View) == before), name);
                        change(row);
                        // Made prime, the contact gets a new row.
                        Assert.True(UIRig.Pump(() => rig.Rows<ContactPresenter>().Any(p => p.Contact == row.Contact && p.View != null && image((ExpandableContactView)p.View) == after)), name);
                        // Normal again: a prime contact taken out stays prime in the saved settings, for later hosts.
                        row.Contact.PrimeSortIndex = -1;
                    });

                // The test window forwards to any extension of the switch.
                Assert.Contains("4051", TestEnvironment.All<ComboBox>(rig.Form).Single(c => c.Name == "_callForwardExtensionComboBox").Items.Cast<string>());
                // Bob's phone is one of the switch's extensions, not the user's.
                shows(lang["LANCTE_ContactDirectory_Name"], "Bob", v => v.InTouchPresenceImage, maps.GetImage(BcmDevicePresenceState.Idle).Key,
                    _ => Assert.Equal(Code.OKAY, Switch.Instance.Call(UIRig.Outside, "4051")), maps.GetImage(BcmDevicePresenceState.Ringing).Key);
                // The Messenger data file written by the rig starts Bob at AWAY.
                shows("MSN", "Bob", v => v.MsnPresenceImage, maps.GetImage(MSNPresence.msnpAway),
                    _ => MessengerProgram.Running.SetStatus("bob@example.com", MISTATUS.MISTATUS_BUSY), maps.GetImage(MSNPresence.msnpBusy));
                shows("Skype", "Bob", v => v.SkypePresenceImage, maps.GetImage(SkypePresence.Away), _ =>
                {
                    // The Skype client's data file is the rig's SkypeData, so Bob's status is
                    // rewritten there and the client reloaded to pick it up.
                    File.WriteAllText(rig.SkypeData, File.ReadAllText(rig.SkypeData).Replace("bobsky Away", "bobsky DoNotDisturb"));
                    Client.Attach().Reload();
                }, maps.GetImage(SkypePresence.DoNotDisturb));
                // The calendar is read for prime contacts of the address book only.
                shows("Global Address List", "Mia", v => v.InTouchPresenceImage, null, row =>
                {
                    // The expected first image is null because Mia has no calendar image before
                    // she is made prime.
                    UIRig.Click(row.View, MouseButtons.Right);
                    UIRig.MenuItem(lang["UI_ContextMenu_MakeContactPrime"]).PerformClick();
                    // A busy meeting from five minutes ago to thirty minutes ahead covers the
                    // present, and the rig's one-second mining interval lets the pump see it in
                    // time.
                    var meeting = (AppointmentItem)new ApplicationClass().CreateItem(OlItemType.olAppointmentItem);
                    meeting.Start = DateTime.Now.AddMinutes(-5);
                    meeting.End = DateTime.Now.AddMinutes(30);
                    meeting.BusyStatus = OlBusyStatus.olBusy;
                    meeting.Save();
                }, maps.GetImage(OutlookPresenceEnumeration.Busy));
            });
        }

        [Fact]
        public void PanelShowsConnectingThenTheSwitchsErrorWhileItIsUnreachableAndTheListOnceItAnswers()
        {
            // Passing false leaves Initialize unclicked, so the panel starts out connecting.
            UIRig.Run(rig =>
            {
                ILanguage lang = LanguageManager.Instance.CurrentLanguage;
                PrimeContactsDecorator decorator = rig.Panel.PrimeContactsDecorator;
                // Returns null when the decorator holds no ErrorView.
                Func<string> shown = () => decorator.Controls.OfType<ErrorView>().Select(v => v.Text).SingleOrDefault();
                Assert.Equal(lang["InTouchPlugin_Panel_Connecting"], shown());

                var lancte = (LANCTESection)PhoneStarConfiguration.Instance;
                // This is an address other than the one the rig sets, and Initialize is clicked
                // with it.
                lancte.BcmIpAddress = "127.0.0.2";
                rig.Button("Initialize").PerformClick();
                Assert.True(UIRig.Pump(() => shown() == lang["InTouchPlugin_Panel_ConnectionLost"]), shown());
                Assert.Equal(lang["InTouchPlugin_Title_Error"], decorator.Text);

                // No click follows; the periodic initialization, set to 300 ms by the rig, retries
                // with the restored address.
                lancte.BcmIpAddress = "127.0.0.1";
                // Once connected, the grid replaces the error view in the decorator.
                Assert.True(UIRig.Pump(() => decorator.Controls.Contains(rig.Panel.PrimeContactsGrid)), shown());
                Assert.Equal(lang["InTouchPanel_Title_PrimeContacts"], decorator.Text);
            }, false);
        }
    }
}
