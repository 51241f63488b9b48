using System;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public abstract class SimpleContactEntry : ContactEntryBase, ISimpleContactEntry
    {
        private string _Field;
        ///<summary>The value for this line</summary>
        [XmlIgnore]
        public virtual string Field
        {
            get
            {
                return _Field;
            }
            protected set
            {
                if (value != _Field)
                {
                    _Field = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Equality comparison is used for data sets driving UI that will only
        /// update if this returns false. Each entry contains an instance of the
        /// Type property that is of a dervied type to ContactEntryBase -- this means
        /// that entries that should be regarded as the same, need to return true
        /// even if their most derived types are not the same
        /// </summary>
        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            // Compares only Field, so two entries of different derived types with the same value
            // count as identical here.
            return AContactEntry is SimpleContactEntry && ((SimpleContactEntry)AContactEntry).Field == this.Field;
        }

        protected override int GetContactEntryDetailsHash()
        {
            return (Field ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            try
            {
                return GetType().Name + "(\"" + Field + "\")";
            }
            catch
            {
                return GetType().Name + "(exception)";
            }
        }

        public override bool ContainsSubstring(string ASearchString)
        {
            // The comparison ignores case; an entry with no value matches nothing, and a null
            // search string throws.
            return Field != null && Field.ToLower().Contains(ASearchString.ToLower());
        }

        public SimpleContactEntry(IUnassociatedContact AContact)
            : base(AContact)
        { }

        /// <summary>
        /// Field is set before Constructor so the value is in place when the entry is added to the
        /// contact, and the Changed event has no subscribers yet at that point.
        /// </summary>
        public SimpleContactEntry(IUnassociatedContact AContact, string AFieldValue)
        {
            Field = AFieldValue;
            Constructor(AContact);
        }

        public SimpleContactEntry()
        { }
    }
}
