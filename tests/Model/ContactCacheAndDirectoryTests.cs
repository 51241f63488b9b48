/*
 * Model tests run on a model thread with a dispatcher. In the first, a contact provider writes its
 * contacts to a cache file when its service goes offline, and a fresh provider rebuilds them from
 * that file. In the second, a directory filters by search term and saves its included contacts,
 * and a new directory reads them back. The last checks that a contact collection keeps identifiers
 * unique. Settings files are deleted first, so each check starts with no saved state.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.Tests.Model
{
    /// <summary>
    /// xUnit does not run test classes that share the "Settings" collection in parallel, and these
    /// classes all use the same settings directory.
    /// </summary>
    [Collection("Settings")]
    public class ContactCacheAndDirectoryTests
    {
        [Fact]
        public void ContactsAreCachedWhenTheServiceGoesOfflineAndLoadedWithTheirEntries()
        {
            ModelThread.Run(d =>
            {
                var cacheFile = Path.Combine(TestEnvironment.SettingsDir, "cache_TestContactProvider.xml");
                // File.Delete does not throw when the file is absent; removing a cache left by an
                // earlier run means the later File.Exists wait proves this run wrote it.
                File.Delete(cacheFile);
                var service = new TestService(d, ServiceAvailabilityStatus.Available);
                var online = new TestContactProvider(service, ContactProviderType.OUTLOOK);
                var ann = new UnassociatedContact(online, "ol-ann");
                ann.Name.FirstName = "Ann";
                new PhoneNumberContactEntry(ann, "5551234");
                new SMSContactEntry(ann, "0412345678");
                new EmailContactEntry(ann, "ann@example.org");
                new IMContactEntry(ann, "ann@im.example.org");
                online.Initialize();
                online.CompleteList(new IContact[] { ann });
                // Making the service unavailable is what the next wait expects to produce the
                // cache file; the file is then checked to hold the e-mail entry's text.
                service.SetStatus(ServiceAvailabilityStatus.Unavailable);
                Assert.True(TestEnvironment.PumpUntil(() => File.Exists(cacheFile)));
                Assert.Contains("ann@example.org", File.ReadAllText(cacheFile));

                // This provider's service is unavailable from the start, so after Initialize its
                // contact can only come from the cache file.
                var offline = new TestContactProvider(new TestService(d, ServiceAvailabilityStatus.Unavailable), ContactProviderType.OUTLOOK);
                offline.Initialize();
                var loaded = (UnassociatedContact)offline.GetContactByUniqueID("ol-ann");
                Assert.Equal("Ann", loaded.Name.FirstName);
                // The reloaded contact belongs to the new provider, not to the one that wrote the
                // cache.
                Assert.Same(offline, loaded.ContactProvider);
                Assert.Equal(new[] { typeof(PhoneNumberContactEntry), typeof(SMSContactEntry), typeof(EmailContactEntry), typeof(IMContactEntry) },
                    loaded.Entries.Select(e => e.GetType()));
                // Index 1 holds the SMS entry because the entries keep the order checked just
                // above.
                Assert.Equal("0412345678", ((SMSContactEntry)loaded.Entries.ElementAt(1)).RawPhoneNumber);
                Assert.Equal("ann@im.example.org", ((IMContactEntry)loaded.Entries.ElementAt(3)).SigninName);
                Assert.Same(loaded, loaded.Entries.First().ParentContact);
            });
        }

        [Fact]
        public void DirectoryFiltersAndKeepsItsIncludedContacts()
        {
            ModelThread.Run(d =>
            {
                File.Delete(Path.Combine(TestEnvironment.SettingsDir, "directory_Test.xml"));
                var service = new TestService(d, ServiceAvailabilityStatus.Available);
                var provider = new TestContactProvider(service, ContactProviderType.LanCte);
                var ann = provider.Add("a", "Ann", "Lee", "201");
                var bob = provider.Add("b", "Bob", "Stone", "202");
                // The e-mail entry with a null address stays on the contact through the filtering,
                // include and save steps below.
                new EmailContactEntry(ann, null);
                var directory = new TestDirectory(service);
                // Returns true once the directory is initialised, waiting at most five seconds.
                Assert.True(directory.BlockUntiInitialised(TimeSpan.FromSeconds(5)));
                directory.MergeContactsIntoPool(new IContact[] { ann, bob }, true, true);

                // The lower-case "sto" matches the surname "Stone" and no other name, which leaves
                // a count of one.
                directory.SearchTerm = "sto";
                Assert.Equal(1, directory.Count);
                IContact answered = null;
                directory.GetContactAt_Response += (s, e) => answered = e.Contact;
                directory.GetContactAt(0);
                // The answer arrives through the response event, so the dispatcher is pumped until
                // the answer is set.
                Assert.True(TestEnvironment.PumpUntil(() => answered != null));
                Assert.Same(bob, answered);
                directory.SearchTerm = "";
                Assert.Equal(2, directory.Count);

                Assert.True(directory.Include(ann));
                Assert.True(directory.Include(bob));
                Assert.True(directory.Exclude(bob));
                // Include and Exclude return true when they change membership; a second Exclude
                // finds the contact already out and returns false.
                Assert.False(directory.Exclude(bob));
                directory.SaveIncludedContacts();
                var file = Path.Combine(TestEnvironment.SettingsDir, "directory_Test.xml");
                // Saving completes asynchronously, so the test waits for the file before a new
                // directory reads it.
                Assert.True(TestEnvironment.PumpUntil(() => File.Exists(file)));

                var reloaded = new TestDirectory(service);
                Assert.True(reloaded.BlockUntiInitialised(TimeSpan.FromSeconds(5)));
                Assert.True(reloaded.IsIncluded(ann));
                Assert.False(reloaded.IsIncluded(bob));
            });
        }

        [Fact]
        public void AContactCollectionKeepsItsSortedAndIdentifierIndexesTogether()
        {
            var contacts = new ContactCollection();
            var ann = new UnassociatedContact(null, "a");
            ann.Name.FirstName = "Ann";
            contacts.Add(ann);
            var annAgain = new UnassociatedContact(null, "a");
            annAgain.Name.FirstName = "Anna";
            // A second contact with identifier "a" is rejected with ArgumentException, and the
            // stored contact stays.
            Assert.Throws<ArgumentException>(() => contacts.Add(annAgain));
            Assert.Equal(new IContact[] { ann }, contacts);

            // Another instance with the stored identifier removes the stored contact from both.
            Assert.True(contacts.Remove(annAgain));
            Assert.Empty(contacts);
            // The identifier indexer gives null for an identifier that is absent.
            Assert.Null(contacts["a"]);

            // Enumerating is not upset by a change made meanwhile.
            contacts.Add(ann);
            foreach (IContact c in contacts)
                contacts.Add(new UnassociatedContact(null, "b"));
            Assert.Equal(2, contacts.Count);
        }
    }
}
