/*
 * An entry ID work item that also carries a folder name and the message store wrapper. It takes
 * ownership of the store only when cancelled, and disposes it then.
 */
using MAPI33;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Outlook.Engine.WorkItems;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class EnumerateFoldersWorkItem : ENTRYIDWorkItem
    {
        private OutlookMessageStoreWrapper _messageStore;
        public OutlookMessageStoreWrapper MessageStore { get { return _messageStore; } }
        private string _folderName;
        public string FolderName { get { return _folderName; } }

        /// <summary>
        /// The base cancelled callback runs first, so it can still use the store. WorkItemBase has
        /// already signalled waiters before this point, so they may resume while the store is being
        /// disposed.
        /// </summary>
        protected override void _DoWorkCancelled()
        {
            base._DoWorkCancelled();
            _messageStore.Dispose();
        }
        public EnumerateFoldersWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, MAPI33.ENTRYID entryid, OutlookMessageStoreWrapper messagestore, string foldername) :
            base(DelegateWorkItemEvent, entryid)
        {
            _messageStore = messagestore;
            _folderName = foldername;
        }
    }

}
