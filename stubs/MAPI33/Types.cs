// Stand-in for the MAPI33 library's plain types: result codes, property tags, flags, entry ids,
// property values, restrictions and notifications (only the members the callers use).
using System;
using System.Linq;
using System.Text;

namespace MAPI33
{
    public enum Error : uint
    {
        Success = 0, OK = 0, SUCCESS = 0, eSuccess = 0, NoError = 0,
        S_ERRORSRETURNED = 0x00040380,
        WARNING_NO_MORE_DATA_AVAILABLE = 0x00040381,
        CallFailed = 0x80004005,
        NoSupport = 0x80040102,
        NotFound = 0x8004010F,
        InvalidEntryId = 0x80040107,
        LogonFailed = 0x80040111,
        TooComplex = 0x80040117,
        InvalidParameter = 0x80070057,
    }

    public enum TagTypes
    {
        Int16 = 0x0002, Int32 = 0x0003, Error = 0x000A, Bool = 0x000B,
        PT_STRING8 = 0x001E, UNICODE = 0x001F, PT_UNICODE = 0x001F, SysTime = 0x0040,
        BINARY = 0x0102, Binary = 0x0102, MV_Int16 = 0x1002, MV_Binary = 0x1102, MV_Unicode = 0x101F,
    }

    public enum Tags : uint
    {
        ENTRYID = 0x0FFF0102, PR_ENTRYID = 0x0FFF0102, PR_STORE_ENTRYID = 0x0FFB0102,
        PR_PARENT_ENTRYID = 0x0E090102, PR_RECORD_KEY = 0x0FF90102,
        PR_LONGTERM_ENTRYID_FROM_TABLE = 0x66700102,
        PR_IPM_SUBTREE_ENTRYID = 0x35E00102, PR_IPM_APPOINTMENT_ENTRYID = 0x36D00102,
        PR_DEFAULT_STORE = 0x3400000B, PR_MDB_PROVIDER = 0x34140102, PR_HOME_MDB = 0x8006001E,
        PR_FREE_BUSY_FOR_LOCAL_SITE_ENTRYID = 0x66840102, PR_RECEIVED_BY_ENTRYID = 0x003F0102,
        PR_DISPLAY_NAME = 0x3001001E, PR_DISPLAY_NAME_A = 0x3001001E, PR_DISPLAY_NAME_W = 0x3001001F,
        PR_ADDRTYPE = 0x3002001E, PR_ADDRTYPE_A = 0x3002001E,
        PR_EMAIL_ADDRESS = 0x3003001E, PR_EMAIL_ADDRESS_W = 0x3003001F,
        PR_SMTP_ADDRESS = 0x39FE001E, PR_SMTP_ADDRESS_W = 0x39FE001F,
        PR_ACCESS = 0x0FF40003, PR_MESSAGE_CLASS = 0x001A001E, PR_SUBJECT = 0x0037001E,
        PR_EXCEPTION_STARTTIME = 0x7FFB0040, PR_EXCEPTION_ENDTIME = 0x7FFC0040,
        PR_GIVEN_NAME_W = 0x3A06001F, PR_SURNAME_W = 0x3A11001F, PR_COMPANY_NAME_W = 0x3A16001F,
        PR_TITLE_W = 0x3A17001F, PR_DISPLAY_TYPE = 0x39000003, PR_ANR = 0x360C001E, PR_ANR_W = 0x360C001F,
        PR_ASSISTANT_TELEPHONE_NUMBER_W = 0x3A2E001F, PR_BUSINESS_TELEPHONE_NUMBER_W = 0x3A08001F,
        PR_BUSINESS2_TELEPHONE_NUMBER_W = 0x3A1B001F, PR_CAR_TELEPHONE_NUMBER_W = 0x3A1E001F,
        PR_COMPANY_MAIN_PHONE_NUMBER_W = 0x3A57001F, PR_HOME_TELEPHONE_NUMBER_W = 0x3A09001F,
        PR_HOME2_TELEPHONE_NUMBER_W = 0x3A2F001F, PR_MOBILE_TELEPHONE_NUMBER_W = 0x3A1C001F,
        PR_OTHER_TELEPHONE_NUMBER_W = 0x3A1F001F, PR_PRIMARY_TELEPHONE_NUMBER_W = 0x3A1A001F,
    }

    /// <summary>Other spellings of <see cref="Tags"/> the callers use.</summary>
    public static class WellKnownTags
    {
        public const Tags PR_ENTRYID = Tags.PR_ENTRYID, PR_STORE_ENTRYID = Tags.PR_STORE_ENTRYID,
            PR_DISPLAY_NAME = Tags.PR_DISPLAY_NAME, PR_DISPLAY_NAME_W = Tags.PR_DISPLAY_NAME_W, PR_ACCESS = Tags.PR_ACCESS,
            PR_GIVEN_NAME_W = Tags.PR_GIVEN_NAME_W, PR_SURNAME_W = Tags.PR_SURNAME_W, PR_COMPANY_NAME_W = Tags.PR_COMPANY_NAME_W,
            PR_TITLE_W = Tags.PR_TITLE_W, PR_LONGTERM_ENTRYID_FROM_TABLE = Tags.PR_LONGTERM_ENTRYID_FROM_TABLE,
            PR_IPM_APPOINTMENT_ENTRYID = Tags.PR_IPM_APPOINTMENT_ENTRYID,
            PR_ASSISTANT_TELEPHONE_NUMBER_W = Tags.PR_ASSISTANT_TELEPHONE_NUMBER_W, PR_BUSINESS_TELEPHONE_NUMBER_W = Tags.PR_BUSINESS_TELEPHONE_NUMBER_W,
            PR_BUSINESS2_TELEPHONE_NUMBER_W = Tags.PR_BUSINESS2_TELEPHONE_NUMBER_W, PR_CAR_TELEPHONE_NUMBER_W = Tags.PR_CAR_TELEPHONE_NUMBER_W,
            PR_COMPANY_MAIN_PHONE_NUMBER_W = Tags.PR_COMPANY_MAIN_PHONE_NUMBER_W, PR_HOME_TELEPHONE_NUMBER_W = Tags.PR_HOME_TELEPHONE_NUMBER_W,
            PR_HOME2_TELEPHONE_NUMBER_W = Tags.PR_HOME2_TELEPHONE_NUMBER_W, PR_MOBILE_TELEPHONE_NUMBER_W = Tags.PR_MOBILE_TELEPHONE_NUMBER_W,
            PR_OTHER_TELEPHONE_NUMBER_W = Tags.PR_OTHER_TELEPHONE_NUMBER_W, PR_PRIMARY_TELEPHONE_NUMBER_W = Tags.PR_PRIMARY_TELEPHONE_NUMBER_W;
    }

    /// <summary>Address book spellings of <see cref="Tags"/>.</summary>
    public static class TagsAB
    {
        public const Tags PR_ENTRYID = Tags.PR_ENTRYID, PR_STORE_ENTRYID = Tags.PR_STORE_ENTRYID,
            PR_DISPLAY_NAME_W = Tags.PR_DISPLAY_NAME_W, PR_GIVEN_NAME_W = Tags.PR_GIVEN_NAME_W, PR_SURNAME_W = Tags.PR_SURNAME_W,
            PR_ADDRTYPE = Tags.PR_ADDRTYPE, PR_EMAIL_ADDRESS_W = Tags.PR_EMAIL_ADDRESS_W, PR_SMTP_ADDRESS_W = Tags.PR_SMTP_ADDRESS_W,
            PR_COMPANY_NAME_W = Tags.PR_COMPANY_NAME_W, PR_TITLE_W = Tags.PR_TITLE_W, PR_DISPLAY_TYPE = Tags.PR_DISPLAY_TYPE, PR_ANR_W = Tags.PR_ANR_W,
            PR_ASSISTANT_TELEPHONE_NUMBER_W = Tags.PR_ASSISTANT_TELEPHONE_NUMBER_W, PR_BUSINESS_TELEPHONE_NUMBER_W = Tags.PR_BUSINESS_TELEPHONE_NUMBER_W,
            PR_BUSINESS2_TELEPHONE_NUMBER_W = Tags.PR_BUSINESS2_TELEPHONE_NUMBER_W, PR_CAR_TELEPHONE_NUMBER_W = Tags.PR_CAR_TELEPHONE_NUMBER_W,
            PR_COMPANY_MAIN_PHONE_NUMBER_W = Tags.PR_COMPANY_MAIN_PHONE_NUMBER_W, PR_HOME_TELEPHONE_NUMBER_W = Tags.PR_HOME_TELEPHONE_NUMBER_W,
            PR_HOME2_TELEPHONE_NUMBER_W = Tags.PR_HOME2_TELEPHONE_NUMBER_W, PR_MOBILE_TELEPHONE_NUMBER_W = Tags.PR_MOBILE_TELEPHONE_NUMBER_W,
            PR_OTHER_TELEPHONE_NUMBER_W = Tags.PR_OTHER_TELEPHONE_NUMBER_W, PR_PRIMARY_TELEPHONE_NUMBER_W = Tags.PR_PRIMARY_TELEPHONE_NUMBER_W;
    }

    public static class WellKnownValues
    {
        [Flags]
        public enum PR_ACCESS { MODIFY = 0x1, READ = 0x2, DELETE = 0x4, CREATE_HIERARCHY = 0x8, CREATE_CONTENTS = 0x10, CREATE_ASSOCIATED = 0x20 }
    }

    // Flag holders.
    public abstract class MAPISession : IUnknown { [Flags] public enum FLAGS { None = 0, NONE = 0, MAPI_DIALOG = 0x8, BestAccess = 0x10, BEST_ACCESS = 0x10, NO_MAIL = 0x8000, EXTENDED = 0x20 } }
    public static class MAPITable
    {
        [Flags] public enum FLAGS { None = 0, NONE = 0, BG_OK = 0x20, TBL_ASYNC = 0x1, SYNC = 0 }
        public enum SEEK { BEGINNING = 0, CURRENT = 1, END = 2 }
    }
    public static class MAPIProp { [Flags] public enum FLAGS : uint { None = 0, NONE = 0, Create = 0x2, Unicode = 0x80000000 } }
    public static class MsgStore { [Flags] public enum FLAGS { None = 0, NONE = 0, MODIFY = 0x1, BestAccess = 0x10 } }
    public static class OpenEntryFlags { public const MsgStore.FLAGS NONE = MsgStore.FLAGS.None; }
    public static class Message { [Flags] public enum FLAGS { None = 0, NONE = 0 } }
    public static class AddrBook { [Flags] public enum FLAGS { None = 0, Unicode = unchecked((int)0x80000000) } }
    public static class ExchangeManageStore { [Flags] public enum FLAGS { None = 0, HOME_LOGON = 0x10 } }

    public class MAPIINIT
    {
        [Flags] public enum FLAGS { None = 0, MultithreadNotifications = 1 }
        public FLAGS Flag;
    }

    public class MAPIERROR
    {
        public string Component, Context, Error, LowLevelError, Version;
        public override string ToString() { return Component + ": " + Error; }
    }

    public class SPropProblem
    {
        public int Index;
        public Tags PropTag;
        public Error Error;
    }

    public struct SortOrder
    {
        public enum TYPE { ASC = 0, ASCENDING = 0, DESC = 1, DESCENDING = 1 }
        public Tags Tag;
        public TYPE Order;
    }

    public class SortOrderSet
    {
        public SortOrder[] Segments;
        public SortOrderSet(int count) { Segments = new SortOrder[count]; }
    }

    public abstract class MAPINAMEID
    {
        public Guid Guid;
        internal abstract object Name { get; }
    }

    public class MAPINAMEIDInt : MAPINAMEID
    {
        public int ID;
        public MAPINAMEIDInt(Guid guid, int id) { Guid = guid; ID = id; }
        internal override object Name { get { return ID; } }
    }

    public class MAPINAMEIDString : MAPINAMEID
    {
        public string String;
        public MAPINAMEIDString(Guid guid, string name) { Guid = guid; String = name; }
        internal override object Name { get { return String; } }
    }

    /// <summary>An entry id: equal when the bytes are equal; ToString gives hex.</summary>
    public class ENTRYID
    {
        internal byte[] Bytes = new byte[0];

        public ENTRYID() { }

        public ENTRYID(byte[] bytes) { Bytes = bytes ?? new byte[0]; }

        public static ENTRYID Create(MapiTypes.Value value) { return new ENTRYID(((MapiTypes.MapiBinary)value).Value); }

        public static ENTRYID Create(byte[] value) { return new ENTRYID(value); }

        public static ENTRYID Create(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return new ENTRYID(b);
        }

        public override bool Equals(object obj) { var o = obj as ENTRYID; return o != null && o.Bytes.SequenceEqual(Bytes); }

        public override int GetHashCode() { int h = 17; foreach (byte b in Bytes) h = h * 31 + b; return h; }

        public override string ToString() { return MapiTypes.MapiBinary.Hex(Bytes); }
    }
}

namespace MAPI33.MapiTypes
{
    public abstract class Value
    {
        public Tags PropTag;
        protected Value(Tags tag) { PropTag = tag; }
        internal abstract object Raw { get; }
    }

    public class MapiBinary : Value
    {
        public byte[] Value;
        public MapiBinary(Tags tag, byte[] value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        internal static string Hex(byte[] b) { var s = new StringBuilder(); foreach (byte x in b) s.Append(x.ToString("X2")); return s.ToString(); }
        public override string ToString() { return Hex(Value); }
    }

    public class MapiBoolean : Value
    {
        public bool Value;
        public MapiBoolean(Tags tag, bool value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        public override string ToString() { return Value.ToString(); }
    }

    public class MapiInt32 : Value
    {
        public int Value;
        public MapiInt32(Tags tag, int value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        public override string ToString() { return Value.ToString(); }
    }

    public class MapiUnicode : Value
    {
        public string Value;
        public MapiUnicode(Tags tag, string value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        public override string ToString() { return Value; }
    }

    public class MapiString : Value
    {
        public string Value;
        public MapiString(Tags tag, string value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        public override string ToString() { return Value; }
    }

    public class MapiSysTime : Value
    {
        public DateTime Value { get; set; }
        public MapiSysTime(Tags tag, DateTime value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value.ToUniversalTime(); } }
        public override string ToString() { return Value.ToString("u"); }
    }

    public class MapiUnicodeArray : Value
    {
        public string[] Value;
        public MapiUnicodeArray(Tags tag, string[] value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
        public override string ToString() { return string.Join(", ", Value); }
    }

    public class MapiInt16Array : Value
    {
        public short[] Value;
        public MapiInt16Array(Tags tag, short[] value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
    }

    public class MapiBinaryArray : Value
    {
        public byte[][] Value;
        public MapiBinaryArray(Tags tag, byte[][] value) : base(tag) { Value = value; }
        internal override object Raw { get { return Value; } }
    }

    /// <summary>A property that could not be read; ToString gives the error name (e.g. "NotFound").</summary>
    public class MapiError : Value
    {
        public Error Value;
        public MapiError(Tags tag, Error value) : base(tag) { Value = value; }
        internal override object Raw { get { return null; } }
        public override string ToString() { return Value.ToString(); }
    }
}

namespace MAPI33.MapiRestrictions
{
    using MAPI33.MapiTypes;

    public abstract class Restriction
    {
        internal abstract bool Matches(Func<Tags, Value> row);

        internal virtual bool UsesAnr { get { return false; } }
    }

    public class And : Restriction
    {
        public Restriction[] Restrictions;
        public And(params Restriction[] restrictions) { Restrictions = restrictions; }
        internal override bool Matches(Func<Tags, Value> row) { return Restrictions.All(r => r.Matches(row)); }
    }

    public class Or : Restriction
    {
        public Restriction[] Restrictions;
        public Or(params Restriction[] restrictions) { Restrictions = restrictions; }
        internal override bool Matches(Func<Tags, Value> row) { return Restrictions.Any(r => r.Matches(row)); }
    }

    public class Not : Restriction
    {
        public Restriction Restriction;
        public Not(Restriction restriction) { Restriction = restriction; }
        internal override bool Matches(Func<Tags, Value> row) { return !Restriction.Matches(row); }
    }

    /// <summary>Compares a property with a value; a missing property never matches. A comparison on
    /// PR_ANR is ambiguous name resolution: any word of the names or addresses starts with the value.</summary>
    public class Compare : Restriction
    {
        public enum TYPES { LT = 0, LE = 1, GT = 2, GE = 3, EQ = 4, NE = 5 }
        public Tags Tag;
        public TYPES Type;
        public Value Value;

        public Compare(Tags tag, TYPES type, Value value) { Tag = tag; Type = type; Value = value; }

        internal override bool Matches(Func<Tags, Value> row)
        {
            if (((uint)Tag >> 16) == ((uint)Tags.PR_ANR >> 16))
            {
                string wanted = Value.Raw as string ?? "";
                foreach (Tags t in new[] { Tags.PR_DISPLAY_NAME_W, Tags.PR_GIVEN_NAME_W, Tags.PR_SURNAME_W, Tags.PR_SMTP_ADDRESS_W, Tags.PR_EMAIL_ADDRESS_W })
                {
                    string s = row(t).Raw as string;
                    if (s != null && s.Split(' ', '.', '@', '/', '=').Any(w => w.StartsWith(wanted, StringComparison.OrdinalIgnoreCase))) return true;
                }
                return false;
            }
            object have = row(Tag).Raw;
            if (have == null) return false;
            int c = CompareRaw(have, Value.Raw);
            switch (Type)
            {
                case TYPES.LT: return c < 0;
                case TYPES.LE: return c <= 0;
                case TYPES.GT: return c > 0;
                case TYPES.GE: return c >= 0;
                case TYPES.EQ: return c == 0;
                default: return c != 0;
            }
        }

        internal override bool UsesAnr { get { return ((uint)Tag >> 16) == ((uint)Tags.PR_ANR >> 16); } }

        internal static int CompareRaw(object a, object b)
        {
            if (a is string || b is string) return string.Compare(a as string, b as string, StringComparison.OrdinalIgnoreCase);
            if (a is byte[] && b is byte[]) return ((byte[])a).SequenceEqual((byte[])b) ? 0 : 1;
            if (a is IComparable && b != null && a.GetType() == b.GetType()) return ((IComparable)a).CompareTo(b);
            return 1;
        }
    }

    /// <summary>Matches a string property by full string, substring or prefix; IGNORECASE or LOOSE
    /// ignore case.</summary>
    public class Content : Restriction
    {
        [Flags]
        public enum TYPES { FULLSTRING = 0, SUBSTRING = 1, PREFIX = 2, IGNORECASE = 0x10000, IGNORENONSPACE = 0x20000, LOOSE = 0x40000 }
        public TYPES Type;
        public Tags Tag;
        public Value Value;

        public Content(TYPES type, Tags tag, Value value) { Type = type; Tag = tag; Value = value; }

        internal override bool Matches(Func<Tags, Value> row)
        {
            string have = row(Tag).Raw as string, wanted = Value.Raw as string;
            if (have == null || wanted == null) return false;
            // IGNORENONSPACE has no effect in this stub, and LOOSE only ignores case; in MAPI both
            // also ignore non-spacing characters such as accents.
            var cmp = (Type & (TYPES.IGNORECASE | TYPES.LOOSE)) != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if ((Type & TYPES.PREFIX) != 0) return have.StartsWith(wanted, cmp);
            if ((Type & TYPES.SUBSTRING) != 0) return have.IndexOf(wanted, cmp) >= 0;
            return string.Equals(have, wanted, cmp);
        }
    }
}

namespace MAPI33.MapiNotifications
{
    using MAPI33.MapiTypes;

    public class NOTIFICATION
    {
        public IMAPIAdviseSink.EventTypes EventType;

        public static class EVENT
        {
            public const IMAPIAdviseSink.EventTypes EVENT_TABLE_MODIFIED = IMAPIAdviseSink.EventTypes.fnevTableModified;
            public const IMAPIAdviseSink.EventTypes EVENT_OBJECT_DELETED = IMAPIAdviseSink.EventTypes.ObjectDeleted;
            public const IMAPIAdviseSink.EventTypes EVENT_OBJECT_MOVED = IMAPIAdviseSink.EventTypes.ObjectMoved;
        }
    }

    public class TableModified : NOTIFICATION
    {
        public enum EventType { TABLE_CHANGED = 1, TABLE_ERROR = 2, TABLE_ROW_ADDED = 3, TABLE_ROW_DELETED = 4, TABLE_ROW_MODIFIED = 5, TABLE_RELOAD = 9 }
        public EventType TableEvent;
        public Value[] Row;

        public TableModified() { base.EventType = IMAPIAdviseSink.EventTypes.fnevTableModified; }
    }

    public class ObjectDeleted : NOTIFICATION
    {
        public ENTRYID EntryID, ParentID;

        public ObjectDeleted() { EventType = IMAPIAdviseSink.EventTypes.ObjectDeleted; }
    }

    public class ObjectMoved : NOTIFICATION
    {
        public ENTRYID EntryID, ParentID, OldID, OldParentID;

        public ObjectMoved() { EventType = IMAPIAdviseSink.EventTypes.ObjectMoved; }
    }
}
