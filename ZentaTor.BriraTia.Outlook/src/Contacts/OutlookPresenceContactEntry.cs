using System;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// Contact entry representing an outlook event (subject), used to show if a user is in a meeting or not.
    /// </summary>
    public class OutlookPresenceContactEntry : ContactEntryBase, IOutlookPresenceContactEntry
    {
        OutlookPresenceEnumeration _presence = OutlookPresenceEnumeration.Free;
        /// <summary>
        /// Accept an IContactEntryVisitor by delegating acceptance to one of the visitor's member visitors.
        /// </summary>
        /// <param name="AVisitor">The contact entry visitor.</param>
        override protected void AcceptVisitor(IContactEntryVisitor AVisitor)
        {
            ((IOutlookAssembly_ContactEntryVisitor)AVisitor.OutlookAssemblyVisitor).Visit(this);
        }
        /// <summary>
        /// Overall presence is the highest enum value among the meetings; an empty array gives
        /// Free. This relies on the enum order, with Away as the highest value.
        /// </summary>
        private static OutlookPresenceEnumeration _ExtractPresence(IOutlookPresence[] presenceStates)
        {
            OutlookPresenceEnumeration rtn = OutlookPresenceEnumeration.Free; // the Default
            foreach (IOutlookPresence presence in presenceStates)
            {
                if (((int)presence.PresenceState) > ((int)rtn))
                {
                    rtn = presence.PresenceState;
                    // Away is the highest value, so later meetings cannot raise it and the loop
                    // stops early.
                    if (rtn == OutlookPresenceEnumeration.Away)
                        break; // cannot get any higher so bail.
                }
            }
            return rtn;
        }
        private static bool CompareMeetings(IOutlookPresence[] A, IOutlookPresence[] B)
        {
            bool rtn;

            // Meetings are compared in order and element by element, so the same meetings in a
            // different order count as different.
            if (A != null && B != null)
            {
                rtn = A.Length == B.Length;
                //if same length
                if (rtn)
                {
                    for (int i = 0; i < A.Length; i++)
                    {
                        if (!A[i].Equals(B[i]))
                        {
                            rtn = false;
                            break;
                        }
                    }

                }

            }
            else if (A == null && B == null)
                rtn = true;
            else
                rtn = false;

            return rtn;

        }
        /// <summary>
        /// Returns true if AContactEntry is identical in contents to the this instance.  (Must be the same type, and return the exact same values).
        /// </summary>
        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            if (AContactEntry is OutlookPresenceContactEntry)
            {
                OutlookPresenceContactEntry entry = (OutlookPresenceContactEntry)AContactEntry;
                return CompareMeetings(entry.Meetings, this.Meetings);
            }
            else
                return false;
        }

        protected override int GetContactEntryDetailsHash()
        {
            // The hash is by array reference, but IsIdenticalTo compares contents, so equal
            // entries holding different arrays can hash differently.
            return _meetings.GetHashCode();
        }

        public override string EntryTitle_LocalizationID
        {
            get { return "Outlook_OutlookPresenceContactEntryTitle"; }
        }

        public override string EntryDescription_LocalizationID
        {
            get { return "Outlook_OutlookPresenceContactEntryDescription"; }
        }

        public override bool ContainsSubstring(string ASearchString)
        {
            return false; // no search for these
        }


        public OutlookPresenceEnumeration Presence { get { return _presence; } }

        private IOutlookPresence[] _meetings = new IOutlookPresence[0];
        [System.Xml.Serialization.XmlIgnore]
        public IOutlookPresence[] Meetings
        {
            get
            {
                return _meetings;
            }
            set
            {
                // No equality guard: every set recomputes presence and raises OnChanged, even when
                // the same array is assigned again.
                _meetings = value;
                _presence = _ExtractPresence(_meetings);
                base.OnChanged();
            }
        }



        public void AcceptVisitor(IVisitor visitor)
        {
            (visitor as IOutlookPresenceContactEntryVisitor).Visit(this);
        }
        /// <summary>
        /// Special constructor that passes a contact and presence at time of construction
        /// </summary>
        public OutlookPresenceContactEntry(IUnassociatedContact parentContact, IOutlookPresence[] initialPresence)
        {
            // Meetings is set before the entry is attached to its contact, so the first OnChanged
            // fires before the entry has a parent.
            Meetings = initialPresence;
            Constructor(parentContact);
        }

        public OutlookPresenceContactEntry(IUnassociatedContact parentContact)
            : base(parentContact)
        {

        }

        public OutlookPresenceContactEntry()
        {
            _presence = OutlookPresenceEnumeration.Free;
            // Ensures a deserialized entry has a non-null meetings array, since Meetings is
            // excluded from XML.
            Meetings = new IOutlookPresence[0];
        }

        protected override void Constructor(IUnassociatedContact AContact)
        {
            _presence = _ExtractPresence(_meetings);
            base.Constructor(AContact);
        }
    }
}
