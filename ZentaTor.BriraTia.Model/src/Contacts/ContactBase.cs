// Base of all contact objects (at least all those managed by a contact provider)

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using ZentaTor.BriraTia.Utils.Collections;
using System.Runtime.CompilerServices;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Represents the "mostly-abstract" concept of a contact. This is used for both concrete
    /// providers' contacts and all automatically merged/amalgamated contacts. Although it is logically an abstract
    /// class it is always instantiated as an AmalgamatedContact. Concrete contacts *always* have an
    /// AmalgamatedContact constituent, so all functionality of concrete contacts is provided by the
    /// amalgamated contact's base.
    /// </summary>
    public abstract class ContactBase : IContact, IContactManagement, IComparable, IEqualityComparer
    {

        #region Epilogue

        private Name _Name;
        private string _UniqueIdentifier;
        
        private IContactProvider _ContactProvider;
        
        private ContactProviderType _ContactProviderClass;
        
        private MonitorableList<IUnassociatedContact> _Contacts;

        private bool _Marked;
        private int _PrimeSortIndex;

        private string _PreviousSortKey;

        /// <summary>
        /// Call this whenever the IContactManagement sortkey *might* have changed; if it has
        /// changed it fires the SortKeyChanged event
        /// </summary>
        protected void SortkeyMayHaveChanged()
        {
            // The previous key is stored so that SortKeyChanged fires only when the text of the
            // key really changes.
            string sortkey = ((IContactManagement)this).SortKey;

            if (_PreviousSortKey != sortkey)
            {
                _PreviousSortKey = sortkey;
                OnSortKeyChanged();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Call when inherited classes internally change their state; subscribes to events as
        /// required, calls OnChanged event if required
        /// </summary>
        protected virtual void Handle_SomethingChanged(object sender, EventArgs e)
        {
            // For add and remove notifications of the subcontact list, handlers are hooked on or
            // off the item, so a removed contact stops driving this one.
            if (sender == _Contacts)
            {
                // Subcontacts added or removed

                ZentaTor.BriraTia.Utils.EventArgs.ListEventArgs<IUnassociatedContact> args =
                    e as ZentaTor.BriraTia.Utils.EventArgs.ListEventArgs<IUnassociatedContact>;
                if (args != null && args.Item != null)
                {
                    switch (args.Operation)
                    {
                        case ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Added:
                            args.Item.Changed += Handle_SomethingChanged;
                            args.Item.ProviderFunctions.SortKeyChanged += Handle_SomethingChanged;
                            break;
                        case ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Removed:
                            args.Item.Changed -= Handle_SomethingChanged;
                            args.Item.ProviderFunctions.SortKeyChanged -= Handle_SomethingChanged;
                            break;
                    }
                    // Adding or removing a subcontact can change the display name an amalgamated
                    // contact uses, so the sort key is checked again.
                    SortkeyMayHaveChanged();
                }
            }
            else if (sender is IName || sender is IUnassociatedContact)
            {
                // Subcontact (name or contact) changed
                SortkeyMayHaveChanged();
            }

            // Changed is raised for every notification, including ones from senders the branches
            // above do not recognise.
            OnChanged();
        }

        /// <summary>
        /// Compares the list of contacts.
        /// </summary>
        protected bool CompareContactList(IEnumerable<IUnassociatedContact> AContactList)
        {
            // Checks for equality as a multiset: every matched item is taken out of the copy, so
            // duplicates must match in number and the two lists must be the same length. Order
            // does not matter.
            List<IUnassociatedContact> contactsA = new List<IUnassociatedContact>(_Contacts);

            foreach (IUnassociatedContact contact in AContactList)
            {
                int index = contactsA.FindIndex((IUnassociatedContact compareContact)=> compareContact.Equals(contact));
                if (index >= 0)
                {
                    contactsA.RemoveAt(index);
                }
                else
                {
                    return false;
                }
            }
            
            return contactsA.Count == 0;
        }

       
        #endregion

        #region Utilities

        /// <summary>
        /// Returns the first subcontact whose type can be assigned to the given type, or null when
        /// none matches.
        /// </summary>
        public IUnassociatedContact GetContactByType(Type ADesiredClassOrInterface)
        {
            foreach (IUnassociatedContact contact in _Contacts)
            {
                if (ADesiredClassOrInterface.IsAssignableFrom(contact.GetType()))
                {
                    return contact;
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive match on alias, first name and surname, then on each subcontact in
        /// turn. Null in any name part throws.
        /// </summary>
        public virtual bool ContainsSubstring(string ASearchString)
        {
            string searchString = ASearchString.ToLower();

            if (this.Name.Alias.ToLower().Contains(searchString))
            {
                return true;
            }
            if (this.Name.FirstName.ToLower().Contains(searchString))
            {
                return true;
            }
            if (this.Name.Surname.ToLower().Contains(searchString))
            {
                return true;
            }
            foreach (IContact contact in this.Contacts)
            {
                if (contact.ContainsSubstring(ASearchString))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region IContact Members

        [XmlElement]
        public virtual Name Name
        {
            get { return _Name; }
            // The name is copied into the existing instance rather than replaced, so the Changed
            // subscription made in the constructor stays attached.
            set { _Name.AssignFrom(value); }
        }

        /// <summary>
        /// Gets or sets the index of the prime entry of this contact - -1 if this contact not
        /// considered as the prime entry to search for.
        /// </summary>
        /// <value>the prime sort index - -1 if this object should not be considered as the prime
        /// entry for sorting purposes.</value>
        [XmlIgnore]
        public int PrimeSortIndex
        {
            get { return _PrimeSortIndex; }
            set
            {
                // Storing the new key before raising the event means the next
                // SortkeyMayHaveChanged will not report this same change a second time.
                if (value != _PrimeSortIndex)
                {
                    _PrimeSortIndex = value;

                    _PreviousSortKey = ((IContact)this).ProviderFunctions.SortKey;

                    OnSortKeyChanged();
                }
            }
        }

        [XmlIgnore]
        public MonitorableList<IUnassociatedContact> Contacts
        {
            get { return _Contacts; }
        }

        [XmlAttribute]
        public string UniqueIdentifier
        {
            get { return _UniqueIdentifier; }
            set
            {
                // Once the identifier is non-empty it can only be set again to the same value;
                // setting it from empty to a value is allowed.
                if (_UniqueIdentifier != value && !String.IsNullOrEmpty(_UniqueIdentifier))
                {
                    throw new Error.PhoneStarModelException("C9874");
                }

                _UniqueIdentifier = value;
            }
        }

        [XmlIgnore]
        public IContactProvider ContactProvider
        {
            get { return _ContactProvider; }
            set
            {
                _ContactProvider = value;
                // A provider fixes the provider class; clearing the provider to null keeps the
                // last class.
                if (_ContactProvider != null)
                {
                    _ContactProviderClass = _ContactProvider.Type;
                }
            }
        }

        /// <summary>
        /// Serializing this is optional, ContactProvider should be used instead, where appropriate
        /// </summary>
        [XmlAttribute("Provider")]
        public ContactProviderType ContactProviderClass
        {
            get { return _ContactProviderClass; }
            set
            {
                // While a provider is set, the class can only be "set" to its current value.
                if (_ContactProvider == null)
                {
                    _ContactProviderClass = value;
                }
                else if (value != _ContactProviderClass)
                {
                    throw new Error.PhoneStarModelException("Attempt to set ContactProviderClass on class that already has a contact provider");
                }
            }
        }

        #endregion

        #region IContactManagement Members

        bool IContactManagement.Marked
        {
            get
            {
                return _Marked;
            }
            set
            {
                _Marked = value;
            }
        }

        ContactBase IContactManagement.SerializationObject
        {
            get { return this; }
        }

        /// <summary>
        /// Subclasses override this prefix, which sets where contacts with no prime index fall in
        /// the sort order.
        /// </summary>
        virtual public string NonPrimeSortKeyPrefix() { return "n_"; }

        /// <summary>
        /// Sort key which is used for sorting contacts alphabetcially.
        /// </summary>
        string IContactManagement.SortKey
        {
            get
            {
                IName name = ((IContact)this).Name;
                string sortKey;
                // Sorting is done in the format "PrimeSortIndex_DisplayName_UniqueContactIdentifier"
                // Sort keys can combine *multiple* PrimeSortIndex entries to make them stick together
                // in advanced sorted orders
                StringBuilder sortKeysb =
                    new StringBuilder((13 + name.DisplayName.Length + 32)); // 11 is enough - an integer is 10digits + sign.
                // Contacts with no prime index start with the prefix, while prime ones start with
                // their index. Both then follow the pattern DisplayName_id.
                if (PrimeSortIndex < 0)
                {
                    sortKeysb.Append(NonPrimeSortKeyPrefix());
                    sortKeysb.Append(name.DisplayName);
                    sortKeysb.Append("_");

                    // Identifiers longer than 38 characters are replaced by 32 hex digits of MD5.
                    // For example, a 50-character id adds 32 characters instead of 50. MD5 is used
                    // here only to shorten the key.
                    if (UniqueIdentifier.Length > 38)
                    {
                        // The length of a guid (1f3839ec-2b25-425d-a220-00b5ffa03384)
                        // to conserve space, if our unique ID (Key) is too long, hash it, and use the hash
                        byte[] data = System.Security.Cryptography.MD5.Create().ComputeHash(
                            System.Text.Encoding.Default.GetBytes(UniqueIdentifier));
                        for (int i = 0; i < data.Length; i++)
                            sortKeysb.Append(data[i].ToString("x2"));
                    }
                    else
                        sortKeysb.Append(UniqueIdentifier);
                    sortKey = sortKeysb.ToString();
                }
                else
                {
                    sortKeysb.Append(PrimeSortIndex.ToString());
                    sortKeysb.Append("_");
                    sortKeysb.Append(name.DisplayName);
                    sortKeysb.Append("_");
                    if (UniqueIdentifier.Length > 38)
                    {
                        // The length of a guid (1f3839ec-2b25-425d-a220-00b5ffa03384)
                        // to conserve space, if our unique ID (Key) is too long, hash it, and use the hash
                        byte[] data = System.Security.Cryptography.MD5.Create().ComputeHash(
                            System.Text.Encoding.Default.GetBytes(UniqueIdentifier));
                        for (int i = 0; i < data.Length; i++)
                            sortKeysb.Append(data[i].ToString("x2"));
                    }
                    else
                        sortKeysb.Append(UniqueIdentifier);
                    sortKey = sortKeysb.ToString();
                }
                return sortKey;
            }
        }

        IContactManagement IContact.ProviderFunctions
        {
            get { return this; }
        }
        [XmlIgnore]
        public virtual bool IsEditable { get { return false; } }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when this contact has changed in some way
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// SortKey has changed
        /// </summary>
        public event EventHandler SortKeyChanged;
        
        #endregion

        #region Utilities

        /// <summary>
        /// An exception in a handler is logged and not passed on, so one failing subscriber cannot
        /// break the change that raised the event. Handlers after the failing one in the chain are
        /// not run.
        /// </summary>
        public void OnChanged()
        {
            if (Changed != null)
            {
                try
                {
                    Changed(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    ZentaTor.BriraTia.LogUtils.InTouchApplicationLog.WriteEntry("Exception raised in Changed event of "
                        + GetType().Name + " " + Name.DisplayName + " (" + UniqueIdentifier + "):\n" + e + "\n\nStack trace:\n" + new System.Diagnostics.StackTrace(),
                         ZentaTor.BriraTia.LogUtils.LogDetailLevel.Default,
                         ZentaTor.BriraTia.LogUtils.InTouchLogCategory.Contacts,
                         ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.PhoneStarOperation,
                         System.Diagnostics.EventLogEntryType.Error);
                }
     
            }
        }

        private void OnSortKeyChanged()
        {
            if (SortKeyChanged != null)
            {
                try
                {
                    SortKeyChanged(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    ZentaTor.BriraTia.LogUtils.InTouchApplicationLog.WriteEntry("Exception raised in SortKeyChanged event of "
                        + GetType().Name + " " + Name.DisplayName + " (" + UniqueIdentifier + "):\n" + e + "\n\nStack trace:\n" + new System.Diagnostics.StackTrace(),
                         ZentaTor.BriraTia.LogUtils.LogDetailLevel.Default,
                         ZentaTor.BriraTia.LogUtils.InTouchLogCategory.Contacts,
                         ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.PhoneStarOperation,
                         System.Diagnostics.EventLogEntryType.Error);
                }

            }
        }


        #endregion


        #region IContactManagement

        void IContactManagement.AssignFrom(IContact ASource)
        {
            // SortkeyMayHaveChanged runs even when nothing reported a change, because the
            // identifier or provider class may have changed.
            if (DoAssignFrom(ASource))
            {
                OnChanged();
            }
            SortkeyMayHaveChanged();
        }

        protected virtual bool DoAssignFrom(IContact ASource)
        {
            bool hasChanged = false;

            if (ASource != null)
            {
                // An assignment may fill an empty identifier, but it may not replace one
                // identifier with a different one.
                if (_UniqueIdentifier != ASource.UniqueIdentifier &&
                    !String.IsNullOrEmpty(_UniqueIdentifier) &&
                    !String.IsNullOrEmpty(ASource.UniqueIdentifier))
                {
                    throw new Error.PhoneStarModelException("C9872");
                }

                if (!String.IsNullOrEmpty(ASource.UniqueIdentifier))
                {
                    _UniqueIdentifier = ASource.UniqueIdentifier;
                }

                if (_ContactProviderClass != ASource.ContactProviderClass
                    && _ContactProviderClass != ContactProviderType.None
                    && ASource.ContactProviderClass != ContactProviderType.None)
                {
                    throw new Error.PhoneStarModelException("C9873");
                }

                if (ASource.ContactProviderClass != ContactProviderType.None)
                {
                    ContactProviderClass = ASource.ContactProviderClass;
                }

                if (ASource.ContactProvider != null)
                {
                    hasChanged |= (_ContactProvider != ASource.ContactProvider);

                    _ContactProvider = ASource.ContactProvider;
                }

                Name sourceName;

                if (ASource is ContactBase)
                {
                    sourceName = ((ContactBase)ASource).Name;
                }
                else
                {
                    sourceName = new Name(ASource.Name);
                }

                if (!_Name.Equals(sourceName))
                {
                    hasChanged = true;

                    _Name.AssignFrom(sourceName, true);
                    // The prime index is copied only when the name differs, and it bypasses the
                    // property, so no SortKeyChanged is raised from here.
                    _PrimeSortIndex = ASource.PrimeSortIndex;
                }

                hasChanged |= !CompareContactList(ASource.Contacts);

                // Change notifications are held back while the list is rebuilt, so handlers do not
                // see each step of the clear and refill.
                _Contacts.BeginSuppressingChanges();

                // The Changed and SortKeyChanged handlers of the old subcontacts are unhooked before
                // Clear; otherwise the old contacts would keep updating this one.
                foreach (IContact contact in _Contacts)
                {
                    contact.Changed -= this.Handle_SomethingChanged;
                    contact.ProviderFunctions.SortKeyChanged -= this.Handle_SomethingChanged;
                }
                _Contacts.Clear();

                foreach (IUnassociatedContact contact in ASource.Contacts)
                {
                    _Contacts.Add(contact);
                    contact.Changed += this.Handle_SomethingChanged;
                    contact.ProviderFunctions.SortKeyChanged += this.Handle_SomethingChanged;
                }

                _Contacts.EndSuppressingChanges();
            }

            return hasChanged;
        }


        #endregion
///////////////////////////////////////////////////////////////////////////////////////////////////
#region IComparable Members

        /// <summary>
        /// Compares this to another IContact object. They are compared based on DisplayName,
        /// which compares based on whichever ordering is simplest to display (e.g. FirstName SurName, 
        /// or SurName FirstName; alphabetical characters alone, ignoring spaces and punctuation)
        /// Reference implementation of IComparable, example of how to do this
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {

            if (obj is IContact)
            {
                // Orders by display name only, with a culture-sensitive string compare. Two
                // different contacts with the same name compare as 0.
                return this.Name.DisplayName.CompareTo(((IContact)obj).Name.DisplayName);
            }
            throw new ArgumentException();

        }
        #endregion

        #region Virtual equals function

        /// <summary>
        /// Compares this with an object, by comparing:
        /// 1. String UniqueId
        /// 2. Name object
        /// 3. Contact provider
        /// 4. List of subcontacts
        /// </summary>
        /// <param name="obj">Comparable object</param>
        /// <returns>true, if they are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ContactBase b = obj as ContactBase;
            if (b == null) return false;

            // Equality looks at the identifier, name, provider instance and subcontact multiset.
            // GetHashCode uses only the identifier, and contacts that are equal share it.
            return
                (this._UniqueIdentifier == b.UniqueIdentifier &&
                this._Name.Equals(b.Name) &&
                this._ContactProvider == b.ContactProvider && 
                CompareContactList(b.Contacts));
        }

        // This assumes UniqueIdentifiers are... unique, so just uses a hash of the unique
        // ID as hashcode
        public override int GetHashCode()
        {
            return _UniqueIdentifier.GetHashCode();
        }

        #endregion

        #region IEqualityComparer Members

        bool IEqualityComparer.Equals(object x, object y)
        {
            if (x == null) return false;
            ContactBase b = x as ContactBase;
            if (b == null) return false;
            // False if x is null or not a ContactBase, even when y is also null.
            return b.Equals(y);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            if (obj == null) throw new ArgumentException();
            return obj.GetHashCode();
        }

        #endregion
/////////////////////////////////////////////////////////////////////////////////////
        #region IContact Members

        IName IContact.Name
        {
            get { return _Name; }
        }

        IEnumerable<IUnassociatedContact> IContact.Contacts
        {
            get { return _Contacts; }
        }
        public int ContactCount { get
        {
            return this.Contacts.Count;
        }
        }
        #endregion

        #region XML Serialization support

        /// <summary>
        /// Array wrapper around Contacts property (list of IContact) for XML serialization
        /// convenience (no need to add [XmlElement("contact", typeof(...))] for all supported classes
        /// </summary>
        [XmlArray("Contacts")]
        public InterfaceCollectionToObjectAdapter<IUnassociatedContact, UnassociatedContact> XmlSerializationContacts
        {
            get
            {
                // A new adapter is created on every get, for the XmlArray serializer.
                return new InterfaceCollectionToObjectAdapter<IUnassociatedContact, UnassociatedContact>(Contacts);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactBase"/> class.
        /// </summary>
        /// <param name="AContactProvider">The A contact provider.</param>
        /// <param name="AUniqueIdentifier">The A unique identifier.</param>
        public ContactBase(IContactProvider AContactProvider, string AUniqueIdentifier)
        {
            // A null identifier is stored as empty, so the setter and the sort key never see null.
            if (AUniqueIdentifier == null) AUniqueIdentifier = String.Empty;
            
            ContactProvider = AContactProvider;
            _UniqueIdentifier = AUniqueIdentifier;

            _Name = new Name();
            _Name.Changed += Handle_SomethingChanged;

            _Contacts = new MonitorableList<IUnassociatedContact>();
            _Contacts.Changed += Handle_SomethingChanged;

            _PrimeSortIndex = - 1;

            // This takes the first sort key so that the first real change can be detected. It
            // calls the interface getter before any subclass constructor body has run.
            _PreviousSortKey = ((IContact)this).ProviderFunctions.SortKey;
            
        }


    }
}
