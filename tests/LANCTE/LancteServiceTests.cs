/*
 * Starts the LANCTE service, telephony facility and contact provider against the switch on
 * loopback, then checks device lists, start-up failures, presence, DND and forwarding, contact
 * listing and missed calls. Each test runs inside ModelThread.Run and builds a fresh LancteRig on
 * that thread. The service gets that thread's current dispatcher, so tests wait with Pump rather
 * than blocking. LancteRig writes its dial plan once, edits the shared configuration, and on
 * disposal stops the service and contacts, clears the extensions and restores the address. The
 * last test checks error-message lookup without a rig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using BcmSwitch;
using clr_CteApi;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LANCTE.Contacts;
using ZentaTor.BriraTia.LANCTE.Error;
using ZentaTor.BriraTia.LANCTE.MissedCalls;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.Localization;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.LANCTE
{
    /// <summary>
    /// The LANCTE service, telephony facility and contact provider joined as the host's LANCTE
    /// constructor and dependency node join them, against the switch stand-in at 127.0.0.1, on the
    /// tests' model thread (the main thread whose dispatcher they get).
    /// </summary>
    sealed class LancteRig : IDisposable
    {
        /// <summary>
        /// The caller number the rig's tests use. Dispose hangs it up so no call from it outlives a
        /// test.
        /// </summary>
        public const string Outside = "0555123456";
        /// <summary>
        /// The process-wide configuration, which other classes in the Settings collection also
        /// edit.
        /// </summary>
        public readonly LANCTESection Settings = (LANCTESection)PhoneStarConfiguration.Instance;
        public readonly LancteService Service;
        public readonly LANCTETelephonyFacility Telephony;
        public readonly LANCTEContactProvider Contacts;
        /// <summary>
        /// Every status the service reported, in order; the start-up failure test expects exactly
        /// one.
        /// </summary>
        public readonly List<ServiceAvailabilityStatus> Statuses = new List<ServiceAvailabilityStatus>();
        readonly string _address;

        /// <summary>The switch's dial plan for the rigs: the user (4050), two colleagues and a desk that answers.</summary>
        public static readonly string Plan = Path.Combine(TestEnvironment.AppData, "lancte-dialplan.txt");

        static LancteRig()
        {
            // Runs once before any rig is built. Each line is extension;name, with an optional
            // third field.
            File.WriteAllText(Plan, "4050;Mia Mayer\n4051;Bob Baker\n4052;Dan Diaz\n5095;Carol Cole;auto\n");
        }

        /// <summary>
        /// Builds a rig on the shared Plan file.
        /// </summary>
        public LancteRig(string address, params string[] extensions) : this(Plan, address, extensions) { }

        /// <param name="plan">The switch's dial plan file; null: none.</param>
        public LancteRig(string plan, string address, string[] extensions)
        {
            // Setting a null plan removes the variable, so the switch starts without a dial plan.
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, plan);
            _address = Settings.BcmIpAddress;
            Settings.Extensions.Clear();
            foreach (string e in extensions)
                Settings.Extensions.Add(e);
            Settings.BcmIpAddress = address;

            // LancteServiceConstructor.Construct
            Service = new LancteService(Dispatcher.CurrentDispatcher);
            Telephony = new LANCTETelephonyFacility(Service);
            Contacts = new LANCTEContactProvider(Service);
            Contacts.MyContactFacility = Telephony;
            // Subscribed before Initialize, so the first status change is recorded.
            Service.ServiceAvailabilityChanged += (s, o, n) => Statuses.Add(n);
            Contacts.Initialize();
            // LancteDependencyNode.InitializeImplementation
            foreach (string e in Settings.Extensions)
                Telephony.AddLocalExtension(new PhoneNumberContactEntry(null, e));
            // Start-up results arrive later through the dispatcher, which is why tests wait with
            // Pump before asserting.
            Service.Initialize();
        }

        public static bool Pump(Func<bool> condition)
        {
            // Waits up to 8000 ms for condition through TestEnvironment.PumpUntil and returns its
            // result.
            return TestEnvironment.PumpUntil(condition, 8000);
        }

        public BcmDevice Device(string extension)
        {
            // Single throws unless exactly one device has this extension.
            return Service.BcmDevices.Single(d => d.Extension == extension);
        }

        public static PhoneNumberContactEntry Number(string n)
        {
            return new PhoneNumberContactEntry(null, n);
        }

        public void Dispose()
        {
            // Ends any call the outside number still has, so the next rig starts with idle
            // extensions. Then the service stops before the contacts, and the settings are put
            // back.
            Switch.Instance.HangUp(Outside);
            Service.UnInitialize();
            Contacts.Uninitialize();
            Settings.Extensions.Clear();
            Settings.BcmIpAddress = _address;
        }
    }

    [Collection("Settings")]
    public class LancteServiceTests
    {
        /// <summary>The devices are the switch's extensions and the configured ones (4060 is not in the dial plan);
        /// the facility's lines stay the configured extensions.</summary>
        [Fact]
        public void ServiceListsTheSwitchsAndTheConfiguredExtensionsAndTheFacilityOnlyTheConfigured()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050", "4060"))
                {
                    List<string> lines = new List<string>();
                    rig.Telephony.BcmDeviceListChanged += (s, e) => lines.Add(e.BcmDevice.Extension);
                    // Two line events are expected, one each for the configured 4050 and 4060.
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available && lines.Count == 2));
                    // 4051, 4052 and 5095 come from the dial plan; 4060 is added from
                    // configuration although the plan lacks it.
                    Assert.Equal(new[] { "4050", "4051", "4052", "4060", "5095" }, rig.Service.BcmDevices.Select(d => d.Extension).OrderBy(x => x));
                    Assert.True(rig.Service.BcmDevices.All(d => d.AuthorizedForThisUser));
                    Assert.Equal(new[] { "4050", "4060" }, lines.OrderBy(x => x));
                    Assert.Equal(LancteServiceError.NoError, rig.Service.LastInitializationError);
                    Assert.Equal(ServiceAPIState.Operating, rig.Service.APIState);
                    // SwitchInfo arrives separately from Available, so it is awaited on its own.
                    Assert.True(LancteRig.Pump(() => rig.Service.SwitchInfo != null));
                    Assert.Equal(Switch.DnLength, rig.Service.SwitchInfo.DnLength);
                }
            });
        }

        [Theory]
        [InlineData("127.0.0.2", "4050", LancteServiceError.BcmConnectionFailure)]
        [InlineData("127.0.0.1", "", LancteServiceError.NoConfiguredLines)]
        public void FailedStartLeavesTheServiceUnavailableWithItsError(string address, string extension, LancteServiceError error)
        {
            // No dial plan: the switch lists no extension, so without a configured one there is no device.
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig(null, address, extension.Length > 0 ? new[] { extension } : new string[0]))
                {
                    // Pump's result is not asserted here; Assert.Single below fails if no status
                    // or more than one arrived.
                    LancteRig.Pump(() => rig.Statuses.Count > 0);
                    Assert.Equal(ServiceAvailabilityStatus.Unavailable, Assert.Single(rig.Statuses));
                    Assert.Equal(error, rig.Service.LastInitializationError);
                    Assert.Empty(rig.Service.BcmDevices);
                }
            });
        }

        /// <summary>A colleague's phone (4051, not the user's line): its presence follows, its calls are not the user's.</summary>
        [Fact]
        public void PresenceFollowsAColleaguesExtension()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050"))
                {
                    List<LANCTECall> calls = new List<LANCTECall>();
                    rig.Telephony.CallListChanged += (s, e) => calls.Add(e.Call);
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available));
                    IBcmDevicePresence presence = rig.Device("4051").Presence;
                    // Bob's contact put in the panel: the contact provider asks to monitor his phone.
                    SinglePoolContactDirectory directory = ((IContactProvider)rig.Contacts).ContactDirectories.OfType<SinglePoolContactDirectory>().Single();
                    IContact bob = null;
                    Assert.True(LancteRig.Pump(() => (bob = directory.ContactPool.FirstOrDefault(c => c.UniqueIdentifier == "4051_Lancte")) != null));
                    directory.Include(bob);
                    // Including the contact starts monitoring, so the presence reports Idle.
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle));

                    Assert.Equal(Code.OKAY, Switch.Instance.Call(LancteRig.Outside, "4051"));
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Ringing));
                    Switch.Instance.Answer("4051");
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.OnCall));
                    // A second caller while 4051 is on a call gives CallWait.
                    Assert.Equal(Code.OKAY, Switch.Instance.Call("05559999", "4051"));
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.CallWait));
                    Switch.Instance.HangUp("4051");
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle && !presence.Calls.Any()));
                    // Calls on the colleague's extension never reach the facility's call list.
                    Assert.Empty(calls);

                    // Turning monitoring off returns the presence to Unavailable.
                    presence.PresenceMonitoringIsDesired = false;
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Unavailable));
                }
            });
        }

        [Fact]
        public void DndAndForwardingAreSwitchedOnAndOffOnTheUsersExtension()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050"))
                {
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available));
                    IBcmDevicePresence presence = rig.Device("4050").Presence;
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle));
                    PhoneNumberContactEntry mine = LancteRig.Number("4050"), target = LancteRig.Number(LancteRig.Outside);

                    Assert.NotEqual(Guid.Empty, rig.Telephony.EnableDND(mine));
                    // DND shows up as the presence state, and forwarding as ForwardedAddress,
                    // which is null or empty once turned off.
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.DoNotDisturb));
                    rig.Telephony.DisableDND(mine);
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle));

                    rig.Telephony.EnableCallForward(mine, target);
                    Assert.True(LancteRig.Pump(() => presence.ForwardedAddress == LancteRig.Outside));
                    rig.Telephony.DisableCallForward(mine, target);
                    Assert.True(LancteRig.Pump(() => string.IsNullOrEmpty(presence.ForwardedAddress)));
                }
            });
        }

        [Fact]
        public void ContactProviderListsOneContactPerDeviceAndFollowsTheSettings()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050", "4060"))
                {
                    SinglePoolContactDirectory directory = ((IContactProvider)rig.Contacts).ContactDirectories.OfType<SinglePoolContactDirectory>().Single();
                    Func<string[]> listed = () => directory.ContactPool.Select(c => c.UniqueIdentifier).OrderBy(x => x).ToArray();
                    // One contact per device, identified as the extension plus _Lancte, including
                    // 4060 from configuration.
                    Assert.True(LancteRig.Pump(() => listed().SequenceEqual(new[] { "4050_Lancte", "4051_Lancte", "4052_Lancte", "4060_Lancte", "5095_Lancte" })));

                    IUnassociatedContact contact = (IUnassociatedContact)directory.ContactPool.Single(c => c.UniqueIdentifier == "4051_Lancte");
                    Assert.Equal("4051", contact.Entries.OfType<IPhoneNumberContactEntry>().Single().RawPhoneNumber);
                    // The contact's presence entry is the device's own presence object, not a
                    // copy.
                    Assert.Same(rig.Device("4051").Presence, contact.Entries.OfType<LANCTEPresenceContactEntry>().Single().PresenceSource);
                    // Named from the switch.
                    Assert.True(LancteRig.Pump(() => contact.Name.DisplayName == "Bob Baker (4051)"), contact.Name.DisplayName);

                    // A configured extension the switch does not list comes and goes with the settings; a listed one stays.
                    rig.Settings.Extensions.Add("4061");
                    rig.Settings.Extensions.Remove("4060");
                    // 4061 appears and 4060 goes, while 4050 stays after removal because the
                    // switch lists it.
                    rig.Settings.Extensions.Remove("4050");
                    Assert.True(LancteRig.Pump(() => listed().SequenceEqual(new[] { "4050_Lancte", "4051_Lancte", "4052_Lancte", "4061_Lancte", "5095_Lancte" })));
                }
            });
        }

        [Fact]
        public void UnansweredCallToTheUsersExtensionIsReportedMissed()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050"))
                {
                    List<string> missed = new List<string>();
                    new LANCTEMissedCallsListener(rig.Telephony).MissedCall += (s, e) => missed.Add(e.RemoteNumber);
                    List<LANCTECall> calls = new List<LANCTECall>();
                    rig.Telephony.CallListChanged += (s, e) => calls.Add(e.Call);
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available
                        && rig.Device("4050").Presence.State == BcmDevicePresenceState.Idle));

                    Assert.Equal(Code.OKAY, Switch.Instance.Call(LancteRig.Outside, "4050"));
                    // Waits until the call is ringing in before the caller hangs up, so it counts
                    // as unanswered.
                    Assert.True(LancteRig.Pump(() => calls.Any(c => c.State == LANCTECallState.IncomingCallState)));
                    Switch.Instance.HangUp(LancteRig.Outside);
                    Assert.True(LancteRig.Pump(() => missed.Count > 0));
                    // Exactly one missed call, reported with the caller's number.
                    Assert.Equal(new[] { LancteRig.Outside }, missed);
                }
            });
        }

        [Fact]
        public void CteErrorsTakeTheirLocalizedMessage()
        {
            // A known code maps to the current language's text; for me_NOT_FORWARDED the key is
            // CteError_NOT_FORWARDED.
            Assert.Equal(LanguageManager.Instance.CurrentLanguage["CteError_NOT_FORWARDED"], ErrorMessages.LocalizedCteErrorMessage(clr_CteError.me_NOT_FORWARDED, true));
            // A value outside the enum yields fixed text with the number instead of a lookup.
            Assert.Equal("Unknown return code 999", ErrorMessages.LocalizedCteErrorMessage((clr_CteError)999, true));
        }
    }
}
