/*
 * Drives the Outlook service, its e-mail and scheduler parts and its contact provider against a
 * running OUTLOOK process that works on an XML mailbox file written afresh for each test. The
 * constructor writes that file and publishes its path, and a test may edit the file before or
 * after StartOutlook. Run builds the parts on a model thread, runs the test body and tears the
 * parts down. Most results arrive asynchronously, so most checks poll with
 * TestEnvironment.PumpUntil. Browse, Directory and Included find contacts and include them,
 * EditMailbox and ReadMailbox change and read the file, and Dispose stops Outlook after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Xunit;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Outlook;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Outlook.Email;
using ZentaTor.BriraTia.Outlook.Scheduler;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Utils.Timers;
using ZentaTor.Tests.Model;
using OL = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.Tests.Outlook
{
    /// <summary>
    /// The Outlook service, its e-mail and scheduler facilities and its contact provider, joined as the
    /// host's Outlook constructor and dependency node join them, over a mailbox file made for each test,
    /// with the OUTLOOK program started as run-outlook.sh starts it.
    /// </summary>
    [Collection("Settings")]
    public class OutlookServiceTests : IDisposable
    {

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own mailbox file; the
        /// "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _mailbox = Path.Combine(TestEnvironment.AppData, "mailbox-" + Guid.NewGuid().ToString("N") + ".xml");

        /// <summary>
        /// Formats the time to the second, in a fixed culture and with no offset, so the mailbox
        /// holds local times as DateTime.Now gives them.
        /// </summary>
        private static string At(DateTime t) { return t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }

        public OutlookServiceTests()
        {
            // All appointment times are relative to this moment. The default store's meeting runs
            // from 30 minutes before now to 30 minutes after, and the other two stores' meetings
            // run from an hour before to an hour after, so each covers the moment a test runs. The
            // third store's calendar folder is marked readable='false'.
            DateTime now = DateTime.Now;
            File.WriteAllText(_mailbox, @"<mailbox user='me'>
  <addressbook name='Global Address List'>
    <user id='me' DisplayName='Mia Mayer' GivenName='Mia' Surname='Mayer' BusinessPhone='+44 20 7946 0001' MobilePhone='+44 7700 900001' SmtpAddress='mia@example.com'/>
    <user id='ann' DisplayName='Ann Archer' GivenName='Ann' Surname='Archer' BusinessPhone='+44 20 7946 0002' SmtpAddress='ann@example.com'/>
    <user id='ben' DisplayName='Ben Brook' GivenName='Ben' Surname='Brook' BusinessPhone='+44 20 7946 0003' SmtpAddress='ben@example.com'/>
    <user id='abe' DisplayName='Abe Adams' GivenName='Abe' Surname='Adams' BusinessPhone='+44 20 7946 0004' SmtpAddress='abe@example.com'/>
  </addressbook>
  <store id='me-store' name='Mailbox - Mia Mayer' owner='me' default='true'>
    <folder name='Inbox' kind='inbox'/>
    <folder name='Contacts' kind='contacts'>
      <contact id='bob' DisplayName='Bob Baker' GivenName='Bob' Surname='Baker' BusinessPhone='+44 20 7946 0101' HomePhone='+44 20 7946 0102' MobilePhone='+44 7700 900101' Email1='bob@example.com'/>
      <contact id='carol' DisplayName='Carol Cole' GivenName='Carol' Surname='Cole' BusinessPhone='+44 20 7946 0201'/>
    </folder>
    <folder name='Calendar' kind='calendar'>
      <appointment Subject='Planning' Start='" + At(now.AddMinutes(-30)) + "' End='" + At(now.AddMinutes(30)) + @"' BusyStatus='2'/>
    </folder>
  </store>
  <store id='ann-store' name='Mailbox - Ann Archer' owner='ann'>
    <folder name='Inbox' kind='inbox'/>
    <folder name='Calendar' kind='calendar'>
      <appointment Subject='Review' Start='" + At(now.AddHours(-1)) + "' End='" + At(now.AddHours(1)) + @"' BusyStatus='2'/>
    </folder>
  </store>
  <store id='ben-store' name='Mailbox - Ben Brook' owner='ben'>
    <folder name='Calendar' kind='calendar' readable='false'>
      <appointment Subject='Site visit' Start='" + At(now.AddHours(-1)) + "' End='" + At(now.AddHours(1)) + @"' BusyStatus='2'/>
    </folder>
  </store>
</mailbox>");
            // The path goes into the environment variable whose name the mailbox type supplies; it
            // is set here, before any test starts Outlook.
            Environment.SetEnvironmentVariable(OutlookStandIn.Mailbox.PathVariable, _mailbox);
        }

        public void Dispose()
        {
            // xUnit calls this after every test, including failed ones, so no Outlook process
            // carries over into the next test.
            TestEnvironment.StopOutlook();
        }

        /// <summary>Starts OUTLOOK.exe on the test's mailbox, as README says, and waits until it runs.</summary>
        private void StartOutlook()
        {
            Assert.True(TestEnvironment.StartOutlook(), "OUTLOOK did not start");
        }

        /// <summary>
        /// Holds the parts that one Run builds, so a test body can reach them together.
        /// </summary>
        private class Ol
        {
            public IOutlookService Service;
            public OutlookContactProvider Provider;
            public OutlookEmail Email;
            public OutlookScheduler Scheduler;
            public OL.ApplicationClass App;
            /// <summary>
            /// Gives the provider typed as IContactProvider, through which the tests reach its
            /// directories, contacts and lookups.
            /// </summary>
            public IContactProvider P { get { return Provider; } }
        }

        // Built as OutlookServiceConstructor builds it; the provider is initialised first, then the
        // dependency node hands the service the Outlook application and initialises it.
        private static void Run(Action<Ol> body)
        {
            ModelThread.Run(d =>
            {
                var ol = new Ol { Service = OutlookServiceFactory.CreateService(d) };
                ol.Email = new OutlookEmail(ol.Service);
                ol.Scheduler = new OutlookScheduler(ol.Service);
                ol.Provider = new OutlookContactProvider(ol.Service);
                ol.App = new OL.ApplicationClass();
                ol.Provider.Initialize();
                // A one-second mining interval lets calendar state show up in presence within the
                // 15-second waits used below.
                ol.Service.MiningInterval = TimeSpan.FromSeconds(1);
                ol.Service.SetOutlookApp(ol.App);
                // The shared timer is started before Initialize and stopped in the finally block.
                MultiTimer.Instance.Start();
                ol.Service.Initialize();
                // The finally block tears everything down even when an assertion in the body
                // throws.
                try { body(ol); }
                finally
                {
                    // UnInitialize is called only when the service reached Operating; without
                    // Outlook the service stays Faulting and this step is skipped.
                    if (ol.Service.APIState == ServiceAPIState.Operating) ol.Service.UnInitialize();
                    ol.Provider.Uninitialize();
                    MultiTimer.Instance.Stop();
                    // Waiting until the timer reports that it has stopped means the next test's
                    // Start begins on a stopped timer.
                    TestEnvironment.PumpUntil(() => !MultiTimer.Instance.IsRunning);
                }
            });
        }

        /// <summary>
        /// Requests every contact of a directory at once and returns them in index order.
        /// </summary>
        private static List<IContact> Browse(ContactDirectoryBase directory)
        {
            var found = new Dictionary<int, IContact>();
            // Responses are stored by index under a lock, because both the handler and the polling
            // predicate touch the dictionary; a repeated index overwrites its earlier answer.
            EventHandler<GetContactResponseArgs> got = (s, e) => { lock (found) found[e.Index] = e.Contact; };
            directory.GetContactAt_Response += got;
            int count = directory.Count;
            directory.GetContactsAt(0, count);
            // Completes when one answer per index has arrived; with a count of zero it returns at
            // once with an empty list.
            Assert.True(TestEnvironment.PumpUntil(() => { lock (found) return found.Count == count; }));
            // The handler is removed so that later requests on the same directory do not write
            // into this dictionary.
            directory.GetContactAt_Response -= got;
            return found.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
        }

        /// <summary>
        /// Returns the first provider directory whose name starts with the given prefix.
        /// </summary>
        private static ContactDirectoryBase Directory(Ol ol, string name)
        {
            ContactDirectoryBase found = null;
            // The assignment inside the predicate keeps the latest match. The wait lasts at most
            // 10000 ms and also requires the directory to hold at least one contact, so callers
            // get a directory that is already filled.
            Assert.True(TestEnvironment.PumpUntil(() => (found = ol.P.ContactDirectories.OfType<ContactDirectoryBase>().FirstOrDefault(d => d.Name.StartsWith(name))) != null && found.Count > 0, 10000));
            return found;
        }

        [Fact]
        public void StartsAvailableWhenOutlookRuns()
        {
            StartOutlook();
            Run(ol =>
            {
                // Availability arrives asynchronously after Initialize, so it is polled for up to
                // 10000 ms; the API state is then expected to be Operating.
                Assert.True(TestEnvironment.PumpUntil(() => ol.Service.Status == ServiceAvailabilityStatus.Available, 10000));
                Assert.Equal(ServiceAPIState.Operating, ol.Service.APIState);
            });
        }

        [Fact]
        public void StaysUnavailableWithoutOutlook()
        {
            // Waits up to 30 seconds for any running OUTLOOK process to exit, so the service
            // starts with none running.
            Assert.True(TestEnvironment.PumpUntil(() => Process.GetProcessesByName("OUTLOOK").Length == 0, 30000));
            Run(ol =>
            {
                // With no Outlook running, the status and API state are checked at once, without
                // polling.
                Assert.Equal(ServiceAvailabilityStatus.Unavailable, ol.Service.Status);
                Assert.Equal(ServiceAPIState.Faulting, ol.Service.APIState);
            });
        }

        [Fact]
        public void ContactsOfFoldersAndAddressBookReachTheProvider()
        {
            StartOutlook();
            Run(ol =>
            {
                var contacts = Browse(Directory(ol, "Contacts"));
                // The display names are sorted before the comparison, so the order the directory
                // returns does not matter.
                Assert.Equal(new[] { "Bob Baker", "Carol Cole" }, contacts.Select(c => c.Name.DisplayName).OrderBy(n => n));
                var bob = (IUnassociatedContact)contacts.Single(c => c.Name.DisplayName == "Bob Baker");
                // The business and home numbers become phone entries, the e-mail address becomes
                // an e-mail entry and the mobile number becomes an SMS entry.
                Assert.Contains(bob.Entries.OfType<IPhoneNumberContactEntry>(), e => e.RawPhoneNumber == "+44 20 7946 0101");
                Assert.Contains(bob.Entries.OfType<IPhoneNumberContactEntry>(), e => e.RawPhoneNumber == "+44 20 7946 0102");
                Assert.Contains(bob.Entries.OfType<IEmailContactEntry>(), e => e.EmailAddress == "bob@example.com");
                Assert.Contains(bob.Entries.OfType<ISMSContactEntry>(), e => e.RawPhoneNumber == "+44 7700 900101");

                // Address book users are browsed through a directory of their own, found by the
                // address list's name.
                var users = Browse(Directory(ol, "Global Address List"));
                Assert.Contains(users, c => c.Name.DisplayName == "Ann Archer");
            });
        }
    
        /// <summary>Changes the mailbox file as Outlook would on the user's edit.</summary>
        private void EditMailbox(Action<System.Xml.Linq.XDocument> edit)
        {
            // Loads the current file, so the edit is applied on top of whatever Outlook last
            // wrote.
            var doc = System.Xml.Linq.XDocument.Load(_mailbox);
            edit(doc);
            // The save comes more than a second after the load, so its write time falls in a later
            // second than any write made before the load.
            System.Threading.Thread.Sleep(1100);
            doc.Save(_mailbox);
        }

        /// <summary>The mailbox file as Outlook last wrote it.</summary>
        private string ReadMailbox()
        {
            // Retries a read that fails with IOException, for example while the file is being
            // written: up to 21 attempts 50 ms apart, about one second in all, before the last
            // error is rethrown.
            for (int i = 0; ; i++)
            {
                try { return File.ReadAllText(_mailbox); }
                catch (IOException) { if (i == 20) throw; System.Threading.Thread.Sleep(50); }
            }
        }

        private static System.Xml.Linq.XElement ById(System.Xml.Linq.XDocument doc, string id)
        {
            // Single throws unless exactly one element has the id; contacts, users and stores
            // share one id space in this file.
            return doc.Descendants().Single(e => (string)e.Attribute("id") == id);
        }

        private static OL.OutlookItem Opened(Ol ol)
        {
            OL.Inspector inspector = null;
            // Waits for Outlook to show an inspector; callers cast its item to the contact or mail
            // type they opened.
            Assert.True(TestEnvironment.PumpUntil(() => (inspector = ol.App.ActiveInspector()) != null));
            return (OL.OutlookItem)inspector.CurrentItem;
        }

        private static IContact Included(Ol ol, ContactDirectoryBase directory, string name)
        {
            // The contact is found by display name among all the contacts the directory returns.
            IContact contact = Browse(directory).Single(c => c.Name.DisplayName == name);
            directory.Include(contact);
            // Inclusion reaches the provider asynchronously; the method returns the provider's own
            // object for that identifier, which is the object later updates are checked on.
            Assert.True(TestEnvironment.PumpUntil(() => ol.P.GetContactByUniqueID(contact.UniqueIdentifier) != null));
            return ol.P.GetContactByUniqueID(contact.UniqueIdentifier);
        }

        [Fact]
        public void ChangesInTheMailboxReachTheProvider()
        {
            StartOutlook();
            Run(ol =>
            {
                var folder = Directory(ol, "Contacts");
                IContact bob = Included(ol, folder, "Bob Baker");

                // A changed business phone in the file must reach the already included contact as
                // a phone entry.
                EditMailbox(doc => ById(doc, "bob").SetAttributeValue("BusinessPhone", "+44 20 7946 0999"));
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)bob).Entries.OfType<IPhoneNumberContactEntry>().Any(e => e.RawPhoneNumber == "+44 20 7946 0999")));

                // A contact appended next to 'carol' goes into the same folder, which takes the
                // folder's count from two to three.
                EditMailbox(doc => ById(doc, "carol").Parent.Add(new System.Xml.Linq.XElement("contact", new System.Xml.Linq.XAttribute("id", "dan"), new System.Xml.Linq.XAttribute("DisplayName", "Dan Dale"))));
                Assert.True(TestEnvironment.PumpUntil(() => folder.Count == 3));
                Assert.Contains(Browse(folder), c => c.Name.DisplayName == "Dan Dale");

                EditMailbox(doc => ById(doc, "bob").Remove());
                // Removing the element from the file must make the provider drop the contact.
                Assert.True(TestEnvironment.PumpUntil(() => ol.P.GetContactByUniqueID(bob.UniqueIdentifier) == null));
            });
        }

        [Fact]
        public void SearchesFolderByNamePrefixAndAddressBookByAnr()
        {
            StartOutlook();
            Run(ol =>
            {
                var folder = Directory(ol, "Contacts");
                // The lower-case prefix "car" matches only one display name, so the count falls to
                // one.
                folder.SearchTerm = "car";
                Assert.True(TestEnvironment.PumpUntil(() => folder.Count == 1));
                Assert.Equal("Carol Cole", Browse(folder).Single().Name.DisplayName);

                var gal = Directory(ol, "Global Address List");
                // "arch" matches the surname of only one address book user.
                gal.SearchTerm = "arch";
                Assert.True(TestEnvironment.PumpUntil(() => gal.Count == 1));
                Assert.Equal("Ann Archer", Browse(gal).Single().Name.DisplayName);
            });
        }

        [Fact]
        public void TooComplexSearchFails()
        {
            // This runs before Outlook starts, so the address book is read with a search limit of
            // 1, and the one-letter search below is expected to fail.
            EditMailbox(doc => doc.Root.Element("addressbook").SetAttributeValue("searchLimit", "1"));
            StartOutlook();
            Run(ol =>
            {
                var gal = Directory(ol, "Global Address List");
                ContactDirectorySearchFailedArgs failed = null;
                gal.SearchFailed += (s, e) => failed = e;
                gal.SearchTerm = "a";
                Assert.True(TestEnvironment.PumpUntil(() => failed != null));
                // The failure event carries the search string that failed.
                Assert.Equal("a", failed.SearchString);
            });
        }

        [Fact]
        public void ShowsAContact()
        {
            StartOutlook();
            Run(ol =>
            {
                var folder = Directory(ol, "Contacts");
                IContact bob = Included(ol, folder, "Bob Baker");
                // Opening the contact for editing is expected to bring up an inspector that shows
                // it.
                folder.EditContact(bob);
                var item = Opened(ol) as OL.ContactItem;
                Assert.Equal("Bob Baker", item.FullName);
            });
        }

        [Fact]
        public void CreatesANewContact()
        {
            StartOutlook();
            Run(ol =>
            {
                var folder = Directory(ol, "Contacts");
                // A new contact item opens in an inspector; filling it in and saving it is
                // expected to reach both the provider and the mailbox file.
                folder.CreateContact();
                var item = (OL.ContactItem)Opened(ol);
                item.FirstName = "Eve";
                item.LastName = "Evans";
                item.MobileTelephoneNumber = "+44 7700 900555";
                item.Save();
                // The provider's display name is the first and last names joined by a space.
                Assert.True(TestEnvironment.PumpUntil(() => ol.P.Contacts.Any(c => c.Name.DisplayName == "Eve Evans")));
                Assert.Contains("Eve Evans", ReadMailbox());
            });
        }

        [Fact]
        public void WritesAnEmailToContacts()
        {
            StartOutlook();
            Run(ol =>
            {
                var bob = (IUnassociatedContact)Browse(Directory(ol, "Contacts")).Single(c => c.Name.DisplayName == "Bob Baker");
                var ann = (IUnassociatedContact)Browse(Directory(ol, "Global Address List")).Single(c => c.Name.DisplayName == "Ann Archer");
                // The folder contact's e-mail entries come before the address book user's, which
                // gives two recipients.
                ol.Email.InitiateMessage(bob.Entries.OfType<IEmailContactEntry>().Concat(ann.Entries.OfType<IEmailContactEntry>()));
                var mail = (OL.MailItem)Opened(ol);
                Assert.Equal(2, mail.Recipients.Count);
                // Outlook collections are indexed from 1, so this is the first recipient, the
                // folder contact.
                Assert.Equal("bob@example.com", mail.Recipients[1].Name);
            });
        }

        [Fact]
        public void SchedulesACallBackReminder()
        {
            StartOutlook();
            Run(ol =>
            {
                IContact bob = Included(ol, Directory(ol, "Contacts"), "Bob Baker");
                var phone = ((IUnassociatedContact)bob).Entries.OfType<IPhoneNumberContactEntry>().First(e => e.RawPhoneNumber == "+44 20 7946 0101");
                // The scheduler is expected to accept a phone entry from a folder contact.
                Assert.True(ol.Scheduler.Consumes(phone));
                ol.Scheduler.Schedule(new[] { new KeyValuePair<IContact, IPhoneNumberContactEntry>(bob, phone) }, DateTime.Now.AddHours(2), "Call Bob back", "");
                // The appointment is written asynchronously; the wait ends once one of its
                // property names appears in the file.
                Assert.True(TestEnvironment.PumpUntil(() => ReadMailbox().Contains("InTouchContactName")));
                var saved = System.Xml.Linq.XDocument.Parse(ReadMailbox()).Descendants("appointment").Single(a => ((string)a.Attribute("Subject")).EndsWith("Call Bob back"));
                // The reminder is expected in the calendar folder of the store marked
                // default='true'.
                Assert.Equal("me-store/Calendar", (string)saved.Parent.Attribute("id"));
                // Three named properties must hold the contact's unique identifier, the raw phone
                // number and the display name, in that order.
                Assert.Equal(new[] { bob.UniqueIdentifier, "+44 20 7946 0101", "Bob Baker" },
                    new[] { "InTouchContact", "InTouchContactEntry", "InTouchContactName" }.Select(n => saved.Elements("prop").Single(e => (string)e.Attribute("name") == n).Value));
            });
        }

        [Fact]
        public void MeetingsGivePresence()
        {
            StartOutlook();
            Run(ol =>
            {
                var gal = Directory(ol, "Global Address List");
                var ann = (OutlookContact)Included(ol, gal, "Ann Archer");
                var ben = (OutlookContact)Included(ol, gal, "Ben Brook");
                // Calendar mining is registered by each user's EntryID, after inclusion has given
                // the provider its own contact objects.
                ol.Service.AddContactForCalendarMining(ann.EntryID);
                ol.Service.AddContactForCalendarMining(ben.EntryID);
                // Yields the value of the first Outlook presence entry, or null when the contact
                // has none yet, so a missing entry never equals Busy.
                Func<IContact, OutlookPresenceEnumeration?> presence = c =>
                    ((IUnassociatedContact)c).Entries.OfType<IOutlookPresenceContactEntry>().Select(e => (OutlookPresenceEnumeration?)e.Presence).FirstOrDefault();
                // Fifteen seconds leaves room for many one-second mining rounds to read each
                // user's current meeting.
                Assert.True(TestEnvironment.PumpUntil(() => presence(ann) == OutlookPresenceEnumeration.Busy, 15000));
                Assert.True(TestEnvironment.PumpUntil(() => presence(ben) == OutlookPresenceEnumeration.Busy, 15000));
                // The current user's own meeting is expected to show as busy service presence on
                // MyContact.
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)ol.P.MyContact).Entries.OfType<IOutlookServicePresenceContactEntry>().Any(e => e.Presence == OutlookPresenceEnumeration.Busy), 15000));
            });
        }

        [Fact]
        public void RecurringMeetingsGivePresence()
        {
            // A weekly series that began a week ago, whose occurrence today covers now (within today).
            DateTime now = DateTime.Now;
            // Clamps the window to today: from is an hour ago but not earlier than midnight, and
            // to is an hour ahead but not later than the next midnight. Example: at 00:30 the
            // window runs from 00:00 to 01:30; at 23:30 it runs from 22:30 to midnight.
            DateTime from = now.AddHours(-1) < now.Date ? now.Date : now.AddHours(-1);
            DateTime to = now.AddHours(1).Date > now.Date ? now.Date.AddDays(1) : now.AddHours(1);
            EditMailbox(doc =>
            {
                // Appointments in 'ben-store' are left as written, and all the others become the
                // recurring series.
                foreach (var a in doc.Descendants("appointment").Where(a => (string)a.Parent.Parent.Attribute("id") != "ben-store"))
                {
                    // The first occurrence is moved a week back, and the weekly series on today's
                    // weekday brings an occurrence over now.
                    a.SetAttributeValue("Start", At(from.AddDays(-7)));
                    a.SetAttributeValue("End", At(to.AddDays(-7)));
                    a.SetAttributeValue("Recurrence", "weekly");
                    a.SetAttributeValue("Days", now.DayOfWeek.ToString());
                }
            });
            // The edits are made before Outlook starts, so Outlook reads the recurring series when
            // it starts.
            StartOutlook();
            Run(ol =>
            {
                var ann = (OutlookContact)Included(ol, Directory(ol, "Global Address List"), "Ann Archer");
                ol.Service.AddContactForCalendarMining(ann.EntryID);
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)ann).Entries.OfType<IOutlookPresenceContactEntry>().Any(e => e.Presence == OutlookPresenceEnumeration.Busy), 15000));
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)ol.P.MyContact).Entries.OfType<IOutlookServicePresenceContactEntry>().Any(e => e.Presence == OutlookPresenceEnumeration.Busy), 15000));
            });
        }

        [Fact]
        public void RecurringMeetingsAcrossMidnightGivePresence()
        {
            // A daily series of 23-hour meetings that began a week ago: the occurrence that covers now
            // runs across a midnight, whatever the time of day.
            DateTime from = DateTime.Now.AddHours(-1).AddDays(-7);
            EditMailbox(doc =>
            {
                foreach (var a in doc.Descendants("appointment").Where(a => (string)a.Parent.Parent.Attribute("id") != "ben-store"))
                {
                    a.SetAttributeValue("Start", At(from));
                    // Example: at 14:00 each occurrence runs from 13:00 to 12:00 the next day, so
                    // today's occurrence covers now and runs past midnight.
                    a.SetAttributeValue("End", At(from.AddHours(23)));
                    a.SetAttributeValue("Recurrence", "daily");
                }
            });
            StartOutlook();
            Run(ol =>
            {
                var ann = (OutlookContact)Included(ol, Directory(ol, "Global Address List"), "Ann Archer");
                ol.Service.AddContactForCalendarMining(ann.EntryID);
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)ann).Entries.OfType<IOutlookPresenceContactEntry>().Any(e => e.Presence == OutlookPresenceEnumeration.Busy), 15000));
            });
        }

        [Fact]
        public void AnOccurrenceDeletedAndThenModifiedAtItsOwnTimeGivesPresence()
        {
            // A daily series whose blob (written out here as Outlook stores it) deletes today's
            // occurrence and lists two modified ones: another day's, with a new subject, then
            // today's at its own time, which keeps it.
            DateTime now = DateTime.Now;
            DateTime from = now.AddHours(-1) < now.Date ? now.Date : now.AddHours(-1);
            DateTime to = now.AddHours(1).Date > now.Date ? now.Date.AddDays(1) : now.AddHours(1);
            // Counts the minutes from a fixed epoch to t with the seconds dropped, cast to uint;
            // the blob's time fields are written from this.
            Func<DateTime, uint> minutes = t => (uint)(new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0) - new DateTime(1601, 1, 1)).TotalMinutes;
            // BinaryWriter writes the 16-bit and 32-bit values little-endian into this in-memory
            // blob.
            var blob = new MemoryStream();
            var w = new BinaryWriter(blob);
            foreach (ushort u in new ushort[] { 0x3004, 0x3004, 0x200A, 0, 0 }) w.Write(u);
            foreach (uint u in new uint[] { 0, 1440, 0, 0x2023, 10, 0, 1, minutes(now.Date), 2, minutes(now.Date.AddDays(-2)), minutes(now.Date),
                minutes(from.AddDays(-7).Date), minutes(new DateTime(4500, 8, 31)), 0x3006, 0x3009, 0, 0 }) w.Write(u);
            w.Write((ushort)2);
            w.Write(minutes(from.AddDays(-2))); w.Write(minutes(to.AddDays(-2))); w.Write(minutes(from.AddDays(-2)));
            w.Write((ushort)0x0001); w.Write((ushort)5); w.Write((ushort)4); w.Write(System.Text.Encoding.ASCII.GetBytes("Moved"), 0, 4);
            w.Write(minutes(from)); w.Write(minutes(to)); w.Write(minutes(from)); w.Write((ushort)0);
            EditMailbox(doc =>
            {
                foreach (var a in doc.Descendants("appointment").Where(a => (string)a.Parent.Parent.Attribute("id") != "ben-store"))
                {
                    // The series starts a week back, with the same clamped window as the weekly
                    // test, so its daily occurrences reach today.
                    a.SetAttributeValue("Start", At(from.AddDays(-7)));
                    a.SetAttributeValue("End", At(to.AddDays(-7)));
                    a.SetAttributeValue("Recurrence", "daily");
                    // Each appointment outside 'ben-store' gets the blob as a prop element, with
                    // every byte written as two upper-case hex digits.
                    a.Add(new System.Xml.Linq.XElement("prop", new System.Xml.Linq.XAttribute("set", "{00062002-0000-0000-C000-000000000046}"),
                        new System.Xml.Linq.XAttribute("id", "0x8216"), new System.Xml.Linq.XAttribute("type", "0x0102"),
                        string.Concat(blob.ToArray().Select(b => b.ToString("X2")))));
                }
            });
            StartOutlook();
            Run(ol =>
            {
                var ann = (OutlookContact)Included(ol, Directory(ol, "Global Address List"), "Ann Archer");
                ol.Service.AddContactForCalendarMining(ann.EntryID);
                // Today's occurrence, which its modification keeps, is expected to make the user
                // busy.
                Assert.True(TestEnvironment.PumpUntil(() => ((IUnassociatedContact)ann).Entries.OfType<IOutlookPresenceContactEntry>().Any(e => e.Presence == OutlookPresenceEnumeration.Busy), 15000));
            });
        }

        [Fact]
        public void FindsTheCurrentUser()
        {
            StartOutlook();
            Run(ol =>
            {
                OutlookIntermediateContact user = null;
                // GetCurrentUser is called on every poll until it yields a user, for at most 10000
                // ms.
                Assert.True(TestEnvironment.PumpUntil(() => { ol.Service.GetCurrentUser(out user); return user != null; }, 10000));
                // The expected values are those of the address book user whose id matches the
                // mailbox's user attribute.
                Assert.Equal("Mia Mayer", user.DISPLAY_NAME);
                Assert.Equal("+44 20 7946 0001", user.PhoneNumbers[OutlookPhoneType.BUSINESS_TELEPHONE_NUMBER]);
                // The mobile number is keyed by SMS type, and the business number by phone type.
                Assert.Equal("+44 7700 900001", user.SMSPhoneNumbers[OutlookSMSType.MOBILE_TELEPHONE_NUMBER]);
            });
        }
}
}
