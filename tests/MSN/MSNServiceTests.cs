/*
 * Joins the MSN service, its contact provider and the provider's single MSN directory on the model
 * thread, with Messenger fed from a data file written for each test. Run builds the three pieces
 * and initialises the provider before the service. It then runs the test body and uninitialises
 * the service and then the provider, even when the body fails. Tests drive Messenger (sign in,
 * status, contacts, exit) and then poll until the service or the provider shows the change. They
 * also check that instant messages, voice calls and the user's own presence reach Messenger.
 * Dispose exits any Messenger left running.
 */
using System;
using System.IO;
using System.Linq;
using MSNMessengerAPI;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.MSN.IM;
using ZentaTor.BriraTia.MSN.Telephony;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.MSN
{
    /// <summary>
    /// The MSN service, its facilities and contact provider, joined as the host's MSN constructor and
    /// dependency node join them, against the Messenger stand-in fed from a data file.
    /// </summary>
    [Collection("Settings")]
    public class MSNServiceTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own
        /// file, so tests don't read each other's data.
        /// </summary>
        private readonly string _data = Path.Combine(TestEnvironment.AppData, "msn-" + Guid.NewGuid().ToString("N") + ".txt");

        public MSNServiceTests()
        {
            // One line per person, as sign-in|name|status, with up to three numbers after them. As
            // the contact list test shows, Bob's third number (555 0103) becomes his SMS entry,
            // and the other two become plain phone entries.
            File.WriteAllLines(_data, new[] {
                "# user first, then contacts",
                "me@example.com|Me|ONLINE",
                "bob@example.com|Bob|AWAY|555 0101|555 0102|555 0103",
                "carol@example.com|Carol|BUSY" });
            // Messenger finds its data through this environment variable, which the constructor
            // sets before any test starts Messenger.
            Environment.SetEnvironmentVariable(MessengerProgram.DataFileSetting, _data);
        }

        public void Dispose()
        {
            // Exiting here means no Messenger outlives the test that started it.
            if (MessengerProgram.Running != null)
                MessengerProgram.Running.Exit();
        }

        /// <summary>
        /// Messenger reads the static Running on each use, so after a reconnect it refers to
        /// whichever Messenger is running at that moment.
        /// </summary>
        private class Msn
        {
            public MSNServiceImplementation Service;
            public MSNContactProvider Provider;
            public MsnContactDirectory Directory;
            public MessengerProgram Messenger { get { return MessengerProgram.Running; } }
            /// <summary>
            /// The directory yields null for an unknown sign-in, which the add and remove test
            /// polls for.
            /// </summary>
            public IUnassociatedContact Pool(string signin) { return (IUnassociatedContact)Directory.GetPoolContactByUniqueID(signin); }
        }

        // Providers are initialised before the tree initialises the services, as InTouchHost does.
        private static void Run(Action<Msn> body)
        {
            ModelThread.Run(d =>
            {
                // The dispatcher handed in is the model thread's, which the service captures.
                var msn = new Msn { Service = new MSNServiceImplementation(d) };
                msn.Provider = new MSNContactProvider(msn.Service);
                // Single throws unless the provider offers exactly one MSN directory.
                msn.Directory = ((IContactProvider)msn.Provider).ContactDirectories.OfType<MsnContactDirectory>().Single();
                msn.Provider.Initialize();
                msn.Service.Initialize();
                // Teardown runs in the reverse order of initialisation: the service goes down
                // before the provider.
                try { body(msn); }
                finally { msn.Service.UnInitialize(); msn.Provider.Uninitialize(); }
            });
        }

        /// <summary>
        /// Returns null when the contact has no entry of type T. SingleOrDefault throws if it has
        /// more than one.
        /// </summary>
        private static T Entry<T>(IContact contact) { return ((IUnassociatedContact)contact).Entries.OfType<T>().SingleOrDefault(); }

        [Fact]
        public void ComesOnlineWhenTheUserSignsIn()
        {
            // Only an offline user is written, so the service is operating but unavailable until
            // SignIn.
            File.WriteAllLines(_data, new[] { "me@example.com|Me|OFFLINE" });
            Run(msn =>
            {
                Assert.Equal(ServiceAvailabilityStatus.Unavailable, msn.Service.Status);
                Assert.Equal(ServiceAPIState.Operating, msn.Service.APIState);
                msn.Messenger.SignIn();
                Assert.Equal(ServiceAvailabilityStatus.Available, msn.Service.Status);
                // The user's presence entry is added after sign-in rather than at once, so this
                // waits for it.
                Assert.True(TestEnvironment.PumpUntil(() => Entry<MSNServicePresenceContactEntry>(msn.Provider.MyContact) != null));
                Assert.Equal(MSNPresence.msnpOnline, Entry<MSNServicePresenceContactEntry>(msn.Provider.MyContact).Presence);
            });
        }

        [Theory]
        [InlineData(false, ServiceAPIState.Faulted)]
        [InlineData(true, ServiceAPIState.Faulting)]
        public void StaysUnavailableWhenMessengerIsNotInstalledOrCannotStart(bool installed, ServiceAPIState state)
        {
            // If not installed, the variable is removed (null deletes it) and the service ends
            // Faulted. If installed, it names a file that doesn't exist, so Messenger can't start
            // and the state is Faulting.
            Environment.SetEnvironmentVariable(MessengerProgram.DataFileSetting, installed ? _data + ".missing" : null);
            Run(msn =>
            {
                Assert.Equal(ServiceAvailabilityStatus.Unavailable, msn.Service.Status);
                Assert.Equal(state, msn.Service.APIState);
            });
        }

        [Fact]
        public void TheContactListReachesTheProviderWithPresence()
        {
            Run(msn =>
            {
                Assert.Equal(ServiceAvailabilityStatus.Available, msn.Service.Status);
                var bob = msn.Pool("bob@example.com");
                Assert.Equal("Bob", bob.Name.FirstName);
                Assert.Equal(MSNPresence.msnpAway, Entry<MSNPresenceContactEntry>(bob).Presence);
                Assert.Equal("bob@example.com", Entry<MSNContactEntry>(bob).SigninName);
                Assert.Equal("555 0103", Entry<IIMSMSContactEntry>(bob).RawPhoneNumber);
                // SMS entries are excluded from the count, leaving two plain phone entries out of
                // Bob's three numbers.
                Assert.Equal(2, bob.Entries.OfType<IIMPhoneNumberContactEntry>().Count(e => !(e is IIMSMSContactEntry)));
                Assert.Equal(MSNPresence.msnpBusy, Entry<MSNPresenceContactEntry>(msn.Pool("carol@example.com")).Presence);

                // Including a pool contact makes the provider list it by unique ID, after a pump.
                msn.Directory.Include(bob);
                Assert.True(TestEnvironment.PumpUntil(() => msn.Provider.GetContactByUniqueID("bob@example.com") != null));
            });
        }

        [Fact]
        public void AContactsStatusChangeUpdatesItsPresenceEntry()
        {
            Run(msn =>
            {
                // Messenger reports a contact's status change through an event, so the presence
                // entry is polled rather than read straight away.
                msn.Messenger.SetStatus("bob@example.com", MISTATUS.MISTATUS_ON_THE_PHONE);
                Assert.True(TestEnvironment.PumpUntil(() =>
                    Entry<MSNPresenceContactEntry>(msn.Pool("bob@example.com")).Presence == MSNPresence.msnpOnThePhone));
            });
        }

        [Fact]
        public void ContactsAddedAndRemovedInMessengerAreAddedAndRemoved()
        {
            Run(msn =>
            {
                msn.Messenger.AddContact("dave@example.com", "Dave", MISTATUS.MISTATUS_ONLINE);
                Assert.True(TestEnvironment.PumpUntil(() => msn.Pool("dave@example.com") != null));
                Assert.Equal(MSNPresence.msnpOnline, Entry<MSNPresenceContactEntry>(msn.Pool("dave@example.com")).Presence);
                msn.Messenger.RemoveContact("bob@example.com");
                Assert.True(TestEnvironment.PumpUntil(() => msn.Pool("bob@example.com") == null));
            });
        }

        [Fact]
        public void StartsAConversationWithSeveralContacts()
        {
            Run(msn =>
            {
                var im = new MSNInstantMessaging(msn.Service);
                // Each participant is the MSN entry of its pool contact, in the order the assert
                // expects.
                var entries = new[] { "bob@example.com", "carol@example.com" }.Select(s => Entry<MSNContactEntry>(msn.Pool(s))).ToList();
                Assert.True(im.Consumes(entries[0]));
                im.InitiateMessage(entries);
                // Messenger records one conversation holding both sign-ins, in the order they were
                // passed.
                Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, msn.Messenger.Conversations.Single());
            });
        }

        [Fact]
        public void StartsAVoiceCall()
        {
            Run(msn =>
            {
                var telephony = new MSNTelephony(msn.Service);
                var bob = Entry<MSNContactEntry>(msn.Pool("bob@example.com"));
                Assert.True(telephony.Consumes(bob));
                telephony.MakeCall(bob);
                Assert.Equal(new[] { "bob@example.com" }, msn.Messenger.VoiceCalls);
            });
        }

        [Fact]
        public void SettingTheUsersPresenceChangesMessengerAndComesBack()
        {
            Run(msn =>
            {
                Assert.True(TestEnvironment.PumpUntil(() => Entry<MSNServicePresenceContactEntry>(msn.Provider.MyContact) != null));
                var mine = Entry<MSNServicePresenceContactEntry>(msn.Provider.MyContact);
                mine.SetPresence(MSNPresence.msnpBusy);
                // GetMyStatus shows the change at once, while the entry's own presence is only
                // updated when Messenger reports back, hence the pump.
                Assert.Equal(MSNPresence.msnpBusy, msn.Service.GetMyStatus());
                Assert.True(TestEnvironment.PumpUntil(() => mine.Presence == MSNPresence.msnpBusy));
            });
        }

        [Fact]
        public void ReconnectsAfterMessengerCloses()
        {
            Run(msn =>
            {
                msn.Messenger.Exit();
                Assert.Equal(ServiceAvailabilityStatus.Unavailable, msn.Service.Status);
                // The service has to notice the exit and start Messenger again, so this wait
                // passes an explicit limit.
                Assert.True(TestEnvironment.PumpUntil(() => msn.Service.Status == ServiceAvailabilityStatus.Available, 10000));
                Assert.NotNull(MessengerProgram.Running);
            });
        }
    }
}
