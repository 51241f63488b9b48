// Stand-in for the MAPI33 library's MAPI objects: session, address book, message stores, folders,
// messages, mail users and contents tables, working over the Outlook stand-in's mailbox file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using MAPI33.MapiNotifications;
using MAPI33.MapiRestrictions;
using MAPI33.MapiTypes;
using OutlookStandIn;

namespace MAPI33
{
    /// <summary>
    /// Exposes a mailbox's objects through MAPI-shaped interfaces. MAPI.LogonEx opens the Mailbox
    /// and hands out a session. Each wrapper carries the Mailbox and the MbObject behind it, which
    /// MAPI.Wrap sets when an entry id is opened. Property reads go through MAPI.Get, which maps a
    /// tag's id to a mailbox value and gives a MapiError when that value's type does not fit the
    /// tag's type. Tables build their rows from a source delegate and drop the cached view when the
    /// mailbox reports a change under their container. Advise connections hook handlers onto
    /// Mailbox.Changed until Unadvise unhooks them.
    /// </summary>
    public interface IMAPIAdviseSink
    {
        [Flags]
        enum EventTypes { fnevCriticalError = 0x1, fnevNewMail = 0x2, fnevObjectCreated = 0x4, ObjectDeleted = 0x8, ObjectModified = 0x10, ObjectMoved = 0x20, fnevTableModified = 0x100 }

        Error OnNotify(NOTIFICATION[] Notifications);
    }

    public static class MAPI
    {
        public enum TYPE { NULL = 0, UNKNOWN = 0, STORE = 1, ADDRBOOK = 2, FOLDER = 3, ABCONT = 4, MESSAGE = 5, MAILUSER = 6, MAPI_MAILUSER = 6, ATTACH = 7, DISTLIST = 8 }
        [Flags] public enum FLAGS { None = 0 }

        public static Error Initialize(MAPIINIT init) { return Error.Success; }

        /// <summary>Logs on to the mailbox file the Outlook stand-in's setting names.</summary>
        public static Error LogonEx(IntPtr uiParam, string profile, string password, FLAGS flags, ref IMAPISession session)
        {
            try
            {
                Mailbox box = Mailbox.Open();
                if (box.CurrentUser == null) return Error.LogonFailed;
                session = new IMAPISession { Box = box };
                return Error.Success;
            }
            catch (Exception)
            {
                return Error.LogonFailed;
            }
        }

        internal static TYPE TypeOf(MbObject o)
        {
            switch (o.Kind)
            {
                case MbKind.Store: return TYPE.STORE;
                case MbKind.Folder: return TYPE.FOLDER;
                case MbKind.AddressBook: return TYPE.ABCONT;
                case MbKind.User: return TYPE.MAILUSER;
                default: return TYPE.MESSAGE;
            }
        }

        internal static IUnknown Wrap(Mailbox box, MbObject o)
        {
            IUnknown u;
            switch (o.Kind)
            {
                case MbKind.Store: u = new IMsgStore(); break;
                case MbKind.Folder: u = new IMAPIFolder(); break;
                case MbKind.AddressBook: u = new IABContainer(); break;
                case MbKind.User: u = new IMailUser(); break;
                default: u = new IMessage(); break;
            }
            u.Box = box;
            u.Obj = o;
            return u;
        }

        internal static Error Open(Mailbox box, ENTRYID entry, out TYPE type, out IUnknown unknown)
        {
            MbObject o = entry == null ? null : box.Find(entry.Bytes);
            type = TYPE.NULL;
            unknown = null;
            if (o == null) return Error.NotFound;
            type = TypeOf(o);
            unknown = Wrap(box, o);
            return Error.Success;
        }

        internal static readonly byte[] ProviderUid = { 0x53, 0x74, 0x61, 0x6E, 0x64, 0x49, 0x6E, 0x4D, 0x61, 0x69, 0x6C, 0x62, 0x6F, 0x78, 0x00, 0x01 };

        /// <summary>The value of one property of a mailbox object, as the tag's type asks; a MapiError
        /// when the object lacks it.</summary>
        internal static Value Get(Mailbox box, MbObject o, Tags tag)
        {
            int id = (int)((uint)tag >> 16);
            TagTypes type = (TagTypes)((uint)tag & 0xFFFF);
            object v = null;
            switch (id)
            {
                case 0x0FFF: case 0x6670: case 0x0FF9: v = o.EntryID; break;
                case 0x0FFB: v = o.Store == null ? null : o.Store.EntryID; break;
                case 0x0E09: v = o.Parent == null ? null : o.Parent.EntryID; break;
                case 0x3400: if (o.Kind == MbKind.Store) v = o.Attr("default") == "true"; break;
                case 0x35E0: if (o.Kind == MbKind.Store) v = o.EntryID; break;
                case 0x3414: if (o.Kind == MbKind.Store) v = ProviderUid; break;
                case 0x36D0:
                    MbObject calendar = box.FolderOfKind(o.Store, "calendar");
                    if (calendar != null && (o.Kind == MbKind.Folder || o.Kind == MbKind.Store)) v = calendar.EntryID;
                    break;
                case 0x0FF4:
                    if (o.Kind == MbKind.Folder)
                    {
                        bool own = box.CurrentUser != null && o.Store.Attr("owner") == box.CurrentUser.Id;
                        v = o.Attr("readable") == "false" ? 0 : own ? 0x3F : (int)WellKnownValues.PR_ACCESS.READ;
                    }
                    break;
                case 0x8006:
                    MbObject store = o.Kind == MbKind.User ? box.StoreOf(o) : null;
                    if (store != null) v = "/o=StandIn/ou=Stores/cn=" + store.Id;
                    break;
                case 0x7FFB: case 0x7FFC:
                    if (o.Kind == MbKind.Exception)
                        v = DateTime.Parse(o.Attr(id == 0x7FFB ? "start" : "end"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                    break;
                default:
                    v = o.Get(id);
                    if (v == null && o.Kind == MbKind.User)
                    {
                        if (id == 0x3002) v = "EX";
                        else if (id == 0x3003) v = UserAddress(o);
                        else if (id == 0x3900) v = 0;
                    }
                    break;
            }
            switch (type)
            {
                case TagTypes.PT_STRING8: if (v is string) return new MapiString(tag, (string)v); break;
                case TagTypes.UNICODE: if (v is string) return new MapiUnicode(tag, (string)v); break;
                case TagTypes.Int32: if (v is int) return new MapiInt32(tag, (int)v); break;
                case TagTypes.Bool: if (v is bool) return new MapiBoolean(tag, (bool)v); break;
                case TagTypes.SysTime: if (v is DateTime) return new MapiSysTime(tag, (DateTime)v); break;
                case TagTypes.Binary: if (v is byte[]) return new MapiBinary(tag, (byte[])v); break;
                case TagTypes.MV_Unicode: if (v is string[]) return new MapiUnicodeArray(tag, (string[])v); break;
            }
            return new MapiError((Tags)(((uint)tag & 0xFFFF0000) | (uint)TagTypes.Error), Error.NotFound);
        }

        /// <summary>The Exchange-style address of a user (PR_EMAIL_ADDRESS) when the file gives none.</summary>
        public static string UserAddress(MbObject user)
        {
            return user.GetString("EmailAddress") ?? "/o=StandIn/ou=Users/cn=" + user.Id;
        }
    }

    public class IUnknown : IDisposable
    {
        internal Mailbox Box;
        internal MbObject Obj;

        /// <summary>Releases nothing: the mailbox objects stay valid for every other holder.</summary>
        public void Dispose() { }
    }

    public class IMAPIProp : IUnknown
    {
        public static IMAPIProp FromIUnknown(IUnknown unknown) { return unknown as IMAPIProp; }

        /// <summary>
        /// Here a null tag array throws in Select, and a tag whose type is unspecified gets a
        /// MapiError. MAPI instead answers a null array with all of the object's properties, and an
        /// unspecified type with the property in its stored type. The flags are ignored.
        /// </summary>
        public Error GetProps(Tags[] tags, MAPIProp.FLAGS flags, out Value[] values)
        {
            lock (Box.Sync)
            {
                values = tags.Select(t => MAPI.Get(Box, Obj, t)).ToArray();
            }
            return values.Any(v => v is MapiError) ? Error.S_ERRORSRETURNED : Error.Success;
        }

        /// <summary>Sets properties in memory; SaveChanges stores them. As MAPI does, the problem array is
        /// null when there were no problems.</summary>
        public Error SetProps(Value[] values, out SPropProblem[] problems)
        {
            var list = new List<SPropProblem>();
            lock (Box.Sync)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    object raw = values[i].Raw;
                    if (raw == null) list.Add(new SPropProblem { Index = i, PropTag = values[i].PropTag, Error = Error.InvalidParameter });
                    else Obj.Props[(int)((uint)values[i].PropTag >> 16)] = raw;
                }
            }
            problems = list.Count == 0 ? null : list.ToArray();
            return Error.Success;
        }

        public Error GetIDsFromNames(MAPINAMEID[] names, MAPIProp.FLAGS flags, out Tags[] tags)
        {
            bool create = (flags & MAPIProp.FLAGS.Create) != 0;
            tags = names.Select(n => Mailbox.NamedId(n.Guid, n.Name, create))
                .Select(id => id == 0 ? (Tags)TagTypes.Error : (Tags)((uint)id << 16)).ToArray();
            return tags.Any(t => t == (Tags)TagTypes.Error) ? Error.S_ERRORSRETURNED : Error.Success;
        }

        /// <summary>
        /// Only messages save here. Any other object gets NoSupport, and the flags are ignored. In
        /// MAPI, objects such as folders also accept SaveChanges.
        /// </summary>
        public Error SaveChanges(int flags)
        {
            if (Obj.Kind != MbKind.Message) return Error.NoSupport;
            Box.SaveItem(Obj);
            return Error.Success;
        }

        public Error GetLastError(Error error, out MAPIERROR mapiError)
        {
            mapiError = new MAPIERROR { Component = "MAPI33 stand-in", Context = Obj == null ? "" : Obj.Id, Error = error.ToString(), LowLevelError = "", Version = "1" };
            return Error.Success;
        }
    }

    public abstract class MAPIContainer : IMAPIProp
    {
        [Flags] public enum FLAGS { None = 0, NONE = 0, MODIFY = 0x1, BestAccess = 0x10 }

        public Error GetContentsTable(FLAGS flags, out IMAPITable table)
        {
            MbObject container = Obj;
            int limit;
            int.TryParse(container.Attr("searchLimit"), out limit);
            table = new IMAPITable(Box, () => container.Children.Where(c => c.Kind == MbKind.Message || c.Kind == MbKind.User).ToList(), container, limit);
            return Error.Success;
        }
    }

    public abstract class IMAPIContainer : MAPIContainer
    {
    }

    public class IMAPIFolder : IMAPIContainer
    {
        public static readonly Guid IID = new Guid("0002030C-0000-0000-C000-000000000046");

        public static IMAPIFolder FromIUnknown(IUnknown unknown) { return unknown as IMAPIFolder; }

        public Error OpenEntry(ENTRYID entry, Guid iid, FLAGS flags, ref MAPI.TYPE type, ref IUnknown unknown)
        {
            return MAPI.Open(Box, entry, out type, out unknown);
        }
    }

    public class IABContainer : IMAPIContainer
    {
        public static IABContainer FromIUnknown(IUnknown unknown) { return unknown as IABContainer; }

        public Error OpenEntry(ENTRYID entry, Guid iid, FLAGS flags, out MAPI.TYPE type, out IUnknown unknown)
        {
            return MAPI.Open(Box, entry, out type, out unknown);
        }
    }

    public class IMailUser : IMAPIProp
    {
        public static IMailUser FromIUnknown(IUnknown unknown) { return unknown as IMailUser; }
    }

    public class IMessage : IMAPIProp
    {
        public static readonly Guid IID = new Guid("00020307-0000-0000-C000-000000000046");

        public static IMessage FromIUnknown(IUnknown unknown) { return unknown as IMessage; }

        /// <summary>The object behind a pointer from Marshal.GetIUnknownForObject(item.MAPIOBJECT).</summary>
        public static explicit operator IMessage(IntPtr unknown) { return (IMessage)Marshal.GetObjectForIUnknown(unknown); }

        /// <summary>The exceptions of a recurring appointment, one row each (PR_EXCEPTION_STARTTIME/ENDTIME).</summary>
        public Error GetAttachmentTable(Message.FLAGS flags, ref IMAPITable table)
        {
            MbObject item = Obj;
            table = new IMAPITable(Box, () => item.Children.Where(c => c.Kind == MbKind.Exception).ToList(), item, 0);
            return Error.Success;
        }
    }

    public class IMsgStore : IMAPIProp
    {
        [Flags] public enum FLAGS { None = 0, NONE = 0 }

        public static readonly Guid IID = new Guid("00020306-0000-0000-C000-000000000046");

        readonly Advises _advises = new Advises();

        public Error OpenEntry(ENTRYID entry, Guid iid, MsgStore.FLAGS flags, out MAPI.TYPE type, out IUnknown unknown)
        {
            Error e = MAPI.Open(Box, entry, out type, out unknown);
            if (e == Error.Success && unknown.Obj.Store != Obj) { type = MAPI.TYPE.NULL; unknown = null; return Error.InvalidEntryId; }
            return e;
        }

        public Error OpenEntry(ENTRYID entry, Guid iid, FLAGS flags, ref MAPI.TYPE type, ref IUnknown unknown)
        {
            return OpenEntry(entry, iid, MsgStore.FLAGS.None, out type, out unknown);
        }

        /// <summary>The inbox receives every message class.</summary>
        public Error GetReceiveFolder(string messageClass, FLAGS flags, out ENTRYID entry, out string explicitClass)
        {
            // Every message class resolves to the inbox here, and the class is echoed back as the
            // explicit class. MAPI reports the class the receive folder was actually registered
            // for, which can be shorter than the one asked for.
            MbObject inbox = Box.FolderOfKind(Obj, "inbox");
            entry = inbox == null ? null : new ENTRYID(inbox.EntryID);
            explicitClass = messageClass ?? "";
            return inbox == null ? Error.NotFound : Error.Success;
        }

        /// <summary>Reports deletions (and moves) of items in this store.</summary>
        public Error Advise(ENTRYID entry, IMAPIAdviseSink.EventTypes events, IMAPIAdviseSink sink, out uint connection)
        {
            MbObject store = Obj;
            Action<MbChange> handler = change =>
            {
                if (change.Kind != MbChangeKind.Deleted || change.Parent == null || change.Parent.Store != store) return;
                // Only deletions are ever reported here, however many event types the mask names.
                // A MAPI store advise also sends the new-mail, created, modified and moved events
                // the mask asks for.
                if ((events & IMAPIAdviseSink.EventTypes.ObjectDeleted) == 0) return;
                sink.OnNotify(new NOTIFICATION[] { new ObjectDeleted {
                    EntryID = new ENTRYID(change.Object.EntryID), ParentID = new ENTRYID(change.Parent.EntryID) } });
            };
            return _advises.Add(Box, handler, out connection);
        }

        public Error Unadvise(uint connection)
        {
            return _advises.Remove(Box, connection);
        }

        public Error StoreLogoff(out MsgStore.FLAGS flags)
        {
            flags = MsgStore.FLAGS.None;
            return Error.Success;
        }
    }

    public class IExchangeManageStore : IUnknown
    {
        public static IExchangeManageStore FromIMsgStore(IMsgStore store)
        {
            return new IExchangeManageStore { Box = store.Box, Obj = store.Obj };
        }

        /// <summary>The entry id of the store of the user whose address is mailboxDN.</summary>
        public Error CreateStoreEntryID(string storeDN, string mailboxDN, ExchangeManageStore.FLAGS flags, ref ENTRYID entry)
        {
            MbObject user = Box.All(MbKind.User).FirstOrDefault(u => string.Equals(MAPI.UserAddress(u), mailboxDN, StringComparison.OrdinalIgnoreCase));
            MbObject store = user == null ? null : Box.StoreOf(user);
            if (store == null) return Error.NotFound;
            entry = new ENTRYID(store.EntryID);
            return Error.Success;
        }
    }

    public class IAddrBook : IMAPIProp
    {
        public static readonly Tags PR_CONTAB_FOLDER_ENTRYID = (Tags)0x66100102;

        /// <summary>The global address list, then one row per contact folder of every store owned by the
        /// current user (PR_ENTRYID, PR_DISPLAY_NAME_W, the folder's entry id and PR_STORE_ENTRYID).</summary>
        public Error GetSearchPath(AddrBook.FLAGS flags, out Value[,] rows)
        {
            var list = new List<Value[]>();
            lock (Box.Sync)
            {
                MbObject gal = Box.AddressBook;
                if (gal != null)
                {
                    list.Add(new Value[] { new MapiBinary(Tags.PR_ENTRYID, gal.EntryID), new MapiUnicode(Tags.PR_DISPLAY_NAME_W, gal.Attr("name") ?? ""),
                        Missing(Tags.PR_STORE_ENTRYID), Missing(PR_CONTAB_FOLDER_ENTRYID) });
                }
                foreach (MbObject store in Box.Stores.Where(s => Box.CurrentUser != null && s.Attr("owner") == Box.CurrentUser.Id))
                {
                    foreach (MbObject folder in store.Children.Where(f => f.Kind == MbKind.Folder && f.Attr("kind") == "contacts"))
                    {
                        list.Add(new Value[] { new MapiBinary(Tags.PR_ENTRYID, Mailbox.IdToEntry("ab:" + folder.Id)), new MapiUnicode(Tags.PR_DISPLAY_NAME_W, folder.Attr("name") ?? ""),
                            new MapiBinary(Tags.PR_STORE_ENTRYID, store.EntryID), new MapiBinary(PR_CONTAB_FOLDER_ENTRYID, folder.EntryID) });
                    }
                }
            }
            rows = new Value[list.Count, 4];
            for (int r = 0; r < list.Count; r++) for (int c = 0; c < 4; c++) rows[r, c] = list[r][c];
            return Error.Success;
        }

        public Error OpenEntry(ENTRYID entry, Guid iid, MAPIContainer.FLAGS flags, out MAPI.TYPE type, out IUnknown unknown)
        {
            return MAPI.Open(Box, entry, out type, out unknown);
        }

        /// <summary>A column the row lacks: as in MAPI, its tag carries the error type.</summary>
        static MapiError Missing(Tags tag) { return new MapiError((Tags)(((uint)tag & 0xFFFF0000) | (uint)TagTypes.Error), Error.NotFound); }
    }

    public class IMAPISession : MAPISession
    {
        /// <summary>The session behind a pointer from Marshal.GetIUnknownForObject(namespace.MAPIOBJECT).</summary>
        public static explicit operator IMAPISession(IntPtr unknown) { return (IMAPISession)Marshal.GetObjectForIUnknown(unknown); }

        public Error OpenAddressBook(IntPtr uiParam, Guid iid, MAPISession.FLAGS flags, ref IAddrBook addressBook)
        {
            addressBook = new IAddrBook { Box = Box, Obj = Box.AddressBook };
            return Error.Success;
        }

        public Error GetMsgStoresTable(MAPISession.FLAGS flags, out IMAPITable table)
        {
            Mailbox box = Box;
            table = new IMAPITable(box, () => box.Stores.ToList(), box.Root, 0);
            return Error.Success;
        }

        public Error OpenMsgStore(IntPtr uiParam, ENTRYID entry, Guid iid, MAPISession.FLAGS flags, out IMsgStore store)
        {
            MAPI.TYPE type;
            IUnknown unknown;
            Error e = MAPI.Open(Box, entry, out type, out unknown);
            store = unknown as IMsgStore;
            return e != Error.Success ? e : store == null ? Error.InvalidEntryId : Error.Success;
        }

        public Error OpenEntry(ENTRYID entry, Guid iid, MAPISession.FLAGS flags, ref MAPI.TYPE type, ref IUnknown unknown)
        {
            return MAPI.Open(Box, entry, out type, out unknown);
        }

        public Error QueryIdentity(out ENTRYID entry)
        {
            MbObject user = Box.CurrentUser;
            entry = user == null ? null : new ENTRYID(user.EntryID);
            return user == null ? Error.NotFound : Error.Success;
        }

        public Error CompareEntryIDs(ENTRYID a, ENTRYID b, ref bool equal)
        {
            equal = Mailbox.EntryToId(a.Bytes) == Mailbox.EntryToId(b.Bytes);
            return Error.Success;
        }

        public Error GetLastError(Error error, out MAPIERROR mapiError)
        {
            mapiError = new MAPIERROR { Component = "MAPI33 stand-in", Context = Box.Path, Error = error.ToString(), LowLevelError = "", Version = "1" };
            return Error.Success;
        }

        public Error Logoff(IntPtr uiParam, MAPISession.FLAGS flags) { return Error.Success; }
    }

    /// <summary>A contents table over mailbox objects: columns, sort, restriction, cursor, notifications.
    /// A restriction matching more rows than the container's searchLimit is refused as too complex.</summary>
    public class IMAPITable : IUnknown
    {
        readonly Func<List<MbObject>> _source;
        readonly int _limit;
        Tags[] _columns = { Tags.PR_ENTRYID };
        SortOrderSet _sort;
        Restriction _restriction;
        List<MbObject> _view;
        int _position;
        readonly Advises _advises = new Advises();

        internal IMAPITable(Mailbox box, Func<List<MbObject>> source, MbObject container, int limit)
        {
            Box = box;
            Obj = container;
            _source = source;
            _limit = limit;
            Box.Changed += c => { if (c.Parent == Obj) lock (Box.Sync) _view = null; };
        }

        List<MbObject> View
        {
            get
            {
                if (_view == null) _view = Compute(_restriction);
                return _view;
            }
        }

        List<MbObject> Compute(Restriction restriction)
        {
            IEnumerable<MbObject> rows = _source();
            if (restriction != null) rows = rows.Where(o => restriction.Matches(t => MAPI.Get(Box, o, t)));
            // Only the first sort segment orders the rows here, and later segments are ignored.
            // MAPI sorts by each segment in turn to break ties.
            if (_sort != null && _sort.Segments.Length > 0)
            {
                SortOrder s = _sort.Segments[0];
                var cmp = Comparer<MbObject>.Create((a, b) =>
                {
                    object x = MAPI.Get(Box, a, s.Tag).Raw, y = MAPI.Get(Box, b, s.Tag).Raw;
                    int c = x == null ? (y == null ? 0 : 1) : y == null ? -1 : Compare.CompareRaw(x, y);
                    return s.Order == SortOrder.TYPE.DESC ? -c : c;
                });
                rows = rows.OrderBy(o => o, cmp);
            }
            return rows.ToList();
        }

        public Error SetColumns(Tags[] columns, MAPITable.FLAGS flags)
        {
            _columns = columns;
            return Error.Success;
        }

        public Error SortTable(SortOrderSet sort, MAPITable.FLAGS flags)
        {
            lock (Box.Sync)
            {
                _sort = sort;
                _view = null;
                _position = 0;
            }
            return Error.Success;
        }

        public Error Restrict(Restriction restriction, MAPITable.FLAGS flags)
        {
            lock (Box.Sync)
            {
                List<MbObject> rows = Compute(restriction);
                if (restriction != null && _limit > 0 && rows.Count > _limit) return Error.TooComplex;
                _restriction = restriction;
                _view = rows;
                _position = 0;
            }
            return Error.Success;
        }

        public Error GetRowCount(ref int count)
        {
            lock (Box.Sync) count = View.Count;
            return Error.Success;
        }

        public Error SeekRow(MAPITable.SEEK origin, int rows, ref int sought)
        {
            lock (Box.Sync)
            {
                int start = origin == MAPITable.SEEK.BEGINNING ? 0 : origin == MAPITable.SEEK.END ? View.Count : _position;
                int target = Math.Max(0, Math.Min(View.Count, start + rows));
                sought = target - start;
                _position = target;
            }
            return Error.Success;
        }

        /// <summary>Moves the cursor to the first row from the bookmark (0: beginning) that matches.</summary>
        public Error FindRow(Restriction restriction, int bookmark, MAPITable.FLAGS flags)
        {
            lock (Box.Sync)
            {
                // Any nonzero bookmark counts as the current position here, and the flags are
                // ignored. So a search always runs forward. In MAPI, the end bookmark starts at
                // the last row, and DIR_BACKWARD searches toward the beginning.
                int from = bookmark == 0 ? 0 : _position;
                for (int i = from; i < View.Count; i++)
                {
                    MbObject o = View[i];
                    if (restriction.Matches(t => MAPI.Get(Box, o, t)))
                    {
                        _position = i;
                        return Error.Success;
                    }
                }
            }
            return Error.NotFound;
        }

        public Error QueryRows(int count, MAPITable.FLAGS flags, out Value[,] rows)
        {
            lock (Box.Sync)
            {
                _position = Math.Min(_position, View.Count);
                int n = Math.Max(0, Math.Min(count, View.Count - _position));
                rows = new Value[n, _columns.Length];
                for (int r = 0; r < n; r++)
                {
                    for (int c = 0; c < _columns.Length; c++) rows[r, c] = MAPI.Get(Box, View[_position + r], _columns[c]);
                }
                // The cursor always moves past the returned rows here, because the flags are
                // ignored. In MAPI, TBL_NOADVANCE leaves the cursor where it was.
                _position += n;
            }
            return Error.Success;
        }

        /// <summary>Reports added, changed and deleted rows of the table's container.</summary>
        public Error Advise(IMAPIAdviseSink.EventTypes events, IMAPIAdviseSink sink, out uint connection)
        {
            Action<MbChange> handler = change =>
            {
                if (change.Parent != Obj || (events & IMAPIAdviseSink.EventTypes.fnevTableModified) == 0) return;
                Value[] row;
                lock (Box.Sync) row = _columns.Select(t => MAPI.Get(Box, change.Object, t)).ToArray();
                sink.OnNotify(new NOTIFICATION[] { new TableModified { Row = row,
                    TableEvent = change.Kind == MbChangeKind.Added ? TableModified.EventType.TABLE_ROW_ADDED
                        : change.Kind == MbChangeKind.Deleted ? TableModified.EventType.TABLE_ROW_DELETED : TableModified.EventType.TABLE_ROW_MODIFIED } });
            };
            return _advises.Add(Box, handler, out connection);
        }

        public Error Unadvise(uint connection)
        {
            return _advises.Remove(Box, connection);
        }
    }

    /// <summary>The notifications an object has advised, by connection number, each a handler of the mailbox's changes.</summary>
    sealed class Advises
    {
        readonly Dictionary<uint, Action<MbChange>> _handlers = new Dictionary<uint, Action<MbChange>>();
        static int _nextConnection;

        public Error Add(Mailbox box, Action<MbChange> handler, out uint connection)
        {
            lock (_handlers)
            {
                connection = (uint)System.Threading.Interlocked.Increment(ref _nextConnection);
                _handlers[connection] = handler;
            }
            box.Changed += handler;
            return Error.Success;
        }

        public Error Remove(Mailbox box, uint connection)
        {
            Action<MbChange> handler;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(connection, out handler)) return Error.NotFound;
                _handlers.Remove(connection);
            }
            box.Changed -= handler;
            return Error.Success;
        }
    }
}
