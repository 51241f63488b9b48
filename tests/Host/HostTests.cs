using System;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Linq;
using BcmSwitch;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using MSNMessengerAPI;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Skype.Contacts;
using ZentaTor.Localization;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.Host
{
    /// <summary>
    /// The host reaches every stand-in (switch, Messenger, Skype, mailbox) through process-wide settings, so
    /// its tests run alone.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection { }

    /// <summary>
    /// The host as the add-in's start code creates it (InTouchHost, SetOutlookApp, StartupApi, Initialize)
    /// on a thread whose dispatcher the tests pump, with the stand-ins running: the switch with its dial
    /// plan, Messenger and Skype signed in from their data files, the mailbox file of the Outlook stand-in.
    /// </summary>
    [Collection("Host")]
    public class HostTests
    {
        /// <summary>
        /// This number places the outside calls; Stop hangs it up so a test that fails mid-call
        /// leaves no call on the switch.
        /// </summary>
        private const string Outside = "0555123456";

        /// <summary>
        /// Holds one test's files, settings and host, together with what the host reported while it
        /// ran.
        /// </summary>
        private class Rig
        {
            /// <summary>
            /// The "N" format gives a GUID with no hyphens, so each rig writes its data files into
            /// a folder of its own.
            /// </summary>
            public readonly string Dir = Path.Combine(TestEnvironment.AppData, "host-" + Guid.NewGuid().ToString("N"));
            public readonly LANCTESection Lancte = (LANCTESection)PhoneStarConfiguration.Instance;
            /// <summary>
            /// Each entry is "node type, node state, LANCTE service status", one per
            /// InitializationActivity; tests compare these entries sorted, because children may
            /// start in any order.
            /// </summary>
            public readonly List<string> Activity = new List<string>();
            /// <summary>
            /// Keeps the new API state passed to each ServiceFaulting event.
            /// </summary>
            public readonly List<ServiceAPIState> Faults = new List<ServiceAPIState>();
            public InTouchHost Host;

            public string SkypeData { get { return Path.Combine(Dir, "skype.txt"); } }

            public Rig(string switch_address)
            {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(Path.Combine(Dir, "dialplan.txt"), "4050;Me\n4051;Colleague\n5095;Desk;auto\n");
                File.WriteAllText(Path.Combine(Dir, "msn.txt"), "me@example.com|Me|ONLINE\nbob@example.com|Bob|AWAY\n");
                File.WriteAllText(SkypeData, "user me Online Me\ncontact bob Away Bob\n");
                Environment.SetEnvironmentVariable(Switch.DialPlanSetting, Path.Combine(Dir, "dialplan.txt"));
                Environment.SetEnvironmentVariable(MessengerProgram.DataFileSetting, Path.Combine(Dir, "msn.txt"));
                Environment.SetEnvironmentVariable(Client.DataFileSetting, SkypeData);
                Environment.SetEnvironmentVariable(OutlookStandIn.Mailbox.PathVariable, Path.Combine(Dir, "mailbox.xml"));
                Lancte.Extensions.Clear();
                Lancte.Extensions.Add("4050");
                Lancte.BcmIpAddress = switch_address;
            }

            public void Start()
            {
                // The handlers and the shortened periods are set before Initialize, so the first
                // initialization steps are recorded and the first retries already use 300 ms.
                Host = new InTouchHost();
                // Each step, with the LANCTE service's availability at that moment.
                Host.InitializationActivity += (s, e) => Activity.Add(e.AffectedNode.GetType().Name + " " + e.AffectedNode.CurrentState
                    + " " + Host.RootNode.Application.Service.Status);
                Host.ServiceFaulting += (s, o, n) => Faults.Add(n);
                // The retry period the code offers as a setting, shortened for the tests.
                foreach (IServiceDependencyTree node in Host.RootNode.ToArray())
                    node.PeriodicInitializationInverval = TimeSpan.FromMilliseconds(300);
                // So is the calendar mining period (five minutes).
                ((IOutlookService)Node<OutlookDependencyNode>().Application.Service).MiningInterval = TimeSpan.FromSeconds(1);
                // Outlook runs (stubs/Outlook/App/run-outlook.sh starts the OUTLOOK program on the mailbox).
                Assert.True(TestEnvironment.StartOutlook());
                Host.SetOutlookApp(new ApplicationClass());
                LancteService.StartupApi();
                Host.Initialize();
            }

            /// <summary>
            /// Single throws unless exactly one node in the tree is of type T.
            /// </summary>
            public IServiceDependencyTree Node<T>()
            {
                return Host.RootNode.ToArray().Single(n => n is T);
            }

            /// <summary>
            /// True only when every node reached through RootNode.ToArray reports Online.
            /// </summary>
            public bool AllOnline()
            {
                return Host.RootNode.ToArray().All(n => n.CurrentState == ServiceInitializationState.Online);
            }

            /// <summary>The phone, Messenger and Skype nodes online (the jobs that do not need Outlook).</summary>
            public bool PhoneAndMessengersOnline()
            {
                return Host.RootNode.ToArray().All(n => n is OutlookDependencyNode || n.CurrentState == ServiceInitializationState.Online);
            }

            /// <summary>
            /// Stop also runs after a Start that failed partway, so Host may still be null, and
            /// every later step is safe to repeat.
            /// </summary>
            public void Stop()
            {
                if (Host != null)
                {
                    Host.Uninitialize();
                    // The LANCTE service reports Unavailable as it stops, which the root's Waiting state
                    // takes for a failed start, so the root is left Offline and scheduled for retries on
                    // the shared timer; this takes it back to Waiting so it stays stopped in later tests.
                    Host.RootNode.Uninitialize();
                }
                LancteService.ShutdownApi();
                Switch.Instance.HangUp(Outside);
                // Exiting Messenger matters because UnreachableSwitch... asserts that no Messenger
                // program is running until the switch comes back.
                if (MessengerProgram.Running != null)
                    MessengerProgram.Running.Exit();
                TestEnvironment.StopOutlook();
            }
        }

        /// <summary>
        /// The Rig is created inside ModelThread.Run so that the host is built on the thread whose
        /// dispatcher the tests pump; the finally block tears it down even when an assertion in
        /// body fails.
        /// </summary>
        private static void Run(string switch_address, Action<Rig> body)
        {
            ModelThread.Run(d =>
            {
                Rig rig = new Rig(switch_address);
                try
                {
                    rig.Start();
                    body(rig);
                }
                finally
                {
                    rig.Stop();
                }
            });
        }

        /// <summary>
        /// Returns PumpUntil's result, so a false means the condition still did not hold when the
        /// 10000 limit ran out, and every caller asserts it true.
        /// </summary>
        private static bool Pump(Func<bool> condition)
        {
            return TestEnvironment.PumpUntil(condition, 10000);
        }

        [Fact]
        public void LancteStartsFirstThenItsChildrenAndUninitializeStopsThemAll()
        {
            Run("127.0.0.1", rig =>
            {
                // Five entries are expected: one per node, plus the Outlook node's extra Offline
                // step that the comment below explains.
                Assert.True(Pump(rig.AllOnline));
                // The Outlook service reports its API Faulted as each start begins (before it looks for the
                // OUTLOOK process), which takes its node offline until the service is available.
                Assert.Equal(new[] { "LancteDependencyNode Online Available", "MsnDependencyNode Online Available",
                    "OutlookDependencyNode Offline Available", "OutlookDependencyNode Online Available",
                    "SkypeDependencyNode Online Available" }, rig.Activity.OrderBy(a => a));
                Assert.All(rig.Host.Services, s => Assert.Equal(ServiceAvailabilityStatus.Available, s.Status));

                // After Uninitialize every service is Unavailable and each child node is back in
                // Waiting, not Offline.
                rig.Host.Uninitialize();
                Assert.All(rig.Host.Services, s => Assert.Equal(ServiceAvailabilityStatus.Unavailable, s.Status));
                Assert.All(rig.Host.RootNode.ChildNodes, n => Assert.Equal(ServiceInitializationState.Waiting, n.CurrentState));
            });
        }

        [Fact]
        public void UnreachableSwitchTakesTheTreeOfflineAndItsChildrenStartWhenItComesBack()
        {
            // With an empty switch address the LANCTE service cannot start, so the root goes
            // Offline and reports exactly one fault.
            Run("", rig =>
            {
                IServiceDependencyTree root = rig.Host.RootNode;
                Assert.True(Pump(() => root.CurrentState == ServiceInitializationState.Offline));
                Assert.Equal(ServiceErrorClassification.ServiceOffline, root.ErrorStack.GetTop().ErrorClass);
                Assert.Equal(ServiceAPIState.Faulted, Assert.Single(rig.Faults));
                // The children have not been started: Messenger was never asked to run.
                Assert.All(root.ChildNodes, n => Assert.Equal(ServiceInitializationState.Waiting, n.CurrentState));
                Assert.Null(MessengerProgram.Running);

                // Setting a reachable address lets the root's next periodic retry (300 ms here)
                // succeed; only then are the children started, which brings Messenger up.
                rig.Lancte.BcmIpAddress = "127.0.0.1";
                Assert.True(Pump(rig.PhoneAndMessengersOnline));
                Assert.NotNull(MessengerProgram.Running);
            });
        }

        [Fact]
        public void AChildWhoseServiceFailsGoesOfflineAndIsRetriedUntilItIsBack()
        {
            Run("127.0.0.1", rig =>
            {
                // Skype is not running when the tree starts it: its service reports the API Faulted.
                string data = File.ReadAllText(rig.SkypeData);
                File.Delete(rig.SkypeData);
                IServiceDependencyTree skype = rig.Node<SkypeDependencyNode>();
                Assert.True(Pump(() => skype.CurrentState == ServiceInitializationState.Offline));
                Assert.Equal(ServiceErrorClassification.ServiceOffline, skype.ErrorStack.GetTop().ErrorClass);
                // Messenger staying Online shows that a failed child does not affect its siblings.
                Assert.Equal(ServiceInitializationState.Online, rig.Node<MsnDependencyNode>().CurrentState);

                // Writing the file back lets a periodic retry bring the node Online with no
                // further action from the test.
                File.WriteAllText(rig.SkypeData, data);
                Assert.True(Pump(() => skype.CurrentState == ServiceInitializationState.Online));
                // Quitting while online takes it offline again.
                File.Delete(rig.SkypeData);
                Assert.True(Pump(() => skype.CurrentState == ServiceInitializationState.Offline));
            });
        }

        // The language libraries are built into bin/localization under the repository root.
        private static string LocalizationDir()
        {
            return Path.Combine(TestEnvironment.Root, "bin", "localization");
        }

        [Fact]
        public void SavedSettingsAreAppliedByTheHost()
        {
            // The logging level is stored before Run so that the host reads it when it starts; the
            // test expects a stored High to appear as Extended. The finally block puts back
            // Normal, turns the dialing rules off and restores the default language.
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Minotra\InTouch", "Logging level", LogDetailLevel.High.ToString());
            DialingRulesSection dialing = (DialingRulesSection)PhoneStarConfiguration.Instance;
            LanguageSection language = (LanguageSection)PhoneStarConfiguration.Instance;
            try
            {
                Run("127.0.0.1", rig =>
                {
                    Assert.Equal(LogDetailLevel.Extended, ApplicationLog<HostLogCategories>.LogLevel);
                    var telephony = (LANCTETelephonyFacility)rig.Host.GetFacilityByClrType(typeof(LANCTETelephonyFacility));

                    // As the options page applies them.
                    rig.Lancte.Extensions.Clear();
                    rig.Lancte.Extensions.Add("4051");
                    dialing.IntraBCMDialingRulesEnabled = true;
                    dialing.IntraBCMLength = 5;
                    dialing.IntraBCMPrefix = "9";
                    language.LocalizationDir = LocalizationDir();
                    language.ActiveLanguage = LanguageId.German;
                    // The checks below run straight after Save with no Pump, so the host must
                    // apply saved settings during Save, on this thread.
                    PhoneStarConfiguration.Instance.Save();

                    Assert.Equal(new[] { "4051" }, telephony.Extensions.Select(e => e.RawPhoneNumber));
                    var rules = PhoneNumberContactEntry.DialingTranslationManager;
                    Assert.True(rules.IntracompanyDialingEnabled);
                    Assert.Equal(5, rules.IntracompanyPhoneNumberLength);
                    Assert.Equal("9", rules.IntracompanyDialingPrefix);
                    Assert.Equal(LanguageId.German, LanguageManager.Instance.CurrentLanguage.LanguageId);
                });
            }
            finally
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Minotra\InTouch", "Logging level", LogDetailLevel.Normal.ToString());
                dialing.IntraBCMDialingRulesEnabled = false;
                language.ActiveLanguage = LanguageId.Default;
                PhoneStarConfiguration.Instance.Save();
            }
        }

        [Fact]
        public void AvailableActionsListEveryFacilityConsumingAnEntryOfTheContact()
        {
            Run("127.0.0.1", rig =>
            {
                Assert.True(Pump(rig.AllOnline));
                // The contact has four entries; the expected lists show which facilities take each
                // one: the phone number is used by LANCTE and Skype telephony and by the Outlook
                // scheduler, the Messenger entry by Messenger telephony and messaging, the Skype
                // entry by Skype telephony and messaging, and the email entry by Outlook mail
                // only.
                var contact = new UnassociatedContact(null, "bob");
                new PhoneNumberContactEntry(contact, "4051");
                new EmailContactEntry(contact, "bob@example.com");
                new MSNContactEntry(contact, "bob@example.com");
                new SkypeContactEntry(contact, "bob");
                // Each action is reduced to "facility type, entry type" and sorted, so the
                // comparisons do not depend on the order in which the host lists them.
                Func<FacilityType, IEnumerable<string>> actions = type => rig.Host.HelperFunctions
                    .GetAvailableActions(contact, type).Select(a => a.Facility.GetType().Name + " " + a.ContactEntry.GetType().Name).OrderBy(a => a);

                Assert.Equal(new[] { "LANCTETelephonyFacility PhoneNumberContactEntry", "MSNTelephony MSNContactEntry",
                    "SkypeTelephony PhoneNumberContactEntry", "SkypeTelephony SkypeContactEntry" }, actions(FacilityType.Telephony));
                Assert.Equal(new[] { "MSNInstantMessaging MSNContactEntry", "SkypeInstantMessaging SkypeContactEntry" },
                    actions(FacilityType.InstantMessaging));
                Assert.Equal(new[] { "OutlookEmail EmailContactEntry" }, actions(FacilityType.Email));
                Assert.Equal(new[] { "OutlookScheduler PhoneNumberContactEntry" }, actions(FacilityType.Scheduler));
            });
        }

        [Fact]
        public void ACallOnTheUsersExtensionSetsMessengerAndSkypePresenceAndItsEndRestoresThem()
        {
            Run("127.0.0.1", rig =>
            {
                Assert.True(Pump(rig.PhoneAndMessengersOnline));
                Messenger messenger = new Messenger();
                Client skype = Client.Attach();
                // The call is placed only after the user's contact shows four entries, so the host
                // has finished picking up the user's details before the test checks presence.
                Assert.True(Pump(() => rig.Host.RootContactProvider.MyContact.Contacts.Count() == 4));

                // The call goes from the outside number to 4050, the extension the Rig configured
                // as the user's.
                Assert.Equal(Code.OKAY, Switch.Instance.Call(Outside, "4050"));
                Assert.True(Pump(() => messenger.MyStatus == MISTATUS.MISTATUS_ON_THE_PHONE));
                // The switch's thread pushes the call's presence, Messenger first, so Skype may follow a moment later.
                Assert.True(Pump(() => skype.MyStatus == ClientStatus.DoNotDisturb));

                Switch.Instance.HangUp(Outside);
                Assert.True(Pump(() => messenger.MyStatus == MISTATUS.MISTATUS_ONLINE));
                Assert.True(Pump(() => skype.MyStatus == ClientStatus.Online));
            });
        }

        [Fact]
        public void AMeetingInTheCalendarSetsMessengerAndSkypePresenceAndItsEndRestoresThem()
        {
            Run("127.0.0.1", rig =>
            {
                Assert.True(Pump(rig.AllOnline));
                Messenger messenger = new Messenger();
                Client skype = Client.Attach();

                // A busy meeting that began five minutes ago and ends in thirty is running now;
                // with the mining period set to one second, the host soon sees it and sets
                // Messenger Busy and Skype Do Not Disturb.
                var meeting = (AppointmentItem)new ApplicationClass().CreateItem(OlItemType.olAppointmentItem);
                meeting.Subject = "Review";
                meeting.Start = DateTime.Now.AddMinutes(-5);
                meeting.End = DateTime.Now.AddMinutes(30);
                meeting.BusyStatus = OlBusyStatus.olBusy;
                meeting.Save();
                Assert.True(Pump(() => messenger.MyStatus == MISTATUS.MISTATUS_BUSY));
                // No Pump here: once Messenger shows Busy, Skype is expected to show Do Not
                // Disturb as well.
                Assert.Equal(ClientStatus.DoNotDisturb, skype.MyStatus);

                // Moving the end to a minute ago makes the meeting already over at the next mining
                // pass, which restores Online on both.
                meeting.End = DateTime.Now.AddMinutes(-1);
                meeting.Save();
                Assert.True(Pump(() => messenger.MyStatus == MISTATUS.MISTATUS_ONLINE));
                Assert.True(Pump(() => skype.MyStatus == ClientStatus.Online));
            });
        }

        [Fact]
        public void MissedCallsReportedByTheSwitchReachTheHostsList()
        {
            Run("127.0.0.1", rig =>
            {
                Assert.True(Pump(rig.PhoneAndMessengersOnline));
                var telephony = (LANCTETelephonyFacility)rig.Host.GetFacilityByClrType(typeof(LANCTETelephonyFacility));
                var calls = new List<LANCTECall>();
                telephony.CallListChanged += (s, e) => calls.Add(e.Call);
                Assert.Equal(Code.OKAY, Switch.Instance.Call(Outside, "4050"));
                // The test waits until the call has been seen ringing before it hangs up, so the
                // host knows of the call that then goes unanswered.
                Assert.True(Pump(() => calls.Any(c => c.State == LANCTECallState.IncomingCallState)));
                Switch.Instance.HangUp(Outside);

                // Hanging up an incoming call that no one answered should leave exactly one missed
                // call, whose remote number is the outside caller.
                Assert.True(Pump(() => rig.Host.MissedCallsProvider.MissedCalls.Count == 1));
                Assert.Equal(Outside, rig.Host.MissedCallsProvider.MissedCalls.Single().RemoteNumber);
            });
        }
    }
}
