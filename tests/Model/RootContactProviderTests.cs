/*
 * Tests how the root contact provider merges contacts, saves the merges and reads them back. Two
 * test providers, one of each provider type, give the root three contacts. The first test merges
 * two of them and names the merge, then checks the merge's prime status, sort index, sort key,
 * saved file and reload, and finally deletes the merge. The second test checks that associating a
 * merge with itself gives null and changes nothing. Each test deletes the data file and its backup
 * first, then runs its body on the model thread with that thread's dispatcher.
 */
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.Tests.Model
{
    [Collection("Settings")]
    public class RootContactProviderTests
    {
        /// <summary>
        /// Builds a root over two providers whose services report Available. It gives the first
        /// provider one contact and the second provider two, and returns once initialization and
        /// pending updates are done, so Count starts at 3 when no merges are saved. The first test
        /// calls it twice, and the second call makes a new root that reads what the first one
        /// saved. The out parameters return the contact objects created by that call.
        /// </summary>
        private static RootContactProvider StartRoot(Dispatcher d, out UnassociatedContact ann, out UnassociatedContact annie)
        {
            var lancte = new TestContactProvider(new TestService(d, ServiceAvailabilityStatus.Available), ContactProviderType.LanCte);
            var outlook = new TestContactProvider(new TestService(d, ServiceAvailabilityStatus.Available), ContactProviderType.OUTLOOK);
            ann = lancte.Add("ext-201", "Ann", "Lee", "201");
            annie = outlook.Add("ol-ann", "Annie", "Lee", "5551234");
            outlook.Add("ol-bob", "Bob", "Stone", "5559876");
            var root = new RootContactProvider(d);
            root.AddContactProvider(lancte);
            root.AddContactProvider(outlook);
            root.Initialize();
            // Waits so that the providers' contacts are in place before callers count them or look
            // them up.
            root.WaitForUpdatesToFinish();
            return root;
        }

        /// <summary>
        /// Removes the root's saved data file and its backup from the settings directory.
        /// File.Delete does not throw for an absent file, so this also works on a first run.
        /// </summary>
        private static void DeleteDataFiles()
        {
            File.Delete(Path.Combine(TestEnvironment.SettingsDir, "RootContactProvider_data.xml"));
            File.Delete(Path.Combine(TestEnvironment.SettingsDir, "RootContactProvider_data.bak"));
        }

        [Fact]
        public void AssociationsNamesAndPrimesAreKeptAndReadBack()
        {
            ModelThread.Run(d =>
            {
                DeleteDataFiles();
                UnassociatedContact ann, annie;
                var root = StartRoot(d, out ann, out annie);
                IRootContactProvider iroot = root;
                // Before any merge, each contact is its own entry: 3 entries, and the entry under
                // the first provider's id wraps only that one contact.
                Assert.Equal(3, root.Count);
                Assert.Same(ann, root.GetContactByUniqueID("ext-201").Contacts.Single());

                // Merging the first provider's contact with the second provider's Annie takes the
                // count from 3 to 2. The test checks prime status only after pumping the
                // dispatcher until the root reports it.
                var merged = iroot.CreateAssociation(root.GetContactByUniqueID("ext-201"), annie, true);
                iroot.SetAmalgamationName(merged, new Name("Ann", "Lee-Smith", ""));
                TestEnvironment.PumpUntil(() => iroot.IsPrime(merged.UniqueIdentifier));
                Assert.Equal(2, root.Count);
                // Both sides are ordered by unique identifier, so only membership is compared, not
                // the order inside the merge.
                Assert.Equal(new[] { annie, ann }.OrderBy(c => c.UniqueIdentifier), merged.Contacts.OrderBy(c => c.UniqueIdentifier));
                Assert.True(iroot.IsAssociation(merged));
                // The merge is also reported prime under the id of the first provider's contact
                // that it took in.
                Assert.True(iroot.IsPrime("ext-201"));
                Assert.Equal(1, merged.PrimeSortIndex);
                // The sort key begins with the prime sort index 1 and then the amalgamation name,
                // and the next line checks that the merge comes first in Contacts.
                Assert.StartsWith("1_Ann Lee-Smith_", merged.ProviderFunctions.SortKey);
                Assert.Same(merged, iroot.Contacts.First());
                root.Uninitialize();

                // The file is read after Uninitialize and must by then hold the merge, marked as
                // an absorb, and the surname set above.
                var file = File.ReadAllText(Path.Combine(TestEnvironment.SettingsDir, "RootContactProvider_data.xml"));
                Assert.Contains("action=\"absorb\"", file);
                Assert.Contains("Surname=\"Lee-Smith\"", file);

                // A fresh root over fresh providers, with the data file left in place, must
                // rebuild the merge under the same unique identifier with its name, two contacts
                // and prime index.
                root = StartRoot(d, out ann, out annie);
                iroot = root;
                var reloaded = (IAmalgamatedContact)root.GetContactByUniqueID(merged.UniqueIdentifier);
                TestEnvironment.PumpUntil(() => iroot.IsPrime(reloaded.UniqueIdentifier));
                Assert.Equal("Ann Lee-Smith", reloaded.Name.DisplayName);
                Assert.Equal(2, reloaded.ContactCount);
                Assert.Equal(1, reloaded.PrimeSortIndex);

                // Deleting the merge splits it again: the first contact stops being prime, the
                // count returns to 3 and the merged identifier no longer resolves.
                iroot.DeleteAssociations(reloaded);
                TestEnvironment.PumpUntil(() => !iroot.IsPrime("ext-201"));
                Assert.False(iroot.IsAssociation(reloaded));
                Assert.Equal(3, root.Count);
                Assert.Null(root.GetContactByUniqueID(reloaded.UniqueIdentifier));
                root.Uninitialize();
            });
        }

        [Fact]
        public void AnAmalgamationAssociatedWithItselfIsLeftAsItIs()
        {
            ModelThread.Run(d =>
            {
                DeleteDataFiles();
                UnassociatedContact ann, annie;
                var root = StartRoot(d, out ann, out annie);
                IRootContactProvider iroot = root;
                var merged = iroot.CreateAssociation(ann, annie, false);
                // Associating a merge with itself returns null and leaves its two contacts and the
                // root's count of 2 unchanged.
                Assert.Null(iroot.CreateAssociation(merged, merged, false));
                Assert.Equal(2, merged.ContactCount);
                Assert.Equal(2, root.Count);
                root.Uninitialize();
            });
        }
    }
}
