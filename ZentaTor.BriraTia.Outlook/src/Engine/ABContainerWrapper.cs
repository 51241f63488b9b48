/*
 * Address-book form of the table wrapper, built over a MAPI address book container and its
 * contents table. It supplies the restrictions the base class applies: a basic one that keeps only
 * remote mail users, and a full one that also drops rows whose listed email and phone properties
 * all equal the empty string. Its search restriction runs ambiguous name resolution on the user's
 * text. A static tag dictionary, filled once by Initialize, holds the column set published through
 * AddressBookTags and the property list used by the full restriction. The wrapper disposes the
 * container when the base class is disposed.
 */
using System;
using System.Collections.Generic;
using MAPI33;
using MAPI33.MapiRestrictions;
using MAPI33.MapiTypes;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    #region MAPI contact list wrapper
    class ABContainerWrapper : MAPITableWrapper
    {
        private MAPI33.IABContainer _abcontainer;
        private MAPI33.ENTRYID _entryID;

        /// <summary>
        /// Display type value compared against PR_DISPLAY_TYPE in both unfiltered restrictions.
        /// </summary>
        const int DT_REMOTE_MAILUSER = 6;

        public enum FilterTagCategory
        {
            Columns, Full, Basic, Search
        }

        private static bool _initialized = false;
        /// <summary>
        /// Shared by all instances. Initialize fills it once, and later code only reads it by key.
        /// </summary>
        private static Dictionary<FilterTagCategory, Tags[]> _filterTags =
            new Dictionary<FilterTagCategory, Tags[]>();

        private static void Initialize()
        {
            // The flag turns later calls into no-ops; without it Dictionary.Add would throw on the
            // repeated keys.
            if (!_initialized)
            {
                // Columns is the set handed out by AddressBookTags: two identifiers, eight basic
                // fields and ten phone numbers, 20 tags in all.
                _filterTags.Add(
                    FilterTagCategory.Columns,
                     new Tags[]
                    {
                        //Identifiers
                        TagsAB.PR_ENTRYID, TagsAB.PR_STORE_ENTRYID,

                        //Basic info
                        TagsAB.PR_DISPLAY_NAME_W, TagsAB.PR_GIVEN_NAME_W, TagsAB.PR_SURNAME_W,
                        TagsAB.PR_ADDRTYPE,
                        TagsAB.PR_EMAIL_ADDRESS_W,
                        TagsAB.PR_SMTP_ADDRESS_W,
                        TagsAB.PR_COMPANY_NAME_W,
                        TagsAB.PR_TITLE_W,

                        //Phone numbers
                        TagsAB.PR_ASSISTANT_TELEPHONE_NUMBER_W, TagsAB.PR_BUSINESS_TELEPHONE_NUMBER_W,
                        TagsAB.PR_BUSINESS2_TELEPHONE_NUMBER_W, TagsAB.PR_CAR_TELEPHONE_NUMBER_W,
                        TagsAB.PR_COMPANY_MAIN_PHONE_NUMBER_W, TagsAB.PR_HOME_TELEPHONE_NUMBER_W,
                        TagsAB.PR_HOME2_TELEPHONE_NUMBER_W, TagsAB.PR_MOBILE_TELEPHONE_NUMBER_W,
                        TagsAB.PR_OTHER_TELEPHONE_NUMBER_W, TagsAB.PR_PRIMARY_TELEPHONE_NUMBER_W
                     });

                // The seven properties tested against the empty string by the full restriction.
                _filterTags.Add(
                    FilterTagCategory.Full,
                    new Tags[]
                    {
                         TagsAB.PR_EMAIL_ADDRESS_W,
                         TagsAB.PR_ASSISTANT_TELEPHONE_NUMBER_W,
                         TagsAB.PR_BUSINESS_TELEPHONE_NUMBER_W,
                         TagsAB.PR_BUSINESS2_TELEPHONE_NUMBER_W,
                         TagsAB.PR_HOME_TELEPHONE_NUMBER_W,
                         TagsAB.PR_HOME2_TELEPHONE_NUMBER_W,
                         TagsAB.PR_MOBILE_TELEPHONE_NUMBER_W
                    });

                _filterTags.Add(
                    FilterTagCategory.Basic,
                    new Tags[0]);
                
                _filterTags.Add(
                    FilterTagCategory.Search,
                    new Tags[]
                    {
                        //Basic info
                        TagsAB.PR_DISPLAY_NAME_W, TagsAB.PR_GIVEN_NAME_W, TagsAB.PR_SURNAME_W
                    });

                _initialized = true;
            }
        }

        protected override void DoDispose()
        {
            // Called from the base Dispose after the contents table has been released.
            _abcontainer.Dispose();
        }

        public override bool PresenceEligable()
        {
            return true;
        }

        protected override bool _getCanCreateContacts()
        {
            return false;
        }


        protected override MAPI33.MapiRestrictions.Restriction _getBasicUnfilteredRestriction()
        {
            return
                new Compare(
                    TagsAB.PR_DISPLAY_TYPE,
                    Compare.TYPES.EQ,
                    new MapiInt32(TagsAB.PR_DISPLAY_TYPE, DT_REMOTE_MAILUSER));
        }


        protected override MAPI33.MapiRestrictions.Restriction _getFullUnfilteredRestriction()
        {
            // Every full-restriction result is also limited to remote mail users.
            Compare DisplayType = 
                new Compare(
                    TagsAB.PR_DISPLAY_TYPE,
                    Compare.TYPES.EQ,
                    new MapiInt32(TagsAB.PR_DISPLAY_TYPE, DT_REMOTE_MAILUSER));


            List<Restriction> emailFormatList = new List<Restriction>();

            Tags[] tags = _filterTags[FilterTagCategory.Full];
            Compare present;
            // Builds one equality-with-empty-string test per listed property.
            foreach (Tags tag in tags)
            {
                present = 
                    new Compare(
                        tag,
                        Compare.TYPES.EQ,
                        new MapiUnicode( tag, ""));
                emailFormatList.Add(present);
            }

            Restriction emailPresence;
            if (emailFormatList.Count > 0)
            {
                // The And holds only when every listed property equals the empty string. The Not
                // keeps the rows where that conjunction fails, and the outer And adds the
                // display-type test.
                And emailRestrictedResult = new And(emailFormatList.ToArray());
                Not notEmailRestrictedResult = new Not(emailRestrictedResult);

                emailPresence = new And(notEmailRestrictedResult, DisplayType);
            }
            else
            {
                // Reached only when the Full list is empty, leaving the display-type test on its
                // own.
                emailPresence = DisplayType;
            }

            return emailPresence;
        }

        protected override MAPI33.MapiRestrictions.Restriction _getSearchRestriction(string search_value)
        {
            // _doSearch calls this only with a non-empty value. A null or empty value from any
            // other caller is rejected with ArgumentException.
            if (string.IsNullOrEmpty(search_value))
            {
                throw new ArgumentException();
            }

            // PR_ANR_W asks the provider for ambiguous name resolution on the search text rather
            // than an exact match on a single field.
            return new Compare(
                    TagsAB.PR_ANR_W,
                    Compare.TYPES.EQ, 
                    new MapiUnicode( TagsAB.PR_ANR_W, search_value));
        }

        protected override MAPI33.ENTRYID _getEntryID()
        {
            return _entryID;
        }

        public MAPI33.Error OpenEntry(MAPI33.ENTRYID entryid, System.Guid guid, MAPI33.IMAPIContainer.FLAGS Flags, out MAPI.TYPE ObjType, out MAPI33.IUnknown Unk)
        {
            return _abcontainer.OpenEntry(entryid, guid, Flags, out ObjType, out Unk);
        }

        internal Error GetContentsTable(MAPI33.IMAPIContainer.FLAGS Flags, out MAPI33.IMAPITable table)
        {
            return _abcontainer.GetContentsTable(Flags, out table);
        }

        public static Tags[] AddressBookTags
        {
            get
            {
                // Calling Initialize here lets the static column set be read before any instance
                // exists.
                Initialize();
                return _filterTags[FilterTagCategory.Columns];
            }
        }

        public ABContainerWrapper(ENTRYID entry_id, MAPI33.IABContainer ab_container, MAPI33.IMAPITable contents_table, string foldername, System.Windows.Threading.Dispatcher main_thread_dispatcher) 
            : base(contents_table, foldername, main_thread_dispatcher)
        {
            // The base constructor has already rejected a null table or dispatcher, and this check
            // adds the container. entry_id is stored without a check.
            if (ab_container == null)
            {
                throw new ArgumentNullException();
            }

            _abcontainer = ab_container;
            _entryID = entry_id;

            // Ensures _filterTags is filled before _getFullUnfilteredRestriction reads it.
            Initialize();
        }
    }
    #endregion
}
