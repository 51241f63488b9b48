/*
 * Checks that a missed call reported through a listener is listed, survives a new provider over
 * the same root, and is gone after deletion and another reload. Also checks that an XmlDataFile
 * saved with two sections keeps a backup of its previous save, and that loading a damaged main
 * file falls back to that backup.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.MissedCalls;

namespace ZentaTor.Tests.Model
{
    [Collection("Settings")]
    public class MissedCallsAndDataFileTests
    {
        [Fact]
        public void AReportedMissedCallIsListedSavedReloadedAndDeleted()
        {
            ModelThread.Run(d =>
            {
                // Deleting the cache first means the list starts empty, so Single sees only this
                // test's call.
                File.Delete(Path.Combine(TestEnvironment.SettingsDir, "cache_MissedCallsProvider.xml"));
                var root = new RootContactProvider(d);
                IMissedCallsProvider provider = new MissedCallsProvider(root);
                var listener = new TestMissedCallListener();
                provider.MissedCallListeners.Add(listener);
                listener.Report("5551234", "Bob");
                var call = provider.MissedCalls.Single();
                Assert.Equal("5551234", call.RemoteNumber);
                Assert.Equal("Bob", call.RemoteName);
                ((MissedCallsProvider)provider).Uninitialize();

                var reloaded = new MissedCallsProvider(root);
                reloaded.Initialize();
                IMissedCallsProvider ireloaded = reloaded;
                // The reloaded call must compare equal to the original, as well as keep its name.
                Assert.Equal(call, ireloaded.MissedCalls.Single());
                Assert.Equal("Bob", ireloaded.MissedCalls.Single().RemoteName);
                ireloaded.MissedCalls.Remove(ireloaded.MissedCalls.Single());
                // The removal made through the interface list is kept, as the third provider's
                // empty list shows.
                reloaded.Uninitialize();

                var emptied = new MissedCallsProvider(root);
                emptied.Initialize();
                Assert.Empty(((IMissedCallsProvider)emptied).MissedCalls);
            });
        }

        [Fact]
        public void SectionsAreSavedWithABackupThatADamagedFileFallsBackTo()
        {
            ModelThread.Run(d =>
            {
                var dir = Path.Combine(TestEnvironment.AppData, "datafile");
                Directory.CreateDirectory(dir);
                var file = new XmlDataFile(d, "data") { FileName = Path.Combine(dir, "data.xml"), BackupFileName = Path.Combine(dir, "data.bak") };
                var keys = new UniqueIdToIntMap(file, "Keys");
                var names = new UniqueIdToNameMap(file, "Names");
                keys["a"] = 1;
                names["a"] = new Name("Ann", "Lee", "");
                // The blocking save writes both sections with Keys a = 1.
                file.Save_Blocking(true);
                keys["a"] = 2;
                // Saving one section after changing a to 2 leaves the previous save, with
                // Value="1", in the backup.
                keys.Save();
                Assert.Contains("Value=\"1\"", File.ReadAllText(file.BackupFileName));

                // Truncated XML makes the main file unreadable, while the backup stays intact.
                File.WriteAllText(file.FileName, "<data><Keys>");
                var again = new XmlDataFile(d, "data") { FileName = file.FileName, BackupFileName = file.BackupFileName };
                var keys2 = new UniqueIdToIntMap(again, "Keys");
                var names2 = new UniqueIdToNameMap(again, "Names");
                // The load falls back to the backup, so a is 1 (the older value) and the name
                // section comes back as well.
                again.Load_Blocking();
                Assert.Equal(1, keys2["a"]);
                Assert.Equal("Ann Lee", names2["a"].DisplayName);
            });
        }
    }
}
