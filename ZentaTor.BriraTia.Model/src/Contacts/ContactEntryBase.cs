/*
 * Contact entries share this abstract base, which supplies equality, change notification, visitor
 * dispatch and the link to an owning contact. Equals and GetHashCode pass to the subclass through
 * IsIdenticalTo and GetContactEntryDetailsHash, so each subclass decides which of its values make
 * two entries equal. Changed is raised through OnChanged, which stays silent while
 * SuppressChangeNotifications is set. Derived constructors that must set their own state first
 * skip the base constructor and call Constructor themselves afterwards, so that state exists
 * before the entry is added to its parent.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Model.Contacts
{
    // Needed to serialise the ContactEntry out and back again...
    [XmlInclude(typeof(PhoneNumberContactEntry))]
    [XmlInclude(typeof(EmailContactEntry))]
    public abstract class ContactEntryBase : IContactEntry, IAcceptsContactEntryVisitor, IEqualityComparer
    {
        private IUnassociatedContact _ParentContact;
        public IUnassociatedContact ParentContact
        {
            get
            {
                return _ParentContact;
            }
        }

        public override int GetHashCode()
        {
            return GetContactEntryDetailsHash();
        }

        public override bool Equals(object obj)
        {
            // Both entries must have the same runtime type before IsIdenticalTo runs, so the cast
            // cannot fail and a base-class entry never equals a derived-class entry.
            return obj != null && GetType() == obj.GetType() && IsIdenticalTo((ContactEntryBase)obj);
        }

        bool IEqualityComparer.Equals(object x, object y)
        {
            if (x is ContactEntryBase)
            {
                // Non-entry values fall back to reference equality, so two separate boxed values
                // that are equal still compare unequal.
                return ((ContactEntryBase)x).Equals(y);
            }
            else
            {
                return x == y;
            }
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            // This comparer rejects null with an ArgumentException instead of returning a hash for
            // it.
            if (obj == null) throw new ArgumentException();
            return obj.GetHashCode();
        }

        protected abstract bool IsIdenticalTo(ContactEntryBase AContactEntry);

        protected abstract int GetContactEntryDetailsHash();

        ///<summary>The loc ID used for the entry's title</summary>
        public abstract string EntryTitle_LocalizationID { get; }

        ///<summary>The loc ID used for the entry's description</summary>
        public abstract string EntryDescription_LocalizationID { get; }

        void IAcceptsContactEntryVisitor.AcceptVisitor(IContactEntryVisitor AVisitor)
        {
            AcceptVisitor(AVisitor);
        }
        protected abstract void AcceptVisitor(IContactEntryVisitor AVisitor);

        public event EventHandler Changed;

        public abstract bool ContainsSubstring(string ASearchString);

        protected bool SuppressChangeNotifications
        {
            get { return _SuppressChangeNotifications; }
            set { _SuppressChangeNotifications = value; }
        }
        bool _SuppressChangeNotifications;

        protected void OnChanged()
        {
            if (Changed != null && !SuppressChangeNotifications)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        internal virtual void SetContact(IUnassociatedContact AContact)
        {
            if (AContact != _ParentContact)
            {
                _ParentContact = AContact;
            }
        }

        /// <summary>
        /// Records the parent and, only when the parent implements IEntryParentContact, adds this
        /// entry to it; overrides that need extra setup before that happens do it before calling
        /// this base version.
        /// </summary>
        protected virtual void Constructor(IUnassociatedContact AContact)
        {
            _ParentContact = AContact;
            if (AContact is IEntryParentContact)
            {
                ((IEntryParentContact)AContact).AddEntry(this);
            }
        }

        public ContactEntryBase(IUnassociatedContact AContact)
        {
            // This call is virtual, so a derived override runs before the derived constructor's
            // own body.
            Constructor(AContact);
        }

        public ContactEntryBase() { }
    }
}
