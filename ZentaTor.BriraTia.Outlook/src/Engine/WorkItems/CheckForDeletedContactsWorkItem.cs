/*
 * Work item for checking one folder for deleted contacts. It hands the folder's entry ID, parent
 * store and name to the base folder-enumeration item and keeps the wrapper itself for later use.
 */
using ZentaTor.BriraTia.Outlook.Contacts.Events;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    class CheckForDeletedContactsWorkItem : EnumerateFoldersWorkItem
    {
        private MAPIFolderWrapper _folderwrapper;
        public MAPIFolderWrapper FolderWrapper
        {
            get
            {
                return _folderwrapper;
            }
        }

        public CheckForDeletedContactsWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, MAPIFolderWrapper folderwrapper)
            : base(DelegateWorkItemEvent, folderwrapper.EntryID, folderwrapper.ParentStore, folderwrapper.FolderName)
        {
            _folderwrapper = folderwrapper;
        }
    }
}
