/*
 * Holds what is needed to open a batch of contacts from one folder of a message store: the entry
 * IDs, the store, the folder, a callback for opened contacts and the change kind to report. All
 * values are fixed at construction and read through properties. When the item is cancelled, it
 * disposes the message store it was given.
 */
using System.Collections.Generic;

using Outlook_Interop = Microsoft.Office.Interop.Outlook;

using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Events;

using ZentaTor.BriraTia.Outlook.Engine.Events;

using ZentaTor.Localization;

using System.Windows.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class EnumerateContactsWorkItem : DelegateWorkItem
    {
        private MAPIFolderWrapper _folder;
        public MAPIFolderWrapper Folder
        {
            get
            {
                return _folder;
            }
        }

        private OutlookMessageStoreWrapper _messageStore;
        public OutlookMessageStoreWrapper MessageStore
        {
            get
            {
                return _messageStore;
            }
        }

        /// <summary>
        /// This private list is filled by copying the constructor's sequence, so the caller can
        /// reuse or change its own collection afterward.
        /// </summary>
        private List<IFailableEntryID> _entryids = new List<IFailableEntryID>();
        public IEnumerable<IFailableEntryID> IDs
        {
            get
            {
                return _entryids;
            }
        }

        private ContactOpenedCallback _onAddEvent;
        public ContactOpenedCallback OnAddEvent
        {
            get
            {
                return _onAddEvent;
            }
        }

        private OutlookContactChangeType _OutlookContactChangeType;
        public OutlookContactChangeType OutlookContactChangeType
        {
            get
            {
                return _OutlookContactChangeType;
            }
        }

        public EnumerateContactsWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, IEnumerable<IFailableEntryID> entryids,
            OutlookMessageStoreWrapper messagestore, MAPIFolderWrapper folder,
            ContactOpenedCallback onAddEvent, OutlookContactChangeType OutlookContactChangeType)
            : base(DelegateWorkItemEvent) 
        {
            _messageStore = messagestore;
            _folder = folder;
            _entryids.AddRange(entryids);
            _onAddEvent = onAddEvent;
            _OutlookContactChangeType = OutlookContactChangeType;
        }

        /// <summary>
        /// The base cancellation handling runs first, then the store is disposed. A store passed in
        /// therefore belongs to this item once it is cancelled, and the caller must not use it
        /// after that.
        /// </summary>
        protected override void _DoWorkCancelled()
        {
            base._DoWorkCancelled();
            _messageStore.Dispose();
        }
    }
}
