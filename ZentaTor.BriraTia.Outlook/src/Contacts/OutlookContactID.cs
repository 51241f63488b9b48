/*
 * Identifies a contact by its contact entry ID together with its address book entry ID. It
 * converts to and from the text form "Outlook|contact|addressbook". Each setter recomputes a
 * cached hash, so GetHashCode always reflects the current pair.
 */
using System;
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    [Serializable]
    public class OutlookContactID
    {
        const string cIdentPart1 = "Outlook";
        const char cIdentDelimiter = '|';

        private MAPI33.ENTRYID _ContactID;
        private MAPI33.ENTRYID _AddressBookID;

        private int _hash;

        /// <summary>
        /// Returns null unless the text splits on '|' into exactly three parts and the first part
        /// is "Outlook"; for example, "Outlook|A|B" yields A and B, while "Outlook|A" yields null.
        /// </summary>
        public static OutlookContactID Parse(string UniqueIdentifier)
        {
            OutlookContactID id = null;

            string[] identParts = UniqueIdentifier.Split(cIdentDelimiter);
            if ((identParts.Length == 3) && (identParts[0] == cIdentPart1))
            {
                MAPI33.ENTRYID contactID = MAPI33.ENTRYID.Create(identParts[1]);
                MAPI33.ENTRYID addressBookID = MAPI33.ENTRYID.Create(identParts[2]);

                id = new OutlookContactID();
                id.ContactID = contactID;
                id.AddressBookID = addressBookID;
            }

            return id;
        }

        public MAPI33.ENTRYID ContactID
        {
            get { return _ContactID; }
            set
            {
                _ContactID = value;
                _updateHash();
            }
        }

        public MAPI33.ENTRYID AddressBookID
        {
            get { return _AddressBookID; }
            set
            {
                _AddressBookID = value;
                _updateHash();
            }
        }

        private void _updateHash()
        {
            // The hash is the XOR of the two IDs' string hashes, and a missing ID counts as 0.
            _hash = (_ContactID == null ? 0 : _ContactID.ToString().GetHashCode()) ^ (_AddressBookID == null ? 0 : _AddressBookID.ToString().GetHashCode());
        }

        public override bool Equals(object obj)
        {
            OutlookContactID id = obj as OutlookContactID;

            return !(id == null) && ((_ContactID == id.ContactID) && (_AddressBookID == id.AddressBookID));
        }

        public override int GetHashCode()
        {
            return _hash;
        }

        /// <summary>
        /// Both IDs must be set, or the ToString calls throw; the output is the format that Parse
        /// reads.
        /// </summary>
        public override string ToString()
        {
            return cIdentPart1 + cIdentDelimiter + _ContactID.ToString() + cIdentDelimiter + _AddressBookID.ToString();
        }
    }
}
