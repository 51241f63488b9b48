using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using BcmSwitch;
using Microsoft.Office.Interop.Outlook;
using MSNMessengerAPI;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Forms;
using ZentaTor.InTouch.InTouchPlugin.Options;
using ZentaTor.Localization;
using ZentaTor.InTouch.InTouchPlugin;
using ZentaTor.Tests;
using ZentaTor.Tests.Model;
using Application = System.Windows.Forms.Application;
using Office = Microsoft.Office.Core;

namespace Tests.Plugin
{
    /// <summary>
    /// The add-in as Outlook runs it: registered through its COM registration functions, loaded from the
    /// registration by the Add-in Express stand-in for an Outlook object model application (2007, or 2003 with
    /// Version 11), started with the stand-ins running (switch, Messenger, Skype, OUTLOOK on the mailbox), its
    /// windows' command bars and ribbon clicked as the OUTLOOK program clicks them, and stopped.
    /// </summary>
    [Collection("Host")]
    public partial class AddinTests : IDisposable
    {
        /// <summary>
        /// The caller number for incoming calls from outside the switch's extensions; Run's cleanup
        /// hangs it up.
        /// </summary>
        private const string Outside = "0555123456";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test writes its data files into its
        /// own new directory.
        /// </summary>
        private readonly string _dir = Path.Combine(TestEnvironment.AppData, "addin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The configuration is one shared instance. Through this cast, the constructor and the
        /// tests change its switch settings in place, and those changes carry over to later tests.
        /// </summary>
        private readonly LANCTESection _lancte = (LANCTESection)PhoneStarConfiguration.Instance;
        private string _entry;

        private ApplicationClass _app;
        private AddinModule _module;
        private Explorer _explorer;
        /// <summary>
        /// Holds the explorer's selection. The Explorer reads this list through the lambda given in
        /// Run, so Select changes what the add-in sees without creating a new explorer.
        /// </summary>
        private readonly List<object> _selected = new List<object>();
        private ContactItem _bob;
        private IPhoneStarHost _host;

        public AddinTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "dialplan.txt"), "4050;Me\n4051;Bob\n5095;Desk;auto\n");
            // Bob appears in the Messenger and Skype data under the same e-mail address that his
            // Outlook contact gets in Run.
            File.WriteAllText(Path.Combine(_dir, "msn.txt"), "me@example.com|Me|ONLINE\nbob@example.com|Bob|AWAY\n");
            File.WriteAllText(Path.Combine(_dir, "skype.txt"), "user me Online Me\ncontact bob Away Bob\n");
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, Path.Combine(_dir, "dialplan.txt"));
            Environment.SetEnvironmentVariable(MessengerProgram.DataFileSetting, Path.Combine(_dir, "msn.txt"));
            Environment.SetEnvironmentVariable(Client.DataFileSetting, Path.Combine(_dir, "skype.txt"));
            // Written before OUTLOOK and the add-in's Outlook application both open it.
            File.WriteAllText(Path.Combine(_dir, "mailbox.xml"), "<mailbox user='me'><addressbook name='Global Address List'>"
                + "<user id='me' DisplayName='Mia Mayer' BusinessPhone='4050' SmtpAddress='me@example.com'/></addressbook>"
                + "<store id='s' name='Mailbox - Mia Mayer' owner='me' default='true'><folder name='Inbox' kind='inbox'/>"
                + "<folder name='Contacts' kind='contacts'/><folder name='Calendar' kind='calendar'/></store></mailbox>");
            Environment.SetEnvironmentVariable(OutlookStandIn.Mailbox.PathVariable, Path.Combine(_dir, "mailbox.xml"));
            // The user's only extension is the first one in the dial plan, and the switch is
            // reached on the local machine.
            _lancte.Extensions.Clear();
            _lancte.Extensions.Add("4050");
            _lancte.BcmIpAddress = "127.0.0.1";
            // Registration writes its entry file under this folder, so the folder and the entry
            // path are fixed before any test registers.
            ADXAddinModule.AddinsFolder = Path.Combine(_dir, "addins");
            _entry = Path.Combine(ADXAddinModule.AddinsFolder, "InTouchPlugin.AddinModule.xml");
        }

        public void Dispose()
        {
            TestEnvironment.StopOutlook();
        }

        /// <summary>Outlook starts with the add-in registered and the contact Bob in its mailbox; the body runs once
        /// the phone system is up and the user's device known; Outlook then closes.</summary>
        private void Run(string version, Action body)
        {
            Assert.True(TestEnvironment.StartOutlook());
            ModelThread.Run(d =>
            {
                // Registers first, so that LoadRegistered below finds the module through the entry
                // just written.
                ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, false);
                _app = new ApplicationClass { Version = version };
                // Bob is saved before the module loads, so he is already in the mailbox when the
                // add-in starts.
                _bob = (ContactItem)_app.CreateItem(OlItemType.olContactItem);
                _bob.FirstName = "Bob";
                _bob.LastName = "Baker";
                _bob.BusinessTelephoneNumber = "4051";
                _bob.Email1Address = "bob@example.com";
                _bob.Save();
                _explorer = new Explorer("Contacts", () => _selected);
                // Single throws unless the registration yields exactly one module of this type.
                _module = ADXAddinModule.LoadRegistered(_app).OfType<AddinModule>().Single();
                try
                {
                    _module.FireStartupComplete();
                    _host = InTouchSystemPresenter.Instance.Host;
                    // ToArray takes a snapshot of the node list before each node is changed. A 300
                    // ms period shortens the wait for services that initialize periodically.
                    foreach (IServiceDependencyTree node in _host.RootNode.ToArray())
                        node.PeriodicInitializationInverval = TimeSpan.FromMilliseconds(300);
                    // Monitored on the switch, so that the switch reports the device's calls to the add-in.
                    Assert.True(Pump(() => { BcmDevice me = Telephony.GetBcmDevice(new PhoneNumberContactEntry(null, "4050")); return me != null && me.MonitorDeviceId > 0; }));
                    body();
                }
                finally
                {
                    // Cleanup runs even when the body fails. Close and shutdown are raised to the
                    // module, the host's services are stopped, an open inspector's item is closed
                    // and the open forms are disposed.
                    _module.FireExplorerClose(_explorer);
                    _module.FireBeginShutdown();
                    _explorer.Close();
                    // _host stays null if startup threw before it was read.
                    if (_host != null)
                        _host.RootNode.Uninitialize();
                    // ActiveInspector can return null, so the one-element array is filtered and an
                    // item is closed only when an inspector is open.
                    foreach (Inspector i in new[] { _app.ActiveInspector() }.Where(i => i != null))
                        ((OutlookItem)i.CurrentItem).CloseInspector();
                    // ToList copies OpenForms first, because disposing a form removes it from that
                    // collection while it is being enumerated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        f.Dispose();
                    Switch.Instance.HangUp(Outside);
                    Switch.Instance.HangUp("4050");
                    if (MessengerProgram.Running != null)
                        MessengerProgram.Running.Exit();
                }
            });
        }

        /// <summary>
        /// Pumps messages until the condition holds or PumpUntil's limit of 15000 is reached, and
        /// returns whether the condition held; callers assert on that result.
        /// </summary>
        private static bool Pump(Func<bool> condition)
        {
            return TestEnvironment.PumpUntil(condition, 15000);
        }

        /// <summary>
        /// Looks up the switch facility from the host on each read, so it works only while _host is
        /// set during a Run body.
        /// </summary>
        private LANCTETelephonyFacility Telephony
        {
            get { return (LANCTETelephonyFacility)_host.GetFacilityByClrType(typeof(LANCTETelephonyFacility)); }
        }

        /// <summary>
        /// Walks controls depth first and yields each popup before its own controls. For example,
        /// A, popup P holding B and C, then D yields A, P, B, C, D.
        /// </summary>
        private static IEnumerable<Office.CommandBarControl> All(IEnumerable<Office.CommandBarControl> controls)
        {
            foreach (Office.CommandBarControl c in controls)
            {
                yield return c;
                var popup = c as Office.CommandBarPopup;
                if (popup != null)
                    foreach (Office.CommandBarControl inner in All(popup.Controls.Cast<Office.CommandBarControl>()))
                        yield return inner;
            }
        }

        /// <summary>
        /// Returns the first visible, enabled button with this caption from any bar, or null. Tests
        /// pump on a non-null result to wait for the add-in to build the button.
        /// </summary>
        private static Office.CommandBarButton Button(Office.CommandBars bars, string caption)
        {
            return All(bars.SelectMany(b => b.Controls.Cast<Office.CommandBarControl>()))
                .OfType<Office.CommandBarButton>().FirstOrDefault(c => c.Visible && c.Enabled && c.Caption == caption);
        }

        /// <summary>
        /// Replaces the selection with one item and raises the selection change, to which the
        /// add-in answers by updating its toolbar for that item.
        /// </summary>
        private void Select(object item)
        {
            _selected.Clear();
            _selected.Add(item);
            _module.FireExplorerSelectionChange(_explorer);
        }

        /// <summary>Bob's extension rings: the call that the add-in placed from the user's phone reached it.</summary>
        private static bool BobRings()
        {
            return Switch.Instance.Answer("4051") == Code.OKAY;
        }

        [Fact]
        public void RegisterWritesTheEntryAndUnregisterRemovesIt()
        {
            // False as the second argument registers and true unregisters, as the two file checks
            // show.
            ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, false);
            Assert.Contains("InTouch Plug-in v1.0", File.ReadAllText(_entry));

            ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, true);
            Assert.False(File.Exists(_entry));
        }

        [Fact]
        public void TheRegisteredAddinStartsItsServicesWithOutlookAndStopsThemWithIt()
        {
            IPhoneStarHost host = null;
            Run("12.0", () =>
            {
                host = _host;
                Assert.True(Pump(() => host.Services.All(s => s.Status == ServiceAvailabilityStatus.Available)));
                Assert.Contains(_explorer.CommandBars, bar => bar.Name == "InTouch" && bar.Controls.Count > 0);
            });
            // Once Run returns, the presenter no longer has a host and every service the host had
            // reports Unavailable.
            Assert.Null(InTouchSystemPresenter.Instance.Host);
            Assert.All(host.Services, s => Assert.Equal(ServiceAvailabilityStatus.Unavailable, s.Status));
        }


        /// <summary>
        /// Lists the captions of the visible controls, with "(off)" after disabled ones. It is used
        /// as the assertion message when an expected button is missing.
        /// </summary>
        private static string Captions(Office.CommandBars bars)
        {
            return string.Join(" | ", All(bars.SelectMany(b => b.Controls.Cast<Office.CommandBarControl>())).Where(c => c.Visible)
                .Select(c => c.Caption + (c.Enabled ? "" : "(off)")));
        }

        private static bool Shown<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Any();
        }

        /// <summary>
        /// Shows Bob's item, then raises NewInspector and then InspectorActivate for its inspector,
        /// in the order the add-in receives them from Outlook.
        /// </summary>
        private Inspector OpenBob()
        {
            _bob.Display(false);
            Inspector inspector = _app.ActiveInspector();
            _module.FireNewInspector(inspector, "Contacts");
            _module.FireInspectorActivate(inspector, "Contacts");
            return inspector;
        }

        [Fact]
        public void ExplorerToolbarShowsTheSelectedContactAndItsCallEmailAndReminderRun()
        {
            Run("12.0", () =>
            {
                Select(_bob);
                // The e-mail button for the selected contact shows that the toolbar has been
                // rebuilt for Bob; the name check and the call button depend on that rebuild.
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Send e-mail to bob@example.com") != null), Captions(_explorer.CommandBars));
                Assert.Contains(All(_explorer.CommandBars["InTouch"].Controls.Cast<Office.CommandBarControl>()), c => c.Caption == "Bob Baker");

                // Executing the call button makes the add-in place a call from the user's phone to
                // Bob's business extension, which BobRings then detects.
                Button(_explorer.CommandBars, "Call Business: 4051").Execute();
                Assert.True(Pump(BobRings));

                Button(_explorer.CommandBars, "Send e-mail to bob@example.com").Execute();
                var mail = (MailItem)_app.ActiveInspector().CurrentItem;
                // Outlook collections start at index 1, so this is the first recipient of the new
                // mail.
                Assert.Equal("bob@example.com", mail.Recipients[1].Name);

                string subject = null;
                // Hooks the call-back dialog before the button opens it. The first handler chooses
                // the call-back option and records the subject, and the second returns the
                // Schedule button.
                TestEnvironment.WhenShown<CallBackDialog>(f => { TestEnvironment.All<RadioButton>(f).First(r => r.Text.StartsWith("Call back on")).Checked = true; subject = f.Subject; },
                    f => TestEnvironment.All<Button>(f).First(b => b.Text == "Schedule"));
                Button(_explorer.CommandBars, "Schedule a call to 4051").Execute();
                // The scheduled reminder is saved into the mailbox file, so the test waits until
                // the recorded subject appears there.
                Assert.True(Pump(() => subject != null && File.ReadAllText(Path.Combine(_dir, "mailbox.xml")).Contains(subject)));
            });
        }

        [Fact]
        public void ExplorerToolbarSetsDoNotDisturbAndForwardsToTheNumberGivenInTheDialog()
        {
            Run("12.0", () =>
            {
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Do not disturb") != null));
                Button(_explorer.CommandBars, "Do not disturb").Execute();
                // Each execution toggles Do not disturb: the first leaves the button down and the
                // second leaves it up, once the switch state has come back.
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Do not disturb").State == Office.MsoButtonState.msoButtonDown));
                Button(_explorer.CommandBars, "Do not disturb").Execute();
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Do not disturb").State == Office.MsoButtonState.msoButtonUp));

                bool forwarded = false;
                // The handler is attached before the dialog gives the forward number, so the
                // switch's forward event for the user's device is not missed.
                Telephony.GetBcmDevice(new PhoneNumberContactEntry(null, "4050")).EnableCallForwardEvent += (s, e) => forwarded = true;
                TestEnvironment.WhenShown<CallForwardForm>(f => f.Controls.OfType<TextBox>().Single().Text = "4051");
                Button(_explorer.CommandBars, "Forward to other number...").Execute();
                Assert.True(Pump(() => forwarded));
                // With the forward set, an outside call to the user's extension must ring Bob's
                // extension instead.
                Assert.Equal(Code.OKAY, Switch.Instance.Call(Outside, "4050"));
                Assert.True(Pump(BobRings));
            });
        }

        [Fact]
        public void AForwardTheSwitchRefusesShowsABalloon()
        {
            Run("12.0", () =>
            {
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Forward to other number...") != null));
                // This number is not in the dial plan, so the switch refuses the forward and the
                // add-in shows a balloon with the bad-number title.
                TestEnvironment.WhenShown<CallForwardForm>(f => f.Controls.OfType<TextBox>().Single().Text = "4999");
                Button(_explorer.CommandBars, "Forward to other number...").Execute();
                Assert.True(Pump(Shown<UserNotificationPopup>));
                Assert.Equal(LanguageManager.Instance.CurrentLanguage["BalloonNotification_ForwardBadDn_Title"],
                    Application.OpenForms.OfType<UserNotificationPopup>().Single().Title);
            });
        }

        [Fact]
        public void InspectorToolbarOfAnOpenContactCallsIt2003()
        {
            Run("11.0", () =>
            {
                Inspector inspector = OpenBob();
                Assert.True(Pump(() => Button(inspector.CommandBars, "Call Business: 4051") != null), Captions(inspector.CommandBars));
                Button(inspector.CommandBars, "Call Business: 4051").Execute();
                Assert.True(Pump(BobRings));
            });
        }

        [Fact]
        public void InspectorRibbonMenuOfAnOpenContactCallsIt2007()
        {
            Run("12.0", () =>
            {
                Inspector inspector = OpenBob();
                Func<IEnumerable<ADXRibbonCustomControl>, IEnumerable<ADXRibbonCustomControl>> flat = null;
                // Flattens the visible ribbon controls recursively. Menus are expanded through
                // CreateMenu for this inspector and containers through their Controls, so the call
                // button can be found at any depth.
                flat = cs => cs.Where(c => c.Visible).SelectMany(c => new[] { c }.Concat(c is ADXRibbonMenu ? flat(((ADXRibbonMenu)c).CreateMenu(inspector))
                    : c is ADXRibbonContainerControl ? flat(((ADXRibbonContainerControl)c).Controls) : new ADXRibbonCustomControl[0]));
                Func<ADXRibbonButton> call = () => flat(_module.RibbonTabs).OfType<ADXRibbonButton>().FirstOrDefault(b => b.Caption == "Call Business: 4051");
                Assert.True(Pump(() => call() != null), string.Join(" | ", flat(_module.RibbonTabs).Select(c => c.Caption)));
                call().Click(inspector);
                Assert.True(Pump(BobRings));
            });
        }

        [Fact]
        public void ContextMenuOfTheSelectedContactOffersItsCall2003()
        {
            Run("11.0", () =>
            {
                Assert.True(Pump(() => Button(_explorer.CommandBars, "Do not disturb") != null));
                Select(_bob);
                // As Outlook 2003 shows its item context menu: the "Context Menu" bar's update, then the bar shows.
                Office.CommandBar menu = _explorer.CommandBars.Add("Context Menu", Office.MsoBarPosition.msoBarTop, false, true);
                _explorer.CommandBars.RaiseOnUpdate();
                menu.Visible = true;
                // The add-in fills the bar while handling the update, so its buttons are there
                // once the bar is shown.
                Office.CommandBarButton call = All(menu.Controls.Cast<Office.CommandBarControl>()).OfType<Office.CommandBarButton>()
                    .FirstOrDefault(c => c.Caption == "Call Business: 4051");
                Assert.True(call != null, string.Join(" | ", All(menu.Controls.Cast<Office.CommandBarControl>()).Select(c => c.Caption)));
                call.Execute();
                Assert.True(Pump(BobRings));
            });
        }

        [Fact]
        public void ContextMenuOfTheSelectedContactOffersItsCall2007()
        {
            Run("12.0", () =>
            {
                Select(_bob);
                // With 12.0 the context menu is filled through the application's item context menu
                // event on a new bar, not through the explorer's update.
                Office.CommandBar menu = new Office.CommandBars().Add("Context Menu", Office.MsoBarPosition.msoBarTop, false, true);
                _app.RaiseItemContextMenuDisplay(menu, _explorer.Selection);
                Office.CommandBarButton call = All(menu.Controls.Cast<Office.CommandBarControl>()).OfType<Office.CommandBarButton>()
                    .FirstOrDefault(c => c.Caption == "Call Business: 4051");
                Assert.True(call != null, string.Join(" | ", All(menu.Controls.Cast<Office.CommandBarControl>()).Select(c => c.Caption)));
                call.Execute();
                Assert.True(Pump(BobRings));
                _app.RaiseContextMenuClose(Microsoft.Office.Interop.Outlook.OlContextMenu.olItemContextMenu);
                // When the item context menu closes, the add-in removes every control it added to
                // the bar.
                Assert.Equal(0, menu.Controls.Count);
            });
        }

        [Fact]
        public void AnIncomingCallPopsUpTheNotification()
        {
            Run("12.0", () =>
            {
                // A call from outside to the user's extension must bring up the incoming-call
                // popup.
                Assert.Equal(Code.OKAY, Switch.Instance.Call(Outside, "4050"));
                Assert.True(Pump(Shown<IncomingCallPopup>));
            });
        }

        [Fact]
        public void AtFirstStartWithNoExtensionThePromptOffersTheSwitchsExtensionsAndSavesTheChoice()
        {
            // With no extension saved, startup prompts for one. The handler is hooked on the model
            // thread before Run, records the offered extensions and picks the user's.
            _lancte.Extensions.Clear();
            PhoneStarConfiguration.Instance.Save();
            string[] offered = null;
            ModelThread.Run(_ => TestEnvironment.WhenShown<PromptForExtensionForm>(f =>
            {
                ComboBox box = TestEnvironment.All<ComboBox>(f).Single();
                offered = box.Items.Cast<string>().ToArray();
                box.SelectedItem = "4050";
            }));
            Run("12.0", () =>
            {
                Assert.True(Pump(() => Telephony.Extensions.Length > 0));
                // The prompt offers the switch's extensions in dial plan order, and the choice is
                // saved both in the shared configuration and in the settings file.
                Assert.Equal(new[] { "4050", "4051", "5095" }, offered);
                Assert.Equal(new[] { "4050" }, _lancte.Extensions.ToArray());
                Assert.Contains("Number=\"4050\"", File.ReadAllText(Path.Combine(TestEnvironment.SettingsDir, "SettingsMain.xml")));
                Telephony.MakeCall(new PhoneNumberContactEntry(null, "4050"), new PhoneNumberContactEntry(null, "4051"));
                Assert.True(Pump(BobRings));
            });
        }
    }
}
