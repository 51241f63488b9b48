/*
 * Event payload that carries the contact passed in as the current user; the value cannot be
 * changed after construction.
 */
using System;

namespace ZentaTor.BriraTia.Outlook.Contacts.Events
{
    public class OutlookCurrentUserChangedEventArgs : EventArgs
    {
        private OutlookIntermediateContact _currentuser;

        public OutlookIntermediateContact CurrentUser
        {
            get { return _currentuser; }
        }

        public OutlookCurrentUserChangedEventArgs(OutlookIntermediateContact current_user)
        {
            _currentuser = current_user;
        }
    }
}
