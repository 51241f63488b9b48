/*
 * Exercises the Skype service together with its instant messaging, telephony and contact provider,
 * over a client whose state is read from a data file for each test. Each test calls Start, which
 * writes that file or leaves it absent, points the client at it through an environment variable,
 * then builds the service and its three parts on the current thread's dispatcher. Assertions read
 * back either the model objects or what the client recorded through Client.Attach(): calls, chats
 * and the rewritten data file. Changes that arrive later are awaited with
 * TestEnvironment.PumpUntil, which runs the dispatcher's queued work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype;
using ZentaTor.BriraTia.Skype.Contacts;
using ZentaTor.BriraTia.Skype.IM;
using ZentaTor.BriraTia.Skype.Telephony;
using ZentaTor.BriraTia.Skype.Types;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.Skype
{
    /// <summary>
    /// The Skype service, its facilities and contact provider joined as the host's
    /// SkypeServiceConstructor joins them, against the client stand-in fed from a data file.
    /// </summary>
    public class SkypeTests
    {
        /// <summary>
        /// Each name holds a new Guid, and xUnit makes a class instance per test, so one test does
        /// not read another test's client state.
        /// </summary>
        private readonly string _data = Path.Combine(TestEnvironment.AppData, "skype-" + Guid.NewGuid().ToString("N") + ".txt");
        private ISkypeService _service;
        private SkypeInstantMessaging _im;
        private SkypeTelephony _telephony;
        private SkypeContactProvider _provider;

        private void Start(string data)
        {
            // With null no file is written, and since the path is new the client finds no data;
            // the unavailable test depends on this.
            if (data != null)
                File.WriteAllText(_data, data);
            // The variable is process-wide and is set before the service is built, so the client
            // reads this test's file; tests run one at a time, which keeps it from crossing
            // between tests.
            Environment.SetEnvironmentVariable(Client.DataFileSetting, _data);
            // The service is tied to this thread's dispatcher, so its queued work runs when this
            // thread pumps messages.
            _service = new SkypeServiceImplementation(Dispatcher.CurrentDispatcher);
            _im = new SkypeInstantMessaging(_service);
            _telephony = new SkypeTelephony(_service);
            _provider = new SkypeContactProvider(_service);
            // The provider is initialized before the service; the first test then expects status
            // and the own presence entry to be set already, with no pumping.
            _provider.Initialize();
            _service.Initialize();
        }

        /// <summary>
        /// The provider's contacts are pooled in its directory; the user includes some of them.
        /// </summary>
        private IUnassociatedContact Contact(string signin)
        {
            // Single throws unless exactly one SkypeContactDirectory is present; the contact is
            // found in its pool by sign-in name and cast to IUnassociatedContact.
            return (IUnassociatedContact)((IContactProvider)_provider).ContactDirectories
                .OfType<SkypeContactDirectory>().Single().GetPoolContactByUniqueID(signin);
        }

        /// <summary>
        /// One record per line: the signed-in user 'me' Online with two names, bob Away, carol
        /// Online. Presence is the third word, which later tests rewrite, e.g. 'bob Away' to 'bob
        /// DoNotDisturb'.
        /// </summary>
        private const string SignedIn = "user me Online Me Myself\ncontact bob Away Bob B\ncontact carol Online\n";

        [Fact]
        public void ComesOnlineWhenTheClientIsSignedIn()
        {
            Start(SignedIn);
            Assert.Equal(ServiceAvailabilityStatus.Available, _service.Status);
            // When signed in, the user's own contact carries exactly one service presence entry.
            var own = ((IUnassociatedContact)_provider.MyContact).Entries.OfType<ISkypeServicePresenceContactEntry>().Single();
            Assert.Equal(SkypeUserPresence.Online, own.Presence);
            Assert.Equal(ServiceAPIState.Operating, own.APIState);
        }

        [Fact]
        public void IsUnavailableWhenTheClientIsNotRunning()
        {
            // Null writes no data file: the service must then report Unavailable and a Faulted API
            // state, and the own contact gets no entries.
            Start(null);
            Assert.Equal(ServiceAvailabilityStatus.Unavailable, _service.Status);
            Assert.Equal(ServiceAPIState.Faulted, _service.APIState);
            Assert.Empty(((IUnassociatedContact)_provider.MyContact).Entries);
        }

        [Fact]
        public void ContactsReachTheProviderWithPresenceAndFollowChanges()
        {
            Start(SignedIn);
            var bob = Contact("bob");
            Assert.NotNull(bob);
            Assert.Equal("bob", bob.Entries.OfType<ISkypeContactEntry>().Single().SigninName);
            var presence = bob.Entries.OfType<ISkypePresenceContactEntry>().Single();
            Assert.Equal(SkypePresence.Away, presence.Presence);

            // Only bob's presence word changes; Reload makes the client reread the file, and the
            // change reaches the model later, so it is pumped for.
            File.WriteAllText(_data, SignedIn.Replace("bob Away", "bob DoNotDisturb"));
            Client.Attach().Reload();
            // This passes only if the entry taken before the reload is updated in place; a
            // replaced entry would leave this one Away until the five-second default timeout.
            Assert.True(TestEnvironment.PumpUntil(() => presence.Presence == SkypePresence.DoNotDisturb));
        }

        [Fact]
        public void CallsASkypeContact()
        {
            Start(SignedIn);
            var entry = Contact("bob").Entries.OfType<ISkypeContactEntry>().Single();
            // The telephony part must accept a Skype contact entry before MakeCall is given it.
            Assert.True(_telephony.Consumes(entry));
            _telephony.MakeCall(entry);
            // The call is read without pumping, so the client records it during MakeCall; Single
            // requires exactly one call.
            var call = Client.Attach().Calls.Single();
            Assert.Equal("bob", call.Target);
            // False marks a call to a Skype name, against the SkypeOut case below.
            Assert.False(call.ToPhoneNumber);
        }

        [Fact]
        public void MakesASkypeOutCallToAPhoneNumberEntry()
        {
            Start(SignedIn);
            // The first phone entry makes the shared dialing translation manager, tied to its thread's dispatcher:
            // let that be the model thread the other tests pump, as the program makes it on its main thread.
            ModelThread.Run(d => PhoneNumberContactEntry.DialingTranslationManager.GetType());
            // A contact of the provider made only to carry the phone entry.
            var someone = new UnassociatedContact(_provider, "someone");
            // Formatting is dropped on the way to the client: '+44 (20) 7946-0000' loses its
            // spaces, brackets and hyphen and becomes '+442079460000'.
            var number = new PhoneNumberContactEntry(someone, "+44 (20) 7946-0000");
            Assert.True(_telephony.Consumes(number));
            // Phone entries go through MakeSkypeOutCall, not MakeCall, and the recorded call is
            // flagged ToPhoneNumber.
            _telephony.MakeSkypeOutCall(number);
            var call = Client.Attach().Calls.Single();
            Assert.Equal("+442079460000", call.Target);
            Assert.True(call.ToPhoneNumber);
        }

        [Fact]
        public void StartsAChatWithContacts()
        {
            Start(SignedIn);
            // Typed as IIMContactEntry, the entry type InitiateMessage takes.
            var entries = new List<IIMContactEntry>
            {
                Contact("bob").Entries.OfType<ISkypeContactEntry>().Single(),
                Contact("carol").Entries.OfType<ISkypeContactEntry>().Single()
            };
            // Only the first entry's acceptance is checked.
            Assert.True(_im.Consumes(entries[0]));
            _im.InitiateMessage(entries);
            // Assert.Equal compares arrays in order, so the chat's members keep the order of the
            // entries passed in.
            Assert.Equal(new[] { "bob", "carol" }, Client.Attach().Chats.Single().Members);
        }

        [Fact]
        public void SetsTheUsersOwnPresence()
        {
            Start(SignedIn);
            var own = ((IUnassociatedContact)_provider.MyContact).Entries.OfType<ISkypeServicePresenceContactEntry>().Single();
            // The data file already holds the new presence for 'me' right after the call, so the
            // write to the client happens synchronously; the entry's own Presence is awaited by
            // pumping.
            own.SetPresence(SkypeUserPresence.DoNotDisturb);
            Assert.Contains("user me DoNotDisturb Me Myself", File.ReadAllText(_data));
            Assert.True(TestEnvironment.PumpUntil(() => own.Presence == SkypeUserPresence.DoNotDisturb));
            // A second change checks that the entry follows each update, not only the first.
            own.SetPresence(SkypeUserPresence.Hidden);
            Assert.True(TestEnvironment.PumpUntil(() => own.Presence == SkypeUserPresence.Hidden));
        }
    }
}
