/*
 * Work item for a contact that was added or changed in a folder. The base item receives the
 * contact's own entry ID together with the folder's parent store and name.
 */
using Outlook_Interop = Microsoft.Office.Interop.Outlook;

using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Events;

using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.Localization;

using System.Windows.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class NewOrUpdatedContactWorkItem : EnumerateFoldersWorkItem
    {
        private MAPIFolderWrapper _folderwrapper;
        public MAPIFolderWrapper FolderWrapper
        {
            get
            {
                return _folderwrapper;
            }
        }

        public NewOrUpdatedContactWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, MAPIFolderWrapper folderwrapper, MAPI33.ENTRYID contactEntryID)
            : base( DelegateWorkItemEvent, contactEntryID, folderwrapper.ParentStore, folderwrapper.FolderName)
        {
            _folderwrapper = folderwrapper;
        }

        /// <summary>
        /// After the base cancellation handling, the folder wrapper given to the constructor is
        /// disposed, so the wrapper belongs to this item once it is cancelled.
        /// </summary>
        protected override void _DoWorkCancelled()
        {
            base._DoWorkCancelled();
            _folderwrapper.Dispose();
        }
    }
}
