using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BcmSwitch;
using MSNMessengerAPI;
using SkypeClient;
using Xunit;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.Panel;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Test;
using ZentaTor.Tests.Model;

namespace ZentaTor.Tests.UI
{
    /// <summary>
    /// The UI test program's window (UITestForm: host, panel and its presenter, LANCTE API started), shown, with
    /// the stand-ins running as README says (the switch's dial plan, Messenger and Skype from their data files,
    /// OUTLOOK on a mailbox) and Initialize clicked; on the tests' model thread, which is the window's thread.
    /// </summary>
    public class UIRig
    {
        public const string Outside = "0555123456";
        public readonly string Dir = Path.Combine(TestEnvironment.AppData, "ui-" + Guid.NewGuid().ToString("N"));
        public UITestForm Form;
        public InTouchPanel Panel;
        public IPhoneStarHost Host;

        public string SkypeData { get { return Path.Combine(Dir, "skype.txt"); } }

        /// <param name="initialize">False: the window is left as it opens, Initialize not yet clicked.</param>
        public static void Run(Action<UIRig> body, bool initialize = true)
        {
            ModelThread.Run(d =>
            {
                var rig = new UIRig();
                try { rig.Start(initialize); body(rig); }
                finally { rig.Stop(); }
            });
        }

        private void Start(bool initialize)
        {
            // As on Windows: a view touched from another thread throws (and is logged) instead of corrupting Mono's
            // WinForms.
            Control.CheckForIllegalCrossThreadCalls = true;
            System.IO.Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "dialplan.txt"), "4050;Me\n4051;Bob\n5095;Desk;auto\n");
            File.WriteAllText(Path.Combine(Dir, "msn.txt"), "me@example.com|Me|ONLINE\nbob@example.com|Bob|AWAY|4051\n");
            File.WriteAllText(SkypeData, "user me Online Me\ncontact bobsky Away Bob\n");
            File.WriteAllText(Path.Combine(Dir, "mailbox.xml"), @"<mailbox user='me'>
  <addressbook name='Global Address List'><user id='me' DisplayName='Mia Mayer' BusinessPhone='4050' SmtpAddress='mia@example.com'/></addressbook>
  <store id='me-store' name='Mailbox - Mia Mayer' owner='me' default='true'>
    <folder name='Inbox' kind='inbox'/>
    <folder name='Contacts' kind='contacts'>
      <contact DisplayName='Bob Baker' GivenName='Bob' Surname='Baker' BusinessPhone='4051' Email1='bob@example.com'/>
      <contact DisplayName='Carol Cole' GivenName='Carol' Surname='Cole' BusinessPhone='5095'/>
    </folder>
    <folder name='Calendar' kind='calendar'/>
  </store>
</mailbox>");
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, Path.Combine(Dir, "dialplan.txt"));
            Environment.SetEnvironmentVariable(MessengerProgram.DataFileSetting, Path.Combine(Dir, "msn.txt"));
            Environment.SetEnvironmentVariable(Client.DataFileSetting, SkypeData);
            Environment.SetEnvironmentVariable(OutlookStandIn.Mailbox.PathVariable, Path.Combine(Dir, "mailbox.xml"));
            var lancte = (LANCTESection)PhoneStarConfiguration.Instance;
            lancte.Extensions.Clear();
            lancte.Extensions.Add("4050");
            lancte.BcmIpAddress = "127.0.0.1";
            Assert.True(TestEnvironment.StartOutlook());

            Form = new UITestForm();
            Form.Show();
            Panel = TestEnvironment.All<InTouchPanel>(Form).Single();
            Host = (IPhoneStarHost)typeof(UITestForm).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            foreach (IServiceDependencyTree node in Host.RootNode.ToArray())
                node.PeriodicInitializationInverval = TimeSpan.FromMilliseconds(300);
            // The calendar mining period (five minutes), shortened for the tests.
            ((ZentaTor.BriraTia.Outlook.Service.IOutlookService)Host.RootNode.ToArray().OfType<OutlookDependencyNode>().Single().Application.Service)
                .MiningInterval = TimeSpan.FromSeconds(1);
            if (!initialize)
                return;
            Button("Initialize").PerformClick();
            Assert.True(Pump(() => Host.RootNode.ToArray().All(n => n.CurrentState == ServiceInitializationState.Online)),
                string.Join(", ", Host.RootNode.ToArray().Select(n => n.GetType().Name + " " + n.CurrentState)));
        }

        private void Stop()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                f.Close();
            if (Host != null)
                Host.RootNode.Uninitialize();
            LancteService.ShutdownApi();
            Switch.Instance.HangUp(Outside);
            if (MessengerProgram.Running != null)
                MessengerProgram.Running.Exit();
            TestEnvironment.StopOutlook();
            // The closed test windows' views stay subscribed to process-wide events (language, calls) that later
            // tests raise from their own threads.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        public Button Button(string text)
        {
            return TestEnvironment.All<Button>(Form).Single(b => b.Text == text);
        }

        /// <summary>The directory whose name starts so, as the add-contacts form lists it.</summary>
        public ContactDirectoryBase Directory(string name)
        {
            return Host.RootContactProvider.ChildProviders.SelectMany(p => p.ContactDirectories).OfType<ContactDirectoryBase>()
                .First(d => d.Name.StartsWith(name));
        }

        /// <summary>A directory's contact of that name, as the directory hands it out.</summary>
        public IContact Find(ContactDirectoryBase directory, string name)
        {
            IContact found = null;
            EventHandler<GetContactResponseArgs> handler = (s, e) => { if (e.Contact != null && e.Contact.Name.DisplayName.Contains(name)) found = e.Contact; };
            directory.GetContactAt_Response += handler;
            try { Assert.True(Pump(() => { if (found == null) directory.GetContactsAt(0, directory.Count); return found != null; }), name); }
            finally { directory.GetContactAt_Response -= handler; }
            return found;
        }

        /// <summary>Puts a contact in the panel as the add-contacts form's tick does, and gives its presenter there.</summary>
        public ContactPresenter Include(string name)
        {
            ContactDirectoryBase outlook = Directory("Contacts (");
            IContact contact = Find(outlook, name);
            // Included again (an earlier test's rig left it so), a contact is read anew and its entries replaced.
            if (!outlook.IsIncluded(contact))
            {
                outlook.Include(contact);
                outlook.SaveIncludedContacts();
            }
            return Row(name);
        }

        /// <summary>Puts a directory's contact in the panel for the body, with its row, and takes it out again (other
        /// tests count the panel's rows).</summary>
        public void WithRowFrom(string directory, string name, Action<ContactPresenter> body)
        {
            ContactDirectoryBase dir = Directory(directory);
            IContact contact = Find(dir, name);
            dir.Include(contact);
            dir.SaveIncludedContacts();
            try
            {
                ContactPresenter row = null;
                Assert.True(Pump(() => (row = Rows<ContactPresenter>().FirstOrDefault(p => p.Contact.Contacts.Any(c => c.UniqueIdentifier == contact.UniqueIdentifier))) != null && row.View != null), name);
                body(row);
            }
            finally
            {
                dir.Exclude(contact);
                dir.SaveIncludedContacts();
            }
        }

        public IEnumerable<T> Rows<T>()
        {
            return Panel.PrimeContactsGrid.Source.OfType<T>();
        }

        public ContactPresenter Row(string name)
        {
            ContactPresenter row = null;
            Assert.True(Pump(() => (row = Rows<ContactPresenter>().FirstOrDefault(p => p.Contact.Name.DisplayName.Contains(name))) != null), name);
            return row;
        }

        /// <summary>The items of the shared context menu as last shown.</summary>
        public static ToolStripItemCollection MenuItems()
        {
            object menu = typeof(ContextMenuPresenterBase).GetField("_ctxMenu", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return ((ContextMenuStrip)menu.GetType().GetField("_strip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).Items;
        }

        public static ToolStripItem MenuItem(string text)
        {
            return MenuItems().Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>A click of that button on a view, as the window system reports it.</summary>
        public static void Click(Control view, MouseButtons button, bool twice = false)
        {
            Raise(view, twice ? "OnMouseDoubleClick" : "OnMouseClick", new MouseEventArgs(button, twice ? 2 : 1, 5, 5, 0));
        }

        public static void Raise(Control control, string on_method, EventArgs e)
        {
            control.GetType().GetMethod(on_method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        public static T OpenForm<T>() where T : Form
        {
            T form = null;
            Assert.True(Pump(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null), typeof(T).Name);
            return form;
        }

        public static bool Pump(Func<bool> condition, int timeout_ms = 10000)
        {
            return TestEnvironment.PumpUntil(condition, timeout_ms);
        }
    }
}
