/*
 * Base work item that holds an address book container for opening contacts and lets go of it once
 * the work ends, whether it finishes or is cancelled.
 */
using System;


using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Error;

using ZentaTor.Localization;

using System.Windows.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class OpenContactsWorkItem : DelegateWorkItem
    {
        private ABContainerWrapper _addressBook;
        public ABContainerWrapper AddressBook
        {
            get
            {
                return _addressBook;
            }
        }

        /// <summary>
        /// A null address book throws here, so the field always starts non-null.
        /// </summary>
        public OpenContactsWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, ABContainerWrapper addressbook)
            :base(DelegateWorkItemEvent)
        {
            if (addressbook == null)
            {
                throw new NullReferenceException();
            }

            _addressBook = addressbook;
        }

        /// <summary>
        /// The base completion handling runs first with the error, then the reference is cleared.
        /// After that, AddressBook reads null, and the container itself is not disposed here.
        /// </summary>
        protected override void _DoWorkDone(PhoneStarModelException error)
        {
            base._DoWorkDone(error);
            if (_addressBook != null)
            {
                _addressBook = null;
            }
        }

        protected override void _DoWorkCancelled()
        {
            base._DoWorkCancelled();
            if (_addressBook != null)
            {
                _addressBook = null;
            }
        }
    }
}
