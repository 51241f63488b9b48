// Stand-in for Outlook's mailbox storage (the Exchange/PST data behind MAPI and the Outlook object model):
// one plain XML file holds the address book, the message stores, their folders and items. Both the MAPI33
// stand-in and the Outlook object model stand-in read and change it through this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OutlookStandIn
{
    public enum MbKind { Mailbox, AddressBook, User, Store, Folder, Message, Exception }

    public enum MbChangeKind { Added, Modified, Deleted }

    /// <summary>One change of the mailbox, reported to tables and advise sinks.</summary>
    public class MbChange
    {
        public MbChangeKind Kind;
        public MbObject Object;
        public MbObject Parent;
    }

    /// <summary>An object of the mailbox: properties keyed by property id, plus child objects.</summary>
    public class MbObject
    {
        public string Id;
        public MbKind Kind;
        public MbObject Parent;
        public string Element;
        public readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public readonly List<MbObject> Children = new List<MbObject>();
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public string Attr(string name) { string v; return Attributes.TryGetValue(name, out v) ? v : null; }

        public MbObject Store { get { return Kind == MbKind.Store ? this : (Parent == null ? null : Parent.Store); } }

        public byte[] EntryID { get { return Mailbox.IdToEntry(Id); } }

        public object Get(int propId) { object v; return Props.TryGetValue(propId, out v) ? v : null; }

        public string GetString(string friendly)
        {
            return Get(Mailbox.FriendlyId(friendly)) as string;
        }
    }

    /// <summary>
    /// The mailbox file. Its path is the environment variable OUTLOOK_MAILBOX, or else
    /// %APPDATA%/OutlookStandIn/mailbox.xml (created with an empty store when missing).
    /// </summary>
    public class Mailbox
    {
        public const string PathVariable = "OUTLOOK_MAILBOX";

        public static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");

        // Friendly attribute names of the XML file: property id (fixed, or a named property) and value kind
        // (s string, i int, b bool, t time, x hex binary, m list of strings).
        static readonly object[][] _friendly =
        {
            new object[] { "MessageClass", 0x001A, "s" }, new object[] { "Subject", 0x0037, "s" },
            new object[] { "DisplayName", 0x3001, "s" }, new object[] { "GivenName", 0x3A06, "s" },
            new object[] { "Surname", 0x3A11, "s" }, new object[] { "CompanyName", 0x3A16, "s" },
            new object[] { "Title", 0x3A17, "s" }, new object[] { "EmailAddress", 0x3003, "s" },
            new object[] { "AddrType", 0x3002, "s" }, new object[] { "SmtpAddress", 0x39FE, "s" },
            new object[] { "DisplayType", 0x3900, "i" },
            new object[] { "AssistantPhone", 0x3A2E, "s" }, new object[] { "BusinessPhone", 0x3A08, "s" },
            new object[] { "Business2Phone", 0x3A1B, "s" }, new object[] { "CarPhone", 0x3A1E, "s" },
            new object[] { "CompanyMainPhone", 0x3A57, "s" }, new object[] { "HomePhone", 0x3A09, "s" },
            new object[] { "Home2Phone", 0x3A2F, "s" }, new object[] { "MobilePhone", 0x3A1C, "s" },
            new object[] { "OtherPhone", 0x3A1F, "s" }, new object[] { "PrimaryPhone", 0x3A1A, "s" },
            new object[] { "Email1", PSETID_Address, 0x8084, "s" }, new object[] { "Email2", PSETID_Address, 0x8094, "s" },
            new object[] { "Email3", PSETID_Address, 0x80A4, "s" },
            new object[] { "BusyStatus", PSETID_Appointment, 0x8205, "i" }, new object[] { "Label", PSETID_Appointment, 0x8214, "i" },
            new object[] { "AllDay", PSETID_Appointment, 0x8215, "b" }, new object[] { "Recurring", PSETID_Appointment, 0x8223, "b" },
            new object[] { "Start", PSETID_Appointment, 0x820D, "t" }, new object[] { "End", PSETID_Appointment, 0x820E, "t" },
            new object[] { "RecurrenceStart", PSETID_Appointment, 0x8235, "t" }, new object[] { "RecurrenceEnd", PSETID_Appointment, 0x8236, "t" },
            new object[] { "RecurrenceType", PSETID_Appointment, 0x8231, "i" }, new object[] { "RecurrencePattern", PSETID_Appointment, 0x8216, "x" },
            new object[] { "RecurrenceUnmodified", PSETID_Appointment, 0x822B, "b" },
            new object[] { "ReminderSet", PSETID_Common, 0x8503, "b" }, new object[] { "ReminderMinutes", PSETID_Common, 0x8501, "i" },
            new object[] { "Categories", PS_PUBLIC_STRINGS, "Keywords", "m" },
        };

        // Named properties: index + 0x8100 is the property id handed out by GetIDsFromNames.
        static readonly List<KeyValuePair<Guid, object>> _named = new List<KeyValuePair<Guid, object>>();
        static readonly Dictionary<string, KeyValuePair<int, string>> _byFriendly = new Dictionary<string, KeyValuePair<int, string>>();
        static readonly Dictionary<int, string> _friendlyById = new Dictionary<int, string>();

        static Mailbox()
        {
            foreach (object[] f in _friendly)
            {
                int id = f.Length == 3 ? (int)f[1] : NamedId((Guid)f[1], f[2], true);
                _byFriendly[(string)f[0]] = new KeyValuePair<int, string>(id, (string)f[f.Length - 1]);
                _friendlyById[id] = (string)f[0];
            }
        }

        public static int FriendlyId(string name) { return _byFriendly[name].Key; }

        /// <summary>Property id of a named property (an int id or a string name in a property set); 0 when
        /// unknown and not created.</summary>
        public static int NamedId(Guid set, object name, bool create)
        {
            lock (_named)
            {
                for (int i = 0; i < _named.Count; i++)
                {
                    // Named property ids come from one table shared by the whole process and every
                    // store in it. They count up from 0x8100 in the order names are first seen, so
                    // the static constructor gives Email1 0x8100, Email2 0x8101 and so on. In
                    // MAPI, each message store keeps its own mapping in the 0x8000–0xFFFE range,
                    // so the same name can have different ids in different stores.
                    if (_named[i].Key == set && _named[i].Value.Equals(name)) return 0x8100 + i;
                }
                if (!create) return 0;
                _named.Add(new KeyValuePair<Guid, object>(set, name));
                return 0x8100 + _named.Count - 1;
            }
        }

        static readonly Dictionary<string, Mailbox> _open = new Dictionary<string, Mailbox>();

        /// <summary>The mailbox of the file the setting names; one instance per file and process.</summary>
        public static Mailbox Open()
        {
            string path = Environment.GetEnvironmentVariable(PathVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutlookStandIn", "mailbox.xml");
            }
            path = System.IO.Path.GetFullPath(path);
            lock (_open)
            {
                Mailbox box;
                if (!_open.TryGetValue(path, out box))
                {
                    box = new Mailbox(path);
                    _open[path] = box;
                }
                return box;
            }
        }

        public readonly object Sync = new object();
        public readonly string Path;
        public MbObject Root { get; private set; }
        readonly Dictionary<string, MbObject> _byId = new Dictionary<string, MbObject>();
        DateTime _stamp;
        readonly Timer _watch;
        readonly Queue<MbChange> _pending = new Queue<MbChange>();
        Thread _notifier;

        /// <summary>Raised on the mailbox's notification thread for every change.</summary>
        public event Action<MbChange> Changed;

        Mailbox(string path)
        {
            Path = path;
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                // OUTLOOK and the programs beside it may create the file at the same moment: it appears whole or not at all.
                string temp = TempFor(path);
                // A new mailbox gets one user, a default store owned by that user, and three
                // folders: Inbox, Contacts and Calendar. A mailbox that Outlook creates also has
                // other default folders, such as Sent Items, Deleted Items, Drafts and Tasks.
                // FolderOfKind finds none of those here unless the file lists them.
                new XDocument(new XElement("mailbox", new XAttribute("user", "me"),
                    new XElement("addressbook", new XAttribute("name", "Global Address List"),
                        new XElement("user", new XAttribute("id", "me"), new XAttribute("DisplayName", Environment.UserName))),
                    new XElement("store", new XAttribute("id", "me-store"), new XAttribute("name", "Mailbox"), new XAttribute("owner", "me"), new XAttribute("default", "true"),
                        new XElement("folder", new XAttribute("name", "Inbox"), new XAttribute("kind", "inbox")),
                        new XElement("folder", new XAttribute("name", "Contacts"), new XAttribute("kind", "contacts")),
                        new XElement("folder", new XAttribute("name", "Calendar"), new XAttribute("kind", "calendar"))))).Save(temp);
                try { File.Move(temp, path); }
                catch (IOException) { File.Delete(temp); }
            }
            Load(false);
            _watch = new Timer(_ => { try { Load(true); } catch (IOException) { } catch (System.Xml.XmlException) { } }, null, 500, 500);
        }

        public MbObject Find(string id)
        {
            MbObject o;
            lock (Sync) return id != null && _byId.TryGetValue(id, out o) ? o : null;
        }

        public MbObject Find(byte[] entry) { return Find(EntryToId(entry)); }

        public IEnumerable<MbObject> All(MbKind kind) { lock (Sync) return _byId.Values.Where(o => o.Kind == kind).ToList(); }

        public MbObject AddressBook { get { return Root.Children.FirstOrDefault(c => c.Kind == MbKind.AddressBook); } }

        public IEnumerable<MbObject> Stores { get { return Root.Children.Where(c => c.Kind == MbKind.Store).ToList(); } }

        /// <summary>The user the session logs on as: the mailbox's "user" attribute.</summary>
        public MbObject CurrentUser { get { return Find(Root.Attr("user")); } }

        public MbObject StoreOf(MbObject user)
        {
            return Stores.FirstOrDefault(s => s.Attr("owner") == user.Id);
        }

        public MbObject FolderOfKind(MbObject store, string kind)
        {
            return store == null ? null : store.Children.FirstOrDefault(f => f.Kind == MbKind.Folder && f.Attr("kind") == kind);
        }

        #region entry ids
        public static byte[] IdToEntry(string id)
        {
            // MAPI's ENTRYID also opens with four flag bytes, but the bytes after them are data
            // the provider defines. Here the flags are always zero and the rest is the object's id
            // in UTF-8, so EntryToId only strips the first four bytes. For "me-store" the entry is
            // 12 bytes: four zeros, then the 8 bytes of the text.
            byte[] text = Encoding.UTF8.GetBytes(id);
            byte[] entry = new byte[4 + text.Length];
            Array.Copy(text, 0, entry, 4, text.Length);
            return entry;
        }

        public static string EntryToId(byte[] entry)
        {
            return entry == null || entry.Length < 4 ? null : Encoding.UTF8.GetString(entry, 4, entry.Length - 4);
        }
        #endregion

        #region changes
        /// <summary>Adds a new item to a folder (not yet saved to the file).</summary>
        public MbObject NewItem(MbObject folder, string messageClass)
        {
            // The item already has an id, and with it an entry id, when this returns, before
            // SaveItem stores it. In the Outlook object model, a new item has an empty EntryID
            // until it is saved.
            var item = new MbObject { Kind = MbKind.Message, Parent = folder, Id = folder.Id + "/" + Guid.NewGuid().ToString("N").Substring(0, 12) };
            item.Element = ElementOf(messageClass);
            item.Props[0x001A] = messageClass;
            if (item.Element == "appointment")
            {
                item.Props[FriendlyId("Recurring")] = false;
                item.Props[FriendlyId("BusyStatus")] = 2;
            }
            return item;
        }

        /// <summary>Stores an item (new or changed) and writes the file.</summary>
        public void SaveItem(MbObject item)
        {
            MbChangeKind kind;
            lock (Sync)
            {
                kind = _byId.ContainsKey(item.Id) ? MbChangeKind.Modified : MbChangeKind.Added;
                if (kind == MbChangeKind.Added)
                {
                    item.Parent.Children.Add(item);
                    _byId[item.Id] = item;
                }
                Write();
            }
            Raise(new MbChange { Kind = kind, Object = item, Parent = item.Parent });
        }

        public void DeleteItem(MbObject item)
        {
            lock (Sync)
            {
                if (!_byId.Remove(item.Id)) return;
                item.Parent.Children.Remove(item);
                Write();
            }
            Raise(new MbChange { Kind = MbChangeKind.Deleted, Object = item, Parent = item.Parent });
        }

        void Raise(MbChange change)
        {
            lock (_pending)
            {
                _pending.Enqueue(change);
                if (_notifier == null)
                {
                    _notifier = new Thread(Notify) { IsBackground = true, Name = "Mailbox notifications" };
                    _notifier.Start();
                }
                Monitor.Pulse(_pending);
            }
        }

        void Notify()
        {
            while (true)
            {
                MbChange change;
                lock (_pending)
                {
                    while (_pending.Count == 0) Monitor.Wait(_pending);
                    change = _pending.Dequeue();
                }
                var handler = Changed;
                if (handler != null)
                {
                    foreach (Action<MbChange> h in handler.GetInvocationList())
                    {
                        try { h(change); } catch (Exception) { }
                    }
                }
            }
        }
        #endregion

        #region file
        void Load(bool onlyIfChanged)
        {
            lock (Sync)
            {
                DateTime stamp = File.GetLastWriteTimeUtc(Path);
                if (onlyIfChanged && stamp == _stamp) return;
                XDocument doc = XDocument.Load(Path);
                _stamp = stamp;
                var fresh = new Dictionary<string, MbObject>();
                MbObject root = Read(doc.Root, null, "", fresh);
                if (Root == null)
                {
                    Root = root;
                    foreach (var kv in fresh) _byId[kv.Key] = kv.Value;
                    return;
                }
                // Merge into the objects already handed out, and report what changed.
                var changes = new List<MbChange>();
                foreach (var old in _byId.Values.ToList())
                {
                    if (!fresh.ContainsKey(old.Id))
                    {
                        _byId.Remove(old.Id);
                        if (old.Parent != null) old.Parent.Children.Remove(old);
                        changes.Add(new MbChange { Kind = MbChangeKind.Deleted, Object = old, Parent = old.Parent });
                    }
                }
                Merge(Root, root, changes);
                foreach (var c in changes) Raise(c);
            }
        }

        void Merge(MbObject old, MbObject fresh, List<MbChange> changes)
        {
            bool differs = old.Props.Count != fresh.Props.Count
                || fresh.Props.Any(p => !old.Props.ContainsKey(p.Key) || !SameValue(old.Props[p.Key], p.Value))
                || old.Attributes.Count != fresh.Attributes.Count || fresh.Attributes.Any(a => old.Attr(a.Key) != a.Value);
            if (differs)
            {
                old.Props.Clear();
                foreach (var p in fresh.Props) old.Props[p.Key] = p.Value;
                old.Attributes.Clear();
                foreach (var a in fresh.Attributes) old.Attributes[a.Key] = a.Value;
                if (old.Kind == MbKind.Message || old.Kind == MbKind.User)
                    changes.Add(new MbChange { Kind = MbChangeKind.Modified, Object = old, Parent = old.Parent });
            }
            var children = new List<MbObject>();
            foreach (var child in fresh.Children)
            {
                MbObject known;
                if (_byId.TryGetValue(child.Id, out known) && known.Kind == child.Kind)
                {
                    known.Parent = old;
                    Merge(known, child, changes);
                    children.Add(known);
                }
                else
                {
                    child.Parent = old;
                    Register(child);
                    children.Add(child);
                    if (child.Kind == MbKind.Message || child.Kind == MbKind.User)
                        changes.Add(new MbChange { Kind = MbChangeKind.Added, Object = child, Parent = old });
                }
            }
            old.Children.Clear();
            old.Children.AddRange(children);
        }

        void Register(MbObject o)
        {
            _byId[o.Id] = o;
            foreach (var c in o.Children) Register(c);
        }

        static bool SameValue(object a, object b)
        {
            if (a is byte[] && b is byte[]) return ((byte[])a).SequenceEqual((byte[])b);
            if (a is string[] && b is string[]) return ((string[])a).SequenceEqual((string[])b);
            return Equals(a, b);
        }

        static MbKind KindOf(string element)
        {
            switch (element)
            {
                case "mailbox": return MbKind.Mailbox;
                case "addressbook": return MbKind.AddressBook;
                case "user": return MbKind.User;
                case "store": return MbKind.Store;
                case "folder": return MbKind.Folder;
                case "exception": return MbKind.Exception;
                default: return MbKind.Message;
            }
        }

        static string ElementOf(string messageClass)
        {
            if (messageClass == null) return "item";
            if (messageClass.StartsWith("IPM.Contact")) return "contact";
            if (messageClass.StartsWith("IPM.Appointment")) return "appointment";
            if (messageClass.StartsWith("IPM.Note")) return "mail";
            return "item";
        }

        static readonly string[] _structural = { "id", "name", "kind", "owner", "default", "user", "readable", "searchLimit", "start", "end" };

        MbObject Read(XElement e, MbObject parent, string defaultId, Dictionary<string, MbObject> into)
        {
            var o = new MbObject { Kind = KindOf(e.Name.LocalName), Parent = parent, Element = e.Name.LocalName };
            o.Id = (string)e.Attribute("id") ?? defaultId;
            into[o.Id] = o;
            foreach (var a in e.Attributes())
            {
                string n = a.Name.LocalName;
                KeyValuePair<int, string> f;
                if (_byFriendly.TryGetValue(n, out f)) o.Props[f.Key] = Parse(a.Value, f.Value);
                else if (n != "id") o.Attributes[n] = a.Value;
            }
            if (o.Kind == MbKind.Message && !o.Props.ContainsKey(0x001A))
            {
                o.Props[0x001A] = o.Element == "contact" ? "IPM.Contact" : o.Element == "appointment" ? "IPM.Appointment" : "IPM.Note";
            }
            if (o.Element == "appointment")
            {
                // As Outlook does, every appointment carries its recurring flag and busy status (default busy).
                if (!o.Props.ContainsKey(FriendlyId("Recurring"))) o.Props[FriendlyId("Recurring")] = false;
                if (!o.Props.ContainsKey(FriendlyId("BusyStatus"))) o.Props[FriendlyId("BusyStatus")] = 2;
                if (o.Attr("Recurrence") != null) Recur(o);
            }
            if (o.Kind == MbKind.Folder || o.Kind == MbKind.Store || o.Kind == MbKind.AddressBook)
            {
                o.Props[0x3001] = o.Attr("name") ?? "";
            }
            int index = 0;
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName == "prop")
                {
                    ReadProp(c, o);
                    continue;
                }
                string childId = (o.Kind == MbKind.Mailbox ? "" : o.Id + "/") + (c.Name.LocalName == "folder" ? (string)c.Attribute("name") : c.Name.LocalName + index);
                o.Children.Add(Read(c, o, childId, into));
                index++;
            }
            return o;
        }

        static readonly string[] _recurrences = { "daily", "weekly", "monthly", "yearly" };

        /// <summary>
        /// A recurring appointment written plainly: Recurrence="daily|weekly|monthly|yearly", Interval (days,
        /// weeks or months; default 1), Days (weekly: e.g. "Monday,Thursday"; default Start's day), DayOfMonth
        /// (monthly, yearly; default Start's day), RecurrenceStart/RecurrenceEnd (default Start's day / no end);
        /// Start and End are the first occurrence's. From these it gets what Outlook keeps: the recurring flag,
        /// the recurrence type and the recurrence blob (PidLidAppointmentRecur, little-endian).
        /// </summary>
        static void Recur(MbObject o)
        {
            int type = Array.IndexOf(_recurrences, o.Attr("Recurrence").ToLowerInvariant()) + 1;
            DateTime first = ((o.Get(FriendlyId("Start")) as DateTime?) ?? DateTime.UtcNow).ToLocalTime();
            uint interval = uint.Parse(o.Attr("Interval") ?? "1", CultureInfo.InvariantCulture);
            uint days = 0;
            foreach (string d in (o.Attr("Days") ?? first.DayOfWeek.ToString()).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                days |= 1u << (int)(DayOfWeek)Enum.Parse(typeof(DayOfWeek), d, true);
            if (!o.Props.ContainsKey(FriendlyId("RecurrenceStart"))) o.Props[FriendlyId("RecurrenceStart")] = first.Date.ToUniversalTime();
            if (!o.Props.ContainsKey(FriendlyId("RecurrenceEnd"))) o.Props[FriendlyId("RecurrenceEnd")] = new DateTime(4500, 8, 31, 23, 59, 0, DateTimeKind.Utc);
            Func<string, uint> minutes = n => (uint)(((DateTime)o.Get(FriendlyId(n))).ToLocalTime().Date - new DateTime(1601, 1, 1)).TotalMinutes;
            var blob = new MemoryStream();
            var w = new BinaryWriter(blob);
            w.Write((ushort)0x3004); w.Write((ushort)0x3004); // reader and writer version
            w.Write((ushort)(0x2009 + type)); // frequency: 0x200A daily .. 0x200D yearly
            w.Write((ushort)(type == 1 ? 0 : type == 2 ? 1 : 2)); // pattern: by day, by week, by day of month
            w.Write((ushort)0); // Gregorian calendar
            w.Write((uint)(new DateTime(2001, first.Month, 1) - new DateTime(2001, 1, 1)).TotalMinutes); // the month (yearly)
            w.Write(type == 1 ? interval * 1440 : type == 4 ? 12u : interval); // period: minutes (daily), weeks or months
            w.Write(0u); // not sliding
            if (type == 2) w.Write(days);
            if (type > 2) w.Write(o.Attr("DayOfMonth") != null ? uint.Parse(o.Attr("DayOfMonth"), CultureInfo.InvariantCulture) : (uint)first.Day);
            w.Write(0x2023u); w.Write(10u); w.Write(0u); // never ends, occurrence count, week starts on Sunday
            w.Write(0u); w.Write(0u); // no deleted, no modified occurrences
            // These start and end dates are the last fields written. Outlook's appointment
            // recurrence blob goes on after them with a second reader and writer version, the
            // start and end time offsets and the exception list, and none of these appear in this
            // blob.
            w.Write(minutes("RecurrenceStart")); w.Write(minutes("RecurrenceEnd"));
            o.Props[FriendlyId("Recurring")] = type > 0;
            o.Props[FriendlyId("RecurrenceType")] = type;
            o.Props[FriendlyId("RecurrencePattern")] = blob.ToArray();
        }

        // <prop tag="0x3A08001F">..</prop> or <prop set="{guid}" id="0x8501" | name=".." type="0x001F">..</prop>
        static void ReadProp(XElement c, MbObject o)
        {
            string tag = (string)c.Attribute("tag");
            int id, type;
            if (tag != null)
            {
                uint t = uint.Parse(tag.Substring(2), NumberStyles.HexNumber);
                id = (int)(t >> 16);
                type = (int)(t & 0xFFFF);
            }
            else
            {
                Guid set = new Guid((string)c.Attribute("set"));
                string lid = (string)c.Attribute("id");
                id = NamedId(set, lid != null ? (object)int.Parse(lid.Substring(2), NumberStyles.HexNumber) : (string)c.Attribute("name"), true);
                type = int.Parse(((string)c.Attribute("type")).Substring(2), NumberStyles.HexNumber);
            }
            o.Props[id] = Parse(c.Value, KindOfType(type));
        }

        static string KindOfType(int type)
        {
            switch (type)
            {
                case 0x0003: return "i";
                case 0x000B: return "b";
                case 0x0040: return "t";
                case 0x0102: return "x";
                case 0x101F: case 0x101E: return "m";
                default: return "s";
            }
        }

        static int TypeOfValue(object v)
        {
            if (v is int) return 0x0003;
            if (v is bool) return 0x000B;
            if (v is DateTime) return 0x0040;
            if (v is byte[]) return 0x0102;
            if (v is string[]) return 0x101F;
            return 0x001F;
        }

        static object Parse(string text, string kind)
        {
            switch (kind)
            {
                case "i": return int.Parse(text, CultureInfo.InvariantCulture);
                case "b": return bool.Parse(text);
                case "t":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal);
                case "x":
                    byte[] b = new byte[text.Length / 2];
                    for (int i = 0; i < b.Length; i++) b[i] = byte.Parse(text.Substring(2 * i, 2), NumberStyles.HexNumber);
                    return b;
                case "m": return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
                default: return text;
            }
        }

        static string Format(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFZ", CultureInfo.InvariantCulture);
            if (v is byte[]) return string.Concat(((byte[])v).Select(x => x.ToString("X2")));
            if (v is string[]) return string.Join(", ", (string[])v);
            if (v is bool) return (bool)v ? "true" : "false";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        XElement WriteElement(MbObject o)
        {
            var e = new XElement(o.Element);
            if (o.Kind != MbKind.Mailbox) e.Add(new XAttribute("id", o.Id));
            foreach (var a in o.Attributes) e.Add(new XAttribute(a.Key, a.Value));
            var extra = new List<XElement>();
            foreach (var p in o.Props)
            {
                string friendly;
                if ((o.Kind == MbKind.Folder || o.Kind == MbKind.Store || o.Kind == MbKind.AddressBook) && p.Key == 0x3001) continue;
                if (_friendlyById.TryGetValue(p.Key, out friendly))
                {
                    // A recurrence written plainly is written back the same way.
                    if (o.Attr("Recurrence") == null || !(friendly == "Recurring" || friendly == "RecurrenceType" || friendly == "RecurrencePattern"))
                        e.Add(new XAttribute(friendly, Format(p.Value)));
                }
                else if (p.Key < 0x8100) extra.Add(new XElement("prop", new XAttribute("tag", "0x" + ((p.Key << 16) | TypeOfValue(p.Value)).ToString("X8")), Format(p.Value)));
                else
                {
                    KeyValuePair<Guid, object> n;
                    lock (_named) n = _named[p.Key - 0x8100];
                    extra.Add(new XElement("prop", new XAttribute("set", n.Key.ToString()),
                        n.Value is int ? new XAttribute("id", "0x" + ((int)n.Value).ToString("X4")) : new XAttribute("name", n.Value),
                        new XAttribute("type", "0x" + TypeOfValue(p.Value).ToString("X4")), Format(p.Value)));
                }
            }
            e.Add(extra);
            foreach (var c in o.Children) e.Add(WriteElement(c));
            return e;
        }

        static string TempFor(string path)
        {
            return path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        }

        void Write()
        {
            // Replaced in one step, so another process never reads a half-written file.
            string temp = TempFor(Path);
            new XDocument(WriteElement(Root)).Save(temp);
            File.Replace(temp, Path, null);
            _stamp = File.GetLastWriteTimeUtc(Path);
        }
        #endregion
    }
}
