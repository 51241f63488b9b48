using System;
using System.Collections.Generic;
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
        public const string Outside = "0555123456";
        public readonly LANCTESection Settings = (LANCTESection)PhoneStarConfiguration.Instance;
        public readonly LancteService Service;
        public readonly LANCTETelephonyFacility Telephony;
        public readonly LANCTEContactProvider Contacts;
        public readonly List<ServiceAvailabilityStatus> Statuses = new List<ServiceAvailabilityStatus>();
        readonly string _address;

        public LancteRig(string address, params string[] extensions)
        {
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
            Service.ServiceAvailabilityChanged += (s, o, n) => Statuses.Add(n);
            Contacts.Initialize();
            // LancteDependencyNode.InitializeImplementation
            foreach (string e in Settings.Extensions)
                Telephony.AddLocalExtension(new PhoneNumberContactEntry(null, e));
            Service.Initialize();
        }

        public static bool Pump(Func<bool> condition)
        {
            return TestEnvironment.PumpUntil(condition, 8000);
        }

        public BcmDevice Device(string extension)
        {
            return Service.BcmDevices.Single(d => d.Extension == extension);
        }

        public static PhoneNumberContactEntry Number(string n)
        {
            return new PhoneNumberContactEntry(null, n);
        }

        public void Dispose()
        {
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
        [Fact]
        public void ServiceBecomesAvailableWithTheConfiguredExtensionsAsDevices()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050", "4051"))
                {
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available));
                    Assert.Equal(new[] { "4050", "4051" }, rig.Service.BcmDevices.Select(d => d.Extension).OrderBy(x => x));
                    Assert.Equal(LancteServiceError.NoError, rig.Service.LastInitializationError);
                    Assert.Equal(ServiceAPIState.Operating, rig.Service.APIState);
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
            // Without an extension the devices are those of the switch's dial plan: here none.
            string plan = Environment.GetEnvironmentVariable(Switch.DialPlanSetting);
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, null);
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig(address, extension.Length > 0 ? new[] { extension } : new string[0]))
                {
                    LancteRig.Pump(() => rig.Statuses.Count > 0);
                    Assert.Equal(ServiceAvailabilityStatus.Unavailable, Assert.Single(rig.Statuses));
                    Assert.Equal(error, rig.Service.LastInitializationError);
                    Assert.Empty(rig.Service.BcmDevices);
                }
            });
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, plan);
        }

        [Fact]
        public void PresenceFollowsAMonitoredExtension()
        {
            ModelThread.Run(_ =>
            {
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050", "4051"))
                {
                    Assert.True(LancteRig.Pump(() => rig.Service.Status == ServiceAvailabilityStatus.Available));
                    IBcmDevicePresence presence = rig.Device("4051").Presence;
                    // The contact provider asks to monitor every listed extension.
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle));

                    Assert.Equal(0, Switch.Instance.Call(LancteRig.Outside, "4051"));
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Ringing));
                    Switch.Instance.Answer("4051");
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.OnCall));
                    Assert.Equal(0, Switch.Instance.Call("05559999", "4051"));
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.CallWait));
                    Switch.Instance.HangUp("4051");
                    Assert.True(LancteRig.Pump(() => presence.State == BcmDevicePresenceState.Idle && !presence.Calls.Any()));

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
                using (LancteRig rig = new LancteRig("127.0.0.1", "4050", "4051"))
                {
                    SinglePoolContactDirectory directory = ((IContactProvider)rig.Contacts).ContactDirectories.OfType<SinglePoolContactDirectory>().Single();
                    Func<string[]> listed = () => directory.ContactPool.Select(c => c.UniqueIdentifier).OrderBy(x => x).ToArray();
                    Assert.True(LancteRig.Pump(() => listed().SequenceEqual(new[] { "4050_Lancte", "4051_Lancte" })));

                    IUnassociatedContact contact = (IUnassociatedContact)directory.ContactPool.Single(c => c.UniqueIdentifier == "4051_Lancte");
                    Assert.Equal("4051", contact.Entries.OfType<IPhoneNumberContactEntry>().Single().RawPhoneNumber);
                    Assert.Same(rig.Device("4051").Presence, contact.Entries.OfType<LANCTEPresenceContactEntry>().Single().PresenceSource);

                    rig.Settings.Extensions.Add("4052");
                    rig.Settings.Extensions.Remove("4051");
                    Assert.True(LancteRig.Pump(() => listed().SequenceEqual(new[] { "4050_Lancte", "4052_Lancte" })));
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

                    Assert.Equal(0, Switch.Instance.Call(LancteRig.Outside, "4050"));
                    Assert.True(LancteRig.Pump(() => calls.Any(c => c.State == LANCTECallState.IncomingCallState)));
                    Switch.Instance.HangUp(LancteRig.Outside);
                    Assert.True(LancteRig.Pump(() => missed.Count > 0));
                    Assert.Equal(new[] { LancteRig.Outside }, missed);
                }
            });
        }

        [Fact]
        public void CteErrorsTakeTheirLocalizedMessage()
        {
            Assert.Equal(LanguageManager.Instance.CurrentLanguage["CteError_NOT_FORWARDED"], ErrorMessages.LocalizedCteErrorMessage(clr_CteError.me_NOT_FORWARDED, true));
            Assert.Equal("Unknown return code 999", ErrorMessages.LocalizedCteErrorMessage((clr_CteError)999, true));
        }
    }
}
