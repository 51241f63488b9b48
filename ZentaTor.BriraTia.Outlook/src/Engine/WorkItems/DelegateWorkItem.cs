/*
 * Turns delegates into work items. Work calls the required work delegate, and the done and
 * cancelled delegates are optional and skipped when null. CalendarMiningWorkItem adds a private
 * copy of a contact list for the work delegate to read.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Engine;


namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class DelegateWorkItem : WorkItemBase, IWorkItem
    {
        private DelegateWorkItemEvent _DelegateWorkItemWorkEvent;
        private DelegateWorkItemEvent _DelegateWorkItemDoneEvent;
        private DelegateWorkItemEvent _DelegateWorkItemCancelledEvent;
        /// <summary>
        /// Shared by all three constructors. Done and cancelled callbacks that are left out stay
        /// null.
        /// </summary>
        protected void _Constructor(DelegateWorkItemEvent DelegateWorkItemWorkEvent, DelegateWorkItemEvent DelegateWorkItemDoneEvent, DelegateWorkItemEvent DelegateWorkItemCancelledEvent)
        {
            _DelegateWorkItemWorkEvent = DelegateWorkItemWorkEvent;
            _DelegateWorkItemDoneEvent = DelegateWorkItemDoneEvent;
            _DelegateWorkItemCancelledEvent = DelegateWorkItemCancelledEvent;
        }

        public DelegateWorkItem(DelegateWorkItemEvent DelegateWorkItemWorkEvent)
        {
            _Constructor(DelegateWorkItemWorkEvent, null, null);
        }
        public DelegateWorkItem(DelegateWorkItemEvent DelegateWorkItemWorkEvent, DelegateWorkItemEvent DelegateWorkItemDoneEvent)
        {
            _Constructor(DelegateWorkItemWorkEvent, DelegateWorkItemDoneEvent, null);
        }

        public DelegateWorkItem(DelegateWorkItemEvent DelegateWorkItemWorkEvent, DelegateWorkItemEvent DelegateWorkItemDoneEvent, DelegateWorkItemEvent DelegateWorkItemCancelledEvent)
        {
            _Constructor(DelegateWorkItemWorkEvent, DelegateWorkItemDoneEvent, DelegateWorkItemCancelledEvent);
        }

        /// <summary>
        /// The work delegate is called without a null check, so it must be supplied, or running the
        /// item throws NullReferenceException.
        /// </summary>
        protected override void _DoWork()
        {
            _DelegateWorkItemWorkEvent(this);
        }

        /// <summary>
        /// The error argument is not passed on. The done callback gets only the item and can read
        /// the error through GetLastError.
        /// </summary>
        protected override void _DoWorkDone(PhoneStarModelException error)
        {
            if (_DelegateWorkItemDoneEvent != null)
            {
                _DelegateWorkItemDoneEvent(this);
            }
        }
        protected override void _DoWorkCancelled()
        {
            if (_DelegateWorkItemCancelledEvent != null)
            {
                _DelegateWorkItemCancelledEvent(this);
            }
        }
    }

    internal class CalendarMiningWorkItem : DelegateWorkItem
    {
        public IEnumerable<IContact> Contacts { get { return _contacts; } }
        private List<IContact> _contacts = new List<IContact>();
        /// <summary>
        /// Copies the contacts when the item is built, so later changes to the caller's collection
        /// don't affect it. A null collection throws.
        /// </summary>
        public CalendarMiningWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, IEnumerable<IContact> contacts)
            : base(DelegateWorkItemEvent)
        {
            _contacts.AddRange(contacts);
        }
    }

}
