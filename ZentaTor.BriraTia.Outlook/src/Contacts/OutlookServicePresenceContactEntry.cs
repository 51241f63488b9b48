using System.Linq;
using ZentaTor.BriraTia.Model.Contacts;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// ContactEntry carrying the service presence of the current Outlook user, based on the user's meetings
    /// </summary>
    public class OutlookServicePresenceContactEntry :
            ServicePresenceContactEntryBase, IOutlookServicePresenceContactEntry
    {
        /// <summary>
        /// Accept an IContactEntryVisitor by delegating acceptance to one of the visitor's member visitors.
        /// </summary>
        /// <param name="AVisitor">The contact entry visitor.</param>
        override protected void AcceptVisitor(IContactEntryVisitor AVisitor)
        {
            ((IOutlookAssembly_ContactEntryVisitor)AVisitor.OutlookAssemblyVisitor).Visit(this);
        }

        protected override int GetContactEntryDetailsHash()
        {
            return _meetings.GetHashCode();
        }

        public override string EntryTitle_LocalizationID
        {
            get { return "Outlook_OutlookPresenceEntry_Title"; }
        }

        public override string EntryDescription_LocalizationID
        {
            get { return "Outlook_OutlookPresenceEntry_Desc"; }
        }


        /// <summary>
        /// Starts as NotStarted, not Free, until Meetings is first set or the presence-passing
        /// constructor derives it from the given meetings.
        /// </summary>
        private OutlookPresenceEnumeration _presence = OutlookPresenceEnumeration.NotStarted;
        private IOutlookPresence[] _meetings = new IOutlookPresence[0];
        private static OutlookPresenceEnumeration _ExtractPresence(IOutlookPresence[] presenceStates)
        {
            OutlookPresenceEnumeration rtn = OutlookPresenceEnumeration.Free;
            foreach (IOutlookPresence presence in presenceStates)
            {
                if (((int)presence.PresenceState) > ((int)rtn))
                {
                    rtn = presence.PresenceState;
                    if (rtn == OutlookPresenceEnumeration.Away)
                        break; // cannot get any higher so bail.
                }
            }
            return rtn;
        }


        [System.Xml.Serialization.XmlIgnore]
        public IOutlookPresence[] Meetings
        {
            get
            {
                return _meetings;
            }
            set
            {
                // The guard compares references, so a new array with the same contents still
                // raises a change.
                if (value != _meetings)
                {
                    _meetings = value;
                    _presence = _ExtractPresence(value);
                    base.OnChanged();
                }
            }
        }

        public OutlookPresenceEnumeration Presence { get { return _presence; } }


        // this class is really the result of a visitor pattern between OutlookContactEntryGenerator and the various contact entries, keeps the generator isolated from the entries 
        // that are generating
        //
        public void AcceptVisitor(IVisitor visitor)
        {
            (visitor as IOutlookServicePresenceContactEntryVisitor).Visit(this);
        }
		
		
        public OutlookServicePresenceContactEntry(IUnassociatedContact contact, IOutlookPresence[] presence)
        {
            // The fields are written directly, skipping the Meetings setter, and Presence is
            // derived from the given meetings.
            _meetings = presence;
            _presence = _ExtractPresence(presence);
            Constructor(contact);
        }

        public OutlookServicePresenceContactEntry()
        {
            // For Xml deserialization
        }
        

    }
}
