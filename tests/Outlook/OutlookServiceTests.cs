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
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Outlook.Email;
using ZentaTor.BriraTia.Outlook.Scheduler;
using ZentaTor.BriraTia.Outlook.Service;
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
        private static readonly string Root = RootOf(Path.GetDirectoryName(new Uri(typeof(OutlookServiceTests).Assembly.CodeBase).LocalPath));

        private static string RootOf(string dir) { return System.IO.Directory.Exists(Path.Combine(dir, "stubs")) ? dir : RootOf(Path.GetDirectoryName(dir)); }
        private readonly string _mailbox = Path.Combine(TestEnvironment.AppData, "mailbox-" + Guid.NewGuid().ToString("N") + ".xml");
        private Process _outlook;

        private static string At(DateTime t) { return t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }

        public OutlookServiceTests()
        {
            DateTime now = DateTime.Now;
            File.WriteAllText(_mailbox, @"<mailbox user='me'>
  <addressbook name='Global Address List'>
    <user id='me' DisplayName='Mia Mayer' GivenName='Mia' Surname='Mayer' BusinessPhone='+44 20 7946 0001' MobilePhone='+44 7700 900001' SmtpAddress='mia@example.com'/>
    <user id='ann' DisplayName='Ann Archer' GivenName='Ann' Surname='Archer' BusinessPhone='+44 20 7946 0002' SmtpAddress='ann@example.com'/>
    <user id='ben' DisplayName='Ben Brook' GivenName='Ben' Surname='Brook' BusinessPhone='+44 20 7946 0003' SmtpAddress='ben@example.com'/>
  </addressbook>
  <store id='me-store' name='Mailbox - Mia Mayer' owner='me' default='true'>
    <folder name='Inbox' kind='inbox'/>
    <folder name='Contacts' kind='contacts'>
      <contact DisplayName='Bob Baker' GivenName='Bob' Surname='Baker' BusinessPhone='+44 20 7946 0101' HomePhone='+44 20 7946 0102' MobilePhone='+44 7700 900101' Email1='bob@example.com'/>
      <contact DisplayName='Carol Cole' GivenName='Carol' Surname='Cole' BusinessPhone='+44 20 7946 0201'/>
    </folder>
    <folder name='Calendar' kind='calendar'>
      <appointment Subject='Planning' Start='" + At(now.AddMinutes(-30)) + "' End='" + At(now.AddMinutes(30)) + @"' BusyStatus='2'/>
    </folder>
  </store>
  <store id='ann-store' name='Mailbox - Ann Archer' owner='ann'>
    <folder name='Calendar' kind='calendar'>
      <appointment Subject='Away day' Start='" + At(now.AddHours(-1)) + "' End='" + At(now.AddHours(1)) + @"' BusyStatus='3'/>
    </folder>
  </store>
</mailbox>");
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", _mailbox);
        }

        public void Dispose()
        {
            if (_outlook != null && !_outlook.HasExited)
            {
                _outlook.Kill();
                _outlook.WaitForExit(5000);
            }
        }

        /// <summary>Starts OUTLOOK.exe on the test's mailbox, as README says, and waits until it runs.</summary>
        private void StartOutlook()
        {
            var start = new ProcessStartInfo("/bin/sh", "\"" + Path.Combine(Root, "stubs", "Outlook", "App", "run-outlook.sh") + "\"") { UseShellExecute = false };
            _outlook = Process.Start(start);
            Assert.True(TestEnvironment.PumpUntil(() => Process.GetProcessesByName("OUTLOOK").Length > 0, 20000));
        }

        private class Ol
        {
            public IOutlookService Service;
            public OutlookContactProvider Provider;
            public OutlookEmail Email;
            public OutlookScheduler Scheduler;
            public OL.ApplicationClass App;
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
                ol.Service.SetOutlookApp(ol.App);
                ol.Service.Initialize();
                try { body(ol); }
                finally
                {
                    if (ol.Service.APIState == ServiceAPIState.Operating) ol.Service.UnInitialize();
                    ol.Provider.Uninitialize();
                }
            });
        }

        private static List<IContact> Browse(ContactDirectoryBase directory)
        {
            var found = new Dictionary<int, IContact>();
            EventHandler<GetContactResponseArgs> got = (s, e) => { lock (found) found[e.Index] = e.Contact; };
            directory.GetContactAt_Response += got;
            int count = directory.Count;
            directory.GetContactsAt(0, count);
            Assert.True(TestEnvironment.PumpUntil(() => { lock (found) return found.Count == count; }));
            directory.GetContactAt_Response -= got;
            return found.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
        }

        private static ContactDirectoryBase Directory(Ol ol, string name)
        {
            ContactDirectoryBase found = null;
            Assert.True(TestEnvironment.PumpUntil(() => (found = ol.P.ContactDirectories.OfType<ContactDirectoryBase>().FirstOrDefault(d => d.Name.StartsWith(name))) != null && found.Count > 0, 10000));
            return found;
        }

        [Fact]
        public void StartsAvailableWhenOutlookRuns()
        {
            StartOutlook();
            Run(ol =>
            {
                Assert.True(TestEnvironment.PumpUntil(() => ol.Service.Status == ServiceAvailabilityStatus.Available, 10000));
                Assert.Equal(ServiceAPIState.Operating, ol.Service.APIState);
            });
        }

        [Fact]
        public void StaysUnavailableWithoutOutlook()
        {
            Run(ol =>
            {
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
                Assert.Equal(new[] { "Bob Baker", "Carol Cole" }, contacts.Select(c => c.Name.DisplayName).OrderBy(n => n));
                var bob = (IUnassociatedContact)contacts.Single(c => c.Name.DisplayName == "Bob Baker");
                Assert.Contains(bob.Entries.OfType<IPhoneNumberContactEntry>(), e => e.RawPhoneNumber == "+44 20 7946 0101");
                Assert.Contains(bob.Entries.OfType<IPhoneNumberContactEntry>(), e => e.RawPhoneNumber == "+44 20 7946 0102");
                Assert.Contains(bob.Entries.OfType<IEmailContactEntry>(), e => e.EmailAddress == "bob@example.com");
                Assert.Contains(bob.Entries.OfType<ISMSContactEntry>(), e => e.RawPhoneNumber == "+44 7700 900101");

                var users = Browse(Directory(ol, "Global Address List"));
                Assert.Contains(users, c => c.Name.DisplayName == "Ann Archer");
            });
        }
    }
}
