/*
 * Checks what a contact row's menus and double-clicks do in the panel, with Bob included through
 * UIRig. The menu test counts the group labels and the actions naming Bob's number or address,
 * then runs the first action and expects a call view. The double-click test expands Bob to his two
 * entries and double-clicks the phone entry to call. The last test runs the mail, call-back, MSN
 * and Skype actions and checks each where it lands: the mail inspector, the mailbox file, the
 * messenger's conversations and the Skype client's chats.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MSNMessengerAPI;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.Calls;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Presenters.Contacts;

namespace ZentaTor.Tests.UI
{
    /// <summary>A contact's context menu in the panel, its entries and their double-click.</summary>
    [Collection("Host")]
    public class ContactMenuTests
    {
        [Fact]
        public void ContactMenuOffersEachServicesActions()
        {
            UIRig.Run(rig =>
            {
                ContactPresenter bob = rig.Include("Bob");
                // Include returns the presenter before its view exists, so each test pumps for the
                // view.
                Assert.True(UIRig.Pump(() => bob.View != null));
                UIRig.Click(bob.View, MouseButtons.Right);
                // A group per service that takes one of Bob's entries (telephony, e-mail with the call-back, Skype), each
                // with its actions, then the managing group.
                ToolStripItem[] items = UIRig.MenuItems().Cast<ToolStripItem>().ToArray();
                Assert.Equal(5, items.OfType<ToolStripLabel>().Count());
                Assert.Equal(4, items.OfType<ToolStripMenuItem>().Count(i => i.Text.Contains("4051") || i.Text.Contains("bob@example.com")));

                // The first group's action, the call, runs: the call shows in the active call area.
                items.OfType<ToolStripMenuItem>().First().PerformClick();
                Assert.True(UIRig.Pump(() => TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).Any(v => v.ContactInfo.Contains("Bob"))));
                // The call is hung up at the switch so none is left open after the test.
                BcmSwitch.Switch.Instance.HangUp("4051");
            });
        }

        [Fact]
        public void DoubleClickExpandsAContactToItsEntriesAndRunsAnEntrysBestActionTheCall()
        {
            UIRig.Run(rig =>
            {
                ContactPresenter bob = rig.Include("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                // Collapsed, Bob's row holds no entry views; the double-click expands it to two.
                Assert.Empty(TestEnvironment.All<EntryView>(bob.View));
                UIRig.Click(bob.View, MouseButtons.Left, true);
                Assert.True(UIRig.Pump(() => TestEnvironment.All<EntryView>(bob.View).Count() == 2));
                PhoneNumberEntryView phone = TestEnvironment.All<PhoneNumberEntryView>(bob.View).Single();
                // Double-clicking the phone entry runs its best action, the call; the view must
                // also offer hang-up to count.
                UIRig.Click(phone, MouseButtons.Left, true);
                Assert.True(UIRig.Pump(() => TestEnvironment.All<CallView>(rig.Panel.ActiveCallArea).Any(v => v.ContactInfo.Contains("Bob") && v.HangupAvailable)));
                BcmSwitch.Switch.Instance.HangUp("4051");
            });
        }

        private static void RunMenuItem(Control view, string text)
        {
            // Opens the view's context menu, then clicks the item found by its text.
            UIRig.Click(view, MouseButtons.Right);
            UIRig.MenuItem(text).PerformClick();
        }

        [Fact]
        public void ContactMenuSendsMailSchedulesACallBackAndOpensInstantMessages()
        {
            UIRig.Run(rig =>
            {
                ContactPresenter bob = rig.Include("Bob");
                Assert.True(UIRig.Pump(() => bob.View != null));
                RunMenuItem(bob.View, "Send e-mail to bob@example.com");
                // A new interop application object reaches the mail inspector the menu opened.
                var mail = (Microsoft.Office.Interop.Outlook.MailItem)new Microsoft.Office.Interop.Outlook.ApplicationClass().ActiveInspector().CurrentItem;
                Assert.Equal("bob@example.com", mail.Recipients[1].Name);

                string subject = null;
                // The handler is set before the menu item runs, since the modal dialog blocks the
                // click until answered; it picks a 'Call back on' option, keeps the subject and
                // presses Schedule.
                TestEnvironment.WhenShown<CallBackDialog>(f => { TestEnvironment.All<RadioButton>(f).First(r => r.Text.StartsWith("Call back on")).Checked = true; subject = f.Subject; },
                    f => TestEnvironment.All<Button>(f).First(b => b.Text == "Schedule"));
                RunMenuItem(bob.View, "Schedule a call to 4051");
                // The schedule is confirmed by the subject appearing in the mailbox file in the
                // rig's folder.
                Assert.True(UIRig.Pump(() => subject != null && File.ReadAllText(Path.Combine(rig.Dir, "mailbox.xml")).Contains(subject)));

                // The MSN and Skype actions are run on the Bob row that WithRowFrom passes for the
                // named directory.
                rig.WithRowFrom("MSN", "Bob", row => RunMenuItem(row.View, "Send an instant message to bob@example.com"));
                Assert.Equal(new[] { "bob@example.com" }, MessengerProgram.Running.Conversations.Single());
                rig.WithRowFrom("Skype", "Bob", row => RunMenuItem(row.View, "Send a Skype message to bobsky"));
                // The chat is read from the client without pumping, so it is started during the
                // click.
                Assert.Equal(new[] { "bobsky" }, Client.Attach().Chats.Single().Members);
            });
        }
    }
}
