// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the application, its MAPI
// namespace, folders, contact/mail/appointment items, recipients with free/busy, explorers, inspectors and
// selections, working over the mailbox file (see OutlookStandIn.Mailbox). Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using OutlookStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2 }

    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3 }

    public enum OlContextMenu
    {
        olItemContextMenu = 0, olViewContextMenu = 1, olFolderContextMenu = 2,
        olAttachmentContextMenu = 3, olStoreContextMenu = 4, olShortcutContextMenu = 5
    }

    /// <summary>The pages of Outlook's Options dialog (named by add-in delegates only).</summary>
    public interface PropertyPages { }

    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AfterWriteEventHandler();
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public interface _Application
    {
        string Version { get; }
        object CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
        object ActiveWindow();
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
    }

    public interface Application : _Application { }

    /// <summary>The running Outlook: one per process, over the mailbox the setting names. Add-ins
    /// advise its application events connection point (IConnectionPointContainer); the OUTLOOK program
    /// raises the item context menu through it.</summary>
    public class ApplicationClass : Application, IConnectionPointContainer
    {
        /// <summary>IID of Outlook's ApplicationEvents_11 dispatch interface.</summary>
        static readonly Guid ApplicationEventsId = new Guid("0006302C-0000-0000-C000-000000000046");
        readonly EventsConnectionPoint _events = new EventsConnectionPoint();

        internal static readonly List<Explorer> ExplorerList = new List<Explorer>();
        internal static readonly List<Inspector> InspectorList = new List<Inspector>();

        /// <summary>Shows inspector windows; set by the OUTLOOK program (null: items open without a window).</summary>
        public static Action<Inspector> ShowInspector;

        public readonly Mailbox Box = Mailbox.Open();

        /// <summary>The version reported to add-ins; the OUTLOOK program can set it (11.0 is Outlook 2003).</summary>
        public string Version { get; set; } = "12.0.0.0";

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            // Only the ApplicationEvents_11 IID is accepted here; any other IID throws this
            // COMException, whereas Outlook's application also offers connection points for its
            // older application event interfaces.
            if (riid != ApplicationEventsId) throw new COMException("No such connection point.", unchecked((int)0x80040200));
            ppCP = _events;
        }

        /// <summary>
        /// Throws NotImplementedException in this stub, whereas Outlook's application returns an
        /// enumerator over its connection points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }

        /// <summary>The item context menu is about to show: each sink's ItemContextMenuDisplay (DispId 0xFB41).</summary>
        public void RaiseItemContextMenuDisplay(Microsoft.Office.Core.CommandBar commandBar, Selection selection)
        {
            _events.Invoke(0xFB41, commandBar, selection);
        }

        /// <summary>A context menu closed: each sink's ContextMenuClose (DispId 0xFBA6).</summary>
        public void RaiseContextMenuClose(OlContextMenu contextMenu)
        {
            _events.Invoke(0xFBA6, contextMenu);
        }

        /// <summary>A new item for the default store's folder of its kind (Inbox for mail).</summary>
        public object CreateItem(OlItemType ItemType)
        {
            MbObject store = Box.Stores.FirstOrDefault(s => s.Attr("default") == "true") ?? Box.Stores.First();
            // A new mail item is placed in the default store's Inbox here, whereas Outlook saves a
            // new mail item to the Drafts folder.
            string kind = ItemType == OlItemType.olContactItem ? "contacts" : ItemType == OlItemType.olAppointmentItem ? "calendar" : "inbox";
            return OutlookItem.New(this, Box.FolderOfKind(store, kind) ?? store, ItemType);
        }

        /// <summary>
        /// Type is ignored, so any string gives a namespace here, whereas Outlook supports only
        /// "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type) { return new NameSpaceClass(this); }

        /// <summary>The window the user last activated; set by the OUTLOOK program.</summary>
        public static object ActiveWindowValue;

        public object ActiveWindow() { return ActiveWindowValue ?? (object)ActiveInspector() ?? ActiveExplorer(); }

        public Explorer ActiveExplorer() { lock (ExplorerList) return ExplorerList.LastOrDefault(); }

        public Inspector ActiveInspector() { lock (InspectorList) return InspectorList.LastOrDefault(); }
    }

    /// <summary>The application events connection point: calls advised sinks by DispId, as IDispatch::Invoke does.</summary>
    class EventsConnectionPoint : IConnectionPoint
    {
        readonly Dictionary<int, object> _sinks = new Dictionary<int, object>();
        int _next;

        /// <summary>
        /// Any object is accepted as a sink, unlike a COM connection point, which queries the sink
        /// for the event interface and refuses one that lacks it. Cookies count up from 1.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie) { lock (_sinks) _sinks[pdwCookie = ++_next] = pUnkSink; }

        public void Unadvise(int dwCookie) { lock (_sinks) _sinks.Remove(dwCookie); }

        /// <summary>
        /// Calls the sink's first interface method that carries the DispId, through reflection
        /// rather than IDispatch::Invoke. An exception thrown by a sink reaches the caller, and the
        /// remaining sinks are not called.
        /// </summary>
        public void Invoke(int dispId, params object[] args)
        {
            object[] sinks;
            lock (_sinks) sinks = _sinks.Values.ToArray();
            foreach (object sink in sinks)
            {
                MethodInfo method = sink.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
                    .FirstOrDefault(m => m.GetCustomAttributes(typeof(DispIdAttribute), false).Cast<DispIdAttribute>().Any(d => d.Value == dispId));
                if (method != null) method.Invoke(sink, args);
            }
        }

        /// <summary>
        /// These three throw NotImplementedException in this stub, whereas a COM connection point
        /// returns its interface IID, its container and its connections.
        /// </summary>
        public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
    }

    public interface NameSpace
    {
        object MAPIOBJECT { get; }
        Recipient CurrentUser { get; }
        object GetItemFromID(string EntryIDItem, object EntryIDStore);
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore);
        Recipient GetRecipientFromID(string EntryID);
    }

    public class NameSpaceClass : NameSpace
    {
        readonly ApplicationClass _app;

        internal NameSpaceClass(ApplicationClass app) { _app = app; }

        /// <summary>The MAPI session of the same mailbox.</summary>
        public object MAPIOBJECT { get { return new MAPI33.IMAPISession { Box = _app.Box }; } }

        public Recipient CurrentUser { get { return new Recipient(_app.Box, _app.Box.CurrentUser, null); } }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            // EntryIDStore is ignored here, and the ID is looked up across the whole mailbox,
            // whereas Outlook uses the store ID to choose the store to search.
            MbObject o = _app.Box.Find(MAPI33.ENTRYID.Create(EntryIDItem).Bytes);
            if (o == null || o.Kind != MbKind.Message) throw new System.Runtime.InteropServices.COMException("The item could not be found.");
            return OutlookItem.Wrap(_app, o);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            MbObject o = _app.Box.Find(MAPI33.ENTRYID.Create(EntryIDFolder).Bytes);
            if (o == null || o.Kind != MbKind.Folder) throw new System.Runtime.InteropServices.COMException("The folder could not be found.");
            return new MAPIFolder(_app, o);
        }

        public Recipient GetRecipientFromID(string EntryID)
        {
            MbObject o = _app.Box.Find(MAPI33.ENTRYID.Create(EntryID).Bytes);
            return new Recipient(_app.Box, o != null && o.Kind == MbKind.User ? o : null, null);
        }
    }

    public class MAPIFolder
    {
        readonly ApplicationClass _app;
        internal readonly MbObject Folder;

        internal MAPIFolder(ApplicationClass app, MbObject folder) { _app = app; Folder = folder; }

        public string Name { get { return Folder.Attr("name"); } }
        public string EntryID { get { return MAPI33.ENTRYID.Create(Folder.EntryID).ToString(); } }
        public Items Items { get { return new Items(_app, Folder); } }
    }

    public class Items
    {
        readonly ApplicationClass _app;
        readonly MbObject _folder;

        internal Items(ApplicationClass app, MbObject folder) { _app = app; _folder = folder; }

        public int Count { get { return _folder.Children.Count(c => c.Kind == MbKind.Message); } }

        public object Add(object Type)
        {
            // Only an OlItemType value is honoured here, so a message class string or a number
            // gives a mail item, whereas Outlook's Items.Add also accepts a message class name.
            return OutlookItem.New(_app, _folder, Type is OlItemType ? (OlItemType)Type : OlItemType.olMailItem);
        }
    }

    /// <summary>What every item shares: its mailbox object, EntryID, MAPIOBJECT, Save, Display and events.</summary>
    public abstract class OutlookItem
    {
        internal ApplicationClass App;
        internal MbObject Item;
        internal bool Saved;

        internal static object New(ApplicationClass app, MbObject folder, OlItemType type)
        {
            string cls = type == OlItemType.olContactItem ? "IPM.Contact" : type == OlItemType.olAppointmentItem ? "IPM.Appointment" : "IPM.Note";
            OutlookItem item = type == OlItemType.olContactItem ? new ContactItem() : type == OlItemType.olAppointmentItem ? (OutlookItem)new AppointmentItem() : new MailItem();
            item.App = app;
            item.Item = app.Box.NewItem(folder, cls);
            return item;
        }

        internal static object Wrap(ApplicationClass app, MbObject o)
        {
            string cls = o.Get(0x001A) as string ?? "";
            OutlookItem item = cls.StartsWith("IPM.Contact") ? new ContactItem() : cls.StartsWith("IPM.Appointment") ? (OutlookItem)new AppointmentItem() : new MailItem();
            item.App = app;
            item.Item = o;
            item.Saved = true;
            return item;
        }

        protected string S(string friendly) { return Item.GetString(friendly); }
        protected void S(string friendly, string value) { SetProp(friendly, value); }
        protected void SetProp(string friendly, object value)
        {
            int id = Mailbox.FriendlyId(friendly);
            if (value == null) Item.Props.Remove(id); else Item.Props[id] = value;
        }

        public string EntryID { get { return Saved ? MAPI33.ENTRYID.Create(Item.EntryID).ToString() : ""; } }

        public string Subject { get { return S("Subject"); } set { S("Subject", value); } }

        public NameSpace Session { get { return App.GetNamespace("MAPI"); } }

        /// <summary>The MAPI message of this item.</summary>
        public object MAPIOBJECT { get { return new MAPI33.IMessage { Box = App.Box, Obj = Item }; } }

        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_AfterWriteEventHandler AfterWrite;
        public event ItemEvents_10_CloseEventHandler Close;

        /// <summary>Writes the item into its folder and the mailbox file: Write (may cancel), then AfterWrite.</summary>
        public void Save()
        {
            bool cancel = false;
            if (Write != null) Write(ref cancel);
            if (cancel) return;
            App.Box.SaveItem(Item);
            Saved = true;
            if (AfterWrite != null) AfterWrite();
        }

        /// <summary>Opens the item in an inspector (a window when the OUTLOOK program runs).</summary>
        public void Display(object Modal)
        {
            // Modal is ignored here, so Display never blocks, whereas Outlook opens a modal
            // inspector when Modal is true.
            var inspector = new Inspector(this);
            lock (ApplicationClass.InspectorList) ApplicationClass.InspectorList.Add(inspector);
            if (ApplicationClass.ShowInspector != null) ApplicationClass.ShowInspector(inspector);
        }

        /// <summary>Closes the item's inspector.</summary>
        public void CloseInspector()
        {
            bool cancel = false;
            // A sink that sets Cancel does not keep the inspector open here, whereas in Outlook a
            // cancelled Close event stops the inspector from closing.
            if (Close != null) Close(ref cancel);
            lock (ApplicationClass.InspectorList) ApplicationClass.InspectorList.RemoveAll(i => i.CurrentItem == this);
        }

        /// <summary>Field name and value pairs shown by an inspector window.</summary>
        public virtual IEnumerable<KeyValuePair<string, string>> Fields
        {
            get { return new[] { new KeyValuePair<string, string>("Subject", Subject) }; }
        }
    }

    public interface _ContactItem { string EntryID { get; } void Display(object Modal); }
    public interface _MailItem { string Subject { get; set; } Recipients Recipients { get; } void Display(object Modal); }
    public interface _AppointmentItem
    {
        DateTime Start { get; set; }
        DateTime End { get; set; }
        int ReminderMinutesBeforeStart { get; set; }
        bool ReminderSet { get; set; }
        OlBusyStatus BusyStatus { get; set; }
        string Subject { get; set; }
        object MAPIOBJECT { get; }
        void Save();
    }

    public class ContactItem : OutlookItem, _ContactItem
    {
        public string FullName { get { return S("DisplayName"); } set { S("DisplayName", value); } }
        public string FirstName { get { return S("GivenName"); } set { S("GivenName", value); UpdateName(); } }
        public string LastName { get { return S("Surname"); } set { S("Surname", value); UpdateName(); } }
        public string CompanyName { get { return S("CompanyName"); } set { S("CompanyName", value); } }
        public string JobTitle { get { return S("Title"); } set { S("Title", value); } }
        public string Email1Address { get { return S("Email1"); } set { S("Email1", value); } }
        public string Email2Address { get { return S("Email2"); } set { S("Email2", value); } }
        public string Email3Address { get { return S("Email3"); } set { S("Email3", value); } }
        public string AssistantTelephoneNumber { get { return S("AssistantPhone"); } set { S("AssistantPhone", value); } }
        public string BusinessTelephoneNumber { get { return S("BusinessPhone"); } set { S("BusinessPhone", value); } }
        public string Business2TelephoneNumber { get { return S("Business2Phone"); } set { S("Business2Phone", value); } }
        public string CarTelephoneNumber { get { return S("CarPhone"); } set { S("CarPhone", value); } }
        public string CompanyMainTelephoneNumber { get { return S("CompanyMainPhone"); } set { S("CompanyMainPhone", value); } }
        public string HomeTelephoneNumber { get { return S("HomePhone"); } set { S("HomePhone", value); } }
        public string Home2TelephoneNumber { get { return S("Home2Phone"); } set { S("Home2Phone", value); } }
        public string MobileTelephoneNumber { get { return S("MobilePhone"); } set { S("MobilePhone", value); } }
        public string OtherTelephoneNumber { get { return S("OtherPhone"); } set { S("OtherPhone", value); } }
        public string PrimaryTelephoneNumber { get { return S("PrimaryPhone"); } set { S("PrimaryPhone", value); } }

        void UpdateName() { FullName = ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); }

        static readonly string[] _editable = { "GivenName", "Surname", "CompanyName", "Title", "Email1", "Email2", "Email3", "BusinessPhone", "HomePhone", "MobilePhone", "OtherPhone", "PrimaryPhone" };

        public override IEnumerable<KeyValuePair<string, string>> Fields
        {
            get { return new[] { "DisplayName" }.Concat(_editable).Select(f => new KeyValuePair<string, string>(f, S(f) ?? "")); }
        }

        /// <summary>Sets a field shown by the inspector window (friendly names of the mailbox file).</summary>
        public void SetField(string friendly, string value)
        {
            S(friendly, string.IsNullOrEmpty(value) ? null : value);
            if (friendly == "GivenName" || friendly == "Surname") UpdateName();
        }
    }

    public class MailItem : OutlookItem, _MailItem
    {
        Recipients _recipients;

        public Recipients Recipients { get { return _recipients ?? (_recipients = new Recipients(App.Box)); } }

        public string SenderName { get { return Item.Attr("sender") ?? (App.Box.CurrentUser == null ? "" : App.Box.CurrentUser.GetString("DisplayName")); } }

        public override IEnumerable<KeyValuePair<string, string>> Fields
        {
            get
            {
                return new[] { new KeyValuePair<string, string>("To", string.Join("; ", Recipients.Items.Select(r => r.Name))),
                    new KeyValuePair<string, string>("Subject", Subject ?? "") };
            }
        }
    }

    public class AppointmentItem : OutlookItem, _AppointmentItem
    {
        DateTime Time(string f) { object v = Item.Get(Mailbox.FriendlyId(f)); return v is DateTime ? ((DateTime)v).ToLocalTime() : DateTime.MinValue; }

        public DateTime Start { get { return Time("Start"); } set { SetProp("Start", value.ToUniversalTime()); } }
        public DateTime End { get { return Time("End"); } set { SetProp("End", value.ToUniversalTime()); } }
        public int ReminderMinutesBeforeStart { get { return Item.Get(Mailbox.FriendlyId("ReminderMinutes")) as int? ?? 0; } set { SetProp("ReminderMinutes", value); } }
        public bool ReminderSet { get { return Item.Get(Mailbox.FriendlyId("ReminderSet")) as bool? ?? false; } set { SetProp("ReminderSet", value); } }
        public OlBusyStatus BusyStatus { get { return (OlBusyStatus)(Item.Get(Mailbox.FriendlyId("BusyStatus")) as int? ?? (int)OlBusyStatus.olBusy); } set { SetProp("BusyStatus", (int)value); } }
        public string Categories
        {
            get { string[] c = Item.Get(Mailbox.FriendlyId("Categories")) as string[]; return c == null ? null : string.Join(", ", c); }
            set { SetProp("Categories", value == null ? null : value.Split(',').Select(s => s.Trim()).ToArray()); }
        }

        public override IEnumerable<KeyValuePair<string, string>> Fields
        {
            get
            {
                return new[] { new KeyValuePair<string, string>("Subject", Subject ?? ""), new KeyValuePair<string, string>("Start", Start.ToString("g")),
                    new KeyValuePair<string, string>("End", End.ToString("g")), new KeyValuePair<string, string>("Show as", BusyStatus.ToString()) };
            }
        }
    }

    public class Recipients
    {
        readonly Mailbox _box;
        internal readonly List<Recipient> Items = new List<Recipient>();

        internal Recipients(Mailbox box) { _box = box; }

        public int Count { get { return Items.Count; } }

        public Recipient this[int index] { get { return Items[index - 1]; } }

        public Recipient Add(string Name)
        {
            var r = new Recipient(_box, null, Name);
            Items.Add(r);
            return r;
        }
    }

    public class Recipient
    {
        readonly Mailbox _box;
        MbObject _user;

        internal Recipient(Mailbox box, MbObject user, string name)
        {
            _box = box;
            _user = user;
            Name = name ?? (user == null ? "" : user.GetString("DisplayName"));
        }

        public string Name { get; private set; }

        public bool Resolved { get { return _user != null; } }

        public AddressEntry AddressEntry { get { return _user == null ? null : new AddressEntry(_box, _user); } }

        /// <summary>Finds the address book user whose name or address is the recipient's name.</summary>
        public bool Resolve()
        {
            if (_user == null)
            {
                // Only an exact, case-insensitive match of the whole name against the display
                // name, SMTP address or user address resolves here, whereas Outlook also resolves
                // partial and ambiguous names through the address book.
                _user = _box.All(MbKind.User).FirstOrDefault(u => new[] { u.GetString("DisplayName"), u.GetString("SmtpAddress"), MAPI33.MAPI.UserAddress(u) }
                    .Any(n => string.Equals(n, Name, StringComparison.OrdinalIgnoreCase)));
            }
            return Resolved;
        }
    }

    public class AddressEntry
    {
        readonly Mailbox _box;
        readonly MbObject _user;

        internal AddressEntry(Mailbox box, MbObject user) { _box = box; _user = user; }

        public string Name { get { return _user.GetString("DisplayName"); } }
        public string Address { get { return MAPI33.MAPI.UserAddress(_user); } }
        public string Type { get { return _user.GetString("AddrType") ?? "EX"; } }

        /// <summary>One character per slot of MinPerChar minutes for 28 days from Start's day, from the
        /// user's calendar (recurring appointments excluded): with CompleteFormat 0 free, 1 tentative,
        /// 2 busy, 3 out of office; else 0 free, 1 busy.</summary>
        public string GetFreeBusy(DateTime Start, int MinPerChar, bool CompleteFormat)
        {
            DateTime from = Start.Date;
            int slots = 28 * 24 * 60 / MinPerChar;
            var codes = new int[slots];
            MbObject calendar = _box.FolderOfKind(_box.StoreOf(_user), "calendar");
            if (calendar != null)
            {
                lock (_box.Sync)
                {
                    // Recurring appointments are left out here, so their occurrences show as free,
                    // whereas Outlook's free/busy includes every occurrence of a recurring
                    // appointment.
                    foreach (MbObject a in calendar.Children.Where(c => c.Kind == MbKind.Message && !(c.Get(Mailbox.FriendlyId("Recurring")) as bool? ?? false)))
                    {
                        object s = a.Get(Mailbox.FriendlyId("Start")), e = a.Get(Mailbox.FriendlyId("End"));
                        if (!(s is DateTime) || !(e is DateTime)) continue;
                        int status = a.Get(Mailbox.FriendlyId("BusyStatus")) as int? ?? (int)OlBusyStatus.olBusy;
                        for (int i = 0; i < slots; i++)
                        {
                            DateTime slotStart = from.AddMinutes(i * MinPerChar), slotEnd = slotStart.AddMinutes(MinPerChar);
                            if (((DateTime)s).ToLocalTime() < slotEnd && ((DateTime)e).ToLocalTime() > slotStart && status > codes[i]) codes[i] = status;
                        }
                    }
                }
            }
            var fb = new StringBuilder(slots);
            foreach (int c in codes) fb.Append(CompleteFormat ? (char)('0' + c) : (c == 0 ? '0' : '1'));
            return fb.ToString();
        }
    }

    public interface _Explorer { Selection Selection { get; } string Caption { get; } Microsoft.Office.Core.CommandBars CommandBars { get; } }

    /// <summary>A main window of Outlook; the OUTLOOK program registers its window's explorer.</summary>
    public class Explorer : _Explorer
    {
        readonly Func<IEnumerable<object>> _selected;

        public Explorer(string caption, Func<IEnumerable<object>> selected)
        {
            Caption = caption;
            _selected = selected;
            lock (ApplicationClass.ExplorerList) ApplicationClass.ExplorerList.Add(this);
        }

        public string Caption { get; private set; }

        /// <summary>The window's toolbars and menus, drawn by the OUTLOOK program.</summary>
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();

        public Selection Selection { get { return new Selection(_selected().ToList()); } }

        public void Close() { lock (ApplicationClass.ExplorerList) ApplicationClass.ExplorerList.Remove(this); }
    }

    public interface _Inspector { object CurrentItem { get; } Microsoft.Office.Core.CommandBars CommandBars { get; } }

    /// <summary>The window of one item.</summary>
    public class Inspector : _Inspector
    {
        internal Inspector(OutlookItem item) { CurrentItem = item; }

        public object CurrentItem { get; private set; }

        /// <summary>The window's toolbars, drawn by the OUTLOOK program.</summary>
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();

        public string Caption { get { return ((OutlookItem)CurrentItem).Subject ?? CurrentItem.GetType().Name; } }
    }

    public class Selection : IEnumerable<object>
    {
        readonly List<object> _items;

        internal Selection(List<object> items) { _items = items; }

        public int Count { get { return _items.Count; } }

        /// <summary>The item at a 1-based index.</summary>
        public object Item(object Index) { return _items[Convert.ToInt32(Index) - 1]; }

        public IEnumerator<object> GetEnumerator() { return _items.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
