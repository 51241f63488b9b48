/*
 * Models phone-number contact entries, whose displayed value (Field) is the number to dial,
 * computed lazily from the raw number. One static DialingTranslationManager is shared by every
 * instance. It supplies translation, canonical forms and stored overrides, and it tells each entry
 * when the intracompany rules change. The dialable string and the override are cached, and the
 * caches are cleared whenever the raw number, the owning contact or the rules change, because the
 * override key depends on all three. Subclasses change the type ID that goes into that key, make
 * the number untranslated, or tie the entry to a PhoneNumberType.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public class PhoneNumberContactEntry : SimpleContactEntry, IPhoneNumberContactEntry, IDialingTranslationManagerEvents
    {
        /// <summary>
        /// Created when the type is first used; that starts the overrides load and fixes the
        /// dispatcher that rule-change notifications use.
        /// </summary>
        private static readonly IDialingTranslationManager _dialingTranslationManager = new DialingTranslationManager();

        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            PhoneNumberContactEntry p = AContactEntry as PhoneNumberContactEntry;
            // Only the raw number and the type ID are compared, so two entries stay equal even if
            // one has an override and the other does not.
            return p != null && p.RawPhoneNumber == RawPhoneNumber && p.PhoneNumberTypeID == PhoneNumberTypeID;
        }

        protected override int GetContactEntryDetailsHash()
        {
            return (RawPhoneNumber + "_" + PhoneNumberTypeID).GetHashCode();
        }

        /// <summary>
        /// The override key includes the parent contact. Moving the entry to a different non-null
        /// contact therefore drops both the cached dialable number and the cached override, which
        /// are fetched again on next use.
        /// </summary>
        internal override void SetContact(IUnassociatedContact AContact)
        {
            IContact oldContact = ParentContact;
            base.SetContact(AContact);

            if (oldContact != ParentContact && ParentContact != null)
            {
                _clearDialableNumber();
                _overridingDialablePhoneNumber = null;
            }
        }

        protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
        {
            AVisitor.Visit(this);
        }

        private string _rawPhoneNumber;
        /// <summary>
        /// null means not yet looked up; string.Empty means looked up and there is no override.
        /// </summary>
        private string _overridingDialablePhoneNumber;
        private string _fullCanonicalNumber;
        private DialingTranslation _translationPerformed = DialingTranslation.None;

        private string OverridingNumber
        {
            get
            {
                if (_overridingDialablePhoneNumber == null)
                {
                    // Only a null cache goes to the manager, so an empty result is cached and not
                    // looked up again.
                    _overridingDialablePhoneNumber = _dialingTranslationManager.GetOverrideForPhoneNumber(this.ID);
                }
                return _overridingDialablePhoneNumber;
            }
        }

        /// <summary>
        /// A non-empty override is used as it is. Otherwise the raw number is translated and the
        /// branch taken is kept in _translationPerformed for rule-change checks. If both are empty,
        /// the result is string.Empty.
        /// </summary>
        private string _getDialablePhoneNumber()
        {
            string dialablePhoneNumber = string.Empty;
            if (!string.IsNullOrEmpty(OverridingNumber))
            {
                dialablePhoneNumber = OverridingNumber;
            }
            else if (!string.IsNullOrEmpty(_rawPhoneNumber))
            {
                dialablePhoneNumber = _dialingTranslationManager.TranslateNumberForDialing(_rawPhoneNumber, out _translationPerformed);
            }
            return dialablePhoneNumber;
        }

        void IDialingTranslationManagerEvents.DialingTranslationManager_RulesChanged(object sender, TranslationRulesChangedArgs e)
        {
            // When no dialable number has been cached yet, there is nothing stale, so the next
            // Field read will simply use the new rules.
            if (base.Field != null)
            {
                // The entry is stale if it used the affected translation, or if the new rules now
                // make it need the prefix. Example: the length changes from 7 to 10, and
                // "5551234567", which went through TAPI before, now qualifies for
                // IntracompanyPrefix.
                bool changed = _translationPerformed == e.TranslationTypesAffected;
                if (_translationPerformed != DialingTranslation.IntracompanyPrefix && e.TranslationTypesAffected == DialingTranslation.IntracompanyPrefix)
                {
                    changed |= _dialingTranslationManager.TranslationRequired(this.RawPhoneNumber) == DialingTranslation.IntracompanyPrefix;
                }

                if (changed)
                {
                    _clearDialableNumber();
                    OnChanged();
                }
            }
        }

        private void _clearDialableNumber()
        {
            // The previous suppression state is saved and restored, so a nested call does not turn
            // notifications back on too early, and Field = null does not raise its own Changed.
            bool suppressChanges = base.SuppressChangeNotifications;
            base.SuppressChangeNotifications = true;
            try
            {
                Field = null;
            }
            finally
            {
                base.SuppressChangeNotifications = suppressChanges;
            }
            _translationPerformed = DialingTranslation.None;
        }
        #region Contact Entry Type Information
        ///<summary>The loc ID used for the entry's title</summary>
        public override string EntryTitle_LocalizationID
        {
            get
            {
                return "PhoneNumberContactEntry_Title";
            }
        }

        ///<summary>The loc ID used for the entry's description</summary>
        public override string EntryDescription_LocalizationID
        {
            get
            {
                return "PhoneNumberContactEntry_Description";
            }
        }

        #endregion

        public static IDialingTranslationManager DialingTranslationManager
        {
            get
            {
                return _dialingTranslationManager;
            }
        }

        protected virtual string PhoneNumberTypeID
        {
            get
            {
                return string.Empty;
            }
        }

        protected virtual bool InvariantDialingNumber
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Built fresh on each read from the parent, the type ID and the raw number; changing any
        /// of these points to a different stored override.
        /// </summary>
        public PhoneNumberContactEntryID ID
        {
            get
            {
                return new PhoneNumberContactEntryID(ParentContact, PhoneNumberTypeID, RawPhoneNumber);
            }
        }
    
        ///<summary>
        /// The phone number as entered, before any dialing translation is applied.
        /// </summary>
        [XmlAttribute("PhoneNumber")]
        public string RawPhoneNumber
        {
            get
            {
                return _rawPhoneNumber;
            }
            // The caches are cleared before the new value is stored and before OnChanged, so a
            // handler that reads Field gets a freshly translated number.
            set
            {
                if (_rawPhoneNumber != value)
                {
                    _fullCanonicalNumber = null;
                    _clearDialableNumber();
                    _overridingDialablePhoneNumber = null;
                    _rawPhoneNumber = value;
                    OnChanged();
                }
            }
        }
     
        public string DialablePhoneNumber
        {
            get
            {
                return this.Field;
            }
        }

        public override string Field
        {
            get
            {
                // Invariant entries always return the raw number, with no caching, translation or
                // override.
                if (InvariantDialingNumber)
                {
                    return RawPhoneNumber;
                }
                else
                {
                    // An empty cached value is treated like a missing one, so an entry that
                    // produced string.Empty is translated again on every read.
                    if (string.IsNullOrEmpty(base.Field))
                    {
                        bool suppressChanges = base.SuppressChangeNotifications;
                        base.SuppressChangeNotifications = true;
                        try
                        {
                            // Filling the cache is a side effect of reading, so notifications are
                            // suppressed and a getter never raises Changed.
                            base.Field = _getDialablePhoneNumber();
                        }
                        finally
                        {
                            base.SuppressChangeNotifications = suppressChanges;
                        }
                    }
                    return base.Field;
                }
            }
        }

        public string FullCanonicalPhoneNumber
        {
            get
            {
                // The canonical form is cached until the raw number changes; an empty result is
                // recomputed on each read.
                if (string.IsNullOrEmpty(_fullCanonicalNumber))
                {
                    _fullCanonicalNumber = _dialingTranslationManager.GetFullCanonical(this.RawPhoneNumber);
                }
                return _fullCanonicalNumber;
            }
        }

        public bool IsOverridden
        {
            get
            {
                return !string.IsNullOrEmpty(OverridingNumber);
            }
        }

        /// <summary>
        /// Setting the cache to empty first makes _getDialablePhoneNumber return the translated
        /// number without looking at the stored override. If the new number equals that
        /// translation, the override is removed and not stored. If storing fails (an empty new
        /// number or a load timeout), the caches are reset and false is returned without raising
        /// Changed.
        /// </summary>
        public bool OverrideDialablePhoneNumber(string ANewNumber)
        {
            bool success = true;
            _overridingDialablePhoneNumber = string.Empty;
            if (_getDialablePhoneNumber() == ANewNumber)
            {
                _dialingTranslationManager.ClearOverrideForPhoneNumber(this.ID);
            }
            else
            {
                success = _dialingTranslationManager.SetOverrideForPhoneNumber(this.ID, ANewNumber);
                if (success)
                {
                    _overridingDialablePhoneNumber = ANewNumber;
                }
                else
                {
                    _clearDialableNumber();
                    _overridingDialablePhoneNumber = null;
                }
            }

            if (success)
            {
                _clearDialableNumber();
                OnChanged();
            }

            return success;
        }

        public void ClearOverridenPhoneNumber()
        {
            // The stored override is always removed, but Changed is raised only if this instance
            // had a non-empty override cached.
            _dialingTranslationManager.ClearOverrideForPhoneNumber(this.ID);
            if (!string.IsNullOrEmpty(_overridingDialablePhoneNumber))
            {
                _overridingDialablePhoneNumber = string.Empty;
                _clearDialableNumber();
                OnChanged();
            }
        }

        /// <summary>
        /// Matches on exact raw text first, then on equal full canonical forms; an entry with no
        /// raw number matches nothing.
        /// </summary>
        public bool MatchesPhoneNumber(string APhoneNumber)
        {
            bool retVal = false;
            if (!String.IsNullOrEmpty(RawPhoneNumber))
            { 
                retVal = (APhoneNumber == RawPhoneNumber);
                if (!retVal)
                {
                    retVal = !string.IsNullOrEmpty(FullCanonicalPhoneNumber) && (_dialingTranslationManager.GetFullCanonical(APhoneNumber) == FullCanonicalPhoneNumber);
                }
            }

            return retVal;
        }

        public bool MatchesPhoneNumber(IPhoneNumberContactEntry APhoneNumberContactEntry)
        {
            bool retVal = false;
            if (!String.IsNullOrEmpty(RawPhoneNumber) && APhoneNumberContactEntry != null)
            {
                retVal = APhoneNumberContactEntry.RawPhoneNumber == RawPhoneNumber;
                if (!retVal)
                {
                    // Both sides use their own cached canonical forms, so no extra translation
                    // call is made for the other entry.
                    retVal = !string.IsNullOrEmpty(FullCanonicalPhoneNumber) && (APhoneNumberContactEntry.FullCanonicalPhoneNumber == FullCanonicalPhoneNumber);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Also matches on the dialable number with every non-digit removed. Example: Field "9 555
        /// 1234" becomes "95551234", so searching for "5551" matches even though the digits are
        /// separated by a space in Field.
        /// </summary>
        public override bool ContainsSubstring(string ASearchString)
        {
            bool contains = false;
            string justTheDigits = "";
            Regex rgx = new Regex("[^0-9]");
            string field = Field;
            // Field can be null only for an invariant entry with no raw number; in that case
            // nothing matches.
            if (field == null)
            {
                return false;
            }
            justTheDigits = rgx.Replace(field, "");    

            contains |= base.ContainsSubstring(ASearchString);
            contains |= justTheDigits.Contains(ASearchString);

            return contains;
        }

        protected override void Constructor(IUnassociatedContact AContact)
        {
            // Registered before the base adds the entry to its parent, so the entry receives rule
            // changes from the moment it is attached.
            DialingTranslationManager.RegisterWeakReferencedEventHandlers(this);
            base.Constructor(AContact);
        }

        public PhoneNumberContactEntry(IUnassociatedContact AContact)
            : base(AContact)
        { 
        }

        public PhoneNumberContactEntry(IUnassociatedContact AContact, string APhoneNumber)
        {
            // Set directly instead of through RawPhoneNumber, so no Changed event fires while the
            // entry is being built.
            _rawPhoneNumber = APhoneNumber;
            Constructor(AContact);
        }

        public PhoneNumberContactEntry() { }
    }


    /// <summary>
    /// Its dialable number is always the raw number; translation and overrides never change what
    /// Field returns.
    /// </summary>
    public class InvariantPhoneNumberContactEntry : PhoneNumberContactEntry
    {
        protected override bool InvariantDialingNumber
        {
            get
            {
                return true;
            }
        }

        public InvariantPhoneNumberContactEntry(IUnassociatedContact AContact)
            : base(AContact)
        { 
        }

        public InvariantPhoneNumberContactEntry(IUnassociatedContact AContact, string APhoneNumber)
            : base(AContact, APhoneNumber)
        { 
        }
    }


    public class IMPhoneContactEntryBase : PhoneNumberContactEntry, IIMPhoneNumberContactEntry
    {
        /// <summary>
        /// The type's enum name becomes part of the override key, so the same number under
        /// different types can have different overrides.
        /// </summary>
        protected override string PhoneNumberTypeID
        {
            get
            {
                return Type.ToString();
            }
        }

        #region Contact Entry Type Information

        private PhoneNumberType _type = PhoneNumberType.None;
        [XmlAttribute]
        public PhoneNumberType Type
        {
            get { return _type; }
        }

        public override string EntryTitle_LocalizationID
        {
            get
            {
                // Types with no mapping fall back to the generic phone-number title.
                return _phoneTypeToLocalisationID(this._type);
            }
        }

        #endregion

        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            // Adds the type to the comparison in the base, so the same number stored as both home
            // and work counts as two separate entries.
            return 
                AContactEntry is IMPhoneContactEntryBase &&
                base.IsIdenticalTo(AContactEntry) &&
                ((IMPhoneContactEntryBase)AContactEntry).Type == this.Type;
        }

        protected override int GetContactEntryDetailsHash()
        {
            // Uses the same fields as IsIdenticalTo (raw number and type) so that equal entries
            // get equal hashes.
            return (this.RawPhoneNumber + "_" + this.Type).GetHashCode();
        }

        private string _phoneTypeToLocalisationID(PhoneNumberType type)
        {
            switch (type)
            {
                case PhoneNumberType.phnExtension:
                    return "Model_PhoneTypeExtension";
                case PhoneNumberType.phnHome:
                    return "Model_PhoneTypeHome";
                case PhoneNumberType.phnMobile:
                    return "Model_PhoneTypeMobile";
                case PhoneNumberType.phnWork:
                    return "Model_PhoneTypeWork";
                default:
                    return base.EntryTitle_LocalizationID;
            }
        }

        public IMPhoneContactEntryBase(IUnassociatedContact AContact, string APhoneNumber, PhoneNumberType type)
        {
            // The type is set before anything else because PhoneNumberTypeID, and so ID, reads it.
            _type = type;
            this.RawPhoneNumber = APhoneNumber;
            Constructor(AContact);
        }

        public IMPhoneContactEntryBase() { }
    }


    /// <summary>
    /// Adds no behaviour of its own; it takes all of its behaviour from IMPhoneContactEntryBase.
    /// </summary>
    public class IMSMSContactEntryBase : IMPhoneContactEntryBase, IIMSMSContactEntry
    {

        public IMSMSContactEntryBase(IUnassociatedContact AContact, string APhoneNumber, PhoneNumberType type)
            : base(AContact, APhoneNumber, type)
        { 
        }

        public IMSMSContactEntryBase()
        { 
        }
    }
}
