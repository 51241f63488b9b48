/*
 * Carries the data for one callback reminder: when it is due, which contact, which phone number
 * entry of that contact, and the subject text. All four values are set once at construction and
 * only read afterward.
 */
using System;

using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.Localization;

using ZentaTor.BriraTia.LogUtils;

using ZentaTor.BriraTia.Outlook.Errors;

using Outlook_Interop = Microsoft.Office.Interop.Outlook;

using System.Windows.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class ScheduleCallbackReminderWorkItem : DelegateWorkItem
    {
        private DateTime _reminderTime;
        public DateTime ReminderTime
        {
            get
            {
                return _reminderTime;
            }
        }

        private IContact _contact;
        public IContact Contact
        {
            get
            {
                return _contact;
            }
        }
        private IPhoneNumberContactEntry _contactEntry;
        public IPhoneNumberContactEntry ContactEntry
        {
            get
            {
                return _contactEntry;
            }
        }

        private string _subject;
        public string Subject
        {
            get
            {
                return _subject;
            }
        }

        /// <summary>
        /// No argument is checked, so a null contact, entry or subject is stored as passed. The
        /// DateTime is a value type and is copied, while the other three are kept by reference.
        /// </summary>
        public ScheduleCallbackReminderWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, DateTime ReminderTime, IContact Contact, IPhoneNumberContactEntry ContactEntry, string Subject)
            : base(DelegateWorkItemEvent)
        {
            _reminderTime = ReminderTime;
            _contact = Contact;
            _contactEntry = ContactEntry;
            _subject = Subject;
        }
    }
}
