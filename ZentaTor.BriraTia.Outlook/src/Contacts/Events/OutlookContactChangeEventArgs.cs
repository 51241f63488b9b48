/*
 * Carries the change kind and the affected intermediate contacts for an Outlook contact change
 * notification. The list is filled at construction, either by copying a sequence or by adopting a
 * caller's list, and can be extended later through the internal Add.
 */
using System;
using System.Collections.Generic;

using Outlook_Interop = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.BriraTia.Outlook.Contacts.Events
{
    public class OutlookContactChangeEventArgs: global::System.EventArgs
    {
        private List<OutlookIntermediateContact> _Contacts = new List<OutlookIntermediateContact>();
        public IEnumerable<OutlookIntermediateContact> Contacts
        {
            get
            {
                return _Contacts;
            }
        }

        private OutlookContactChangeType _ChangeType;
        public OutlookContactChangeType ChangeType
        {
            get
            {
                return _ChangeType;
            }
        }

        internal void Add(OutlookIntermediateContact contact)
        {
            _Contacts.Add(contact);
        }

        /// <summary>
        /// Copies the given contacts into this instance's own list, so later changes to the
        /// caller's sequence are not seen here.
        /// </summary>
        public OutlookContactChangeEventArgs(IEnumerable<OutlookIntermediateContact> Contacts, OutlookContactChangeType ChangeType)
        {
            _Contacts.AddRange(Contacts);
            _ChangeType = ChangeType;
        }

        /// <summary>
        /// This overload is picked for List arguments and keeps the caller's list itself, so Add
        /// also changes that list. A null list leaves the empty one in place.
        /// </summary>
        public OutlookContactChangeEventArgs(List<OutlookIntermediateContact> Contacts, OutlookContactChangeType ChangeType)
        {
            if( Contacts != null )
            {
                _Contacts = Contacts;
            }
            _ChangeType = ChangeType;
        }

        public OutlookContactChangeEventArgs(OutlookContactChangeType ChangeType)
        {
            _ChangeType = ChangeType;
        }
    }
}
