/*
 * Event payload that names a folder, the contact directory behind it, or both; neither value can
 * be changed after construction.
 */
using System;
using MAPI33;
using ZentaTor.BriraTia.Utils.EventArgs;        

namespace ZentaTor.BriraTia.Outlook.Contacts.Events
{
    public class OutlookFolderChangeEventArgs : EventArgs
    {
        private string _folderName;
        private OutlookContactDirectory _outlookContactDirectory;

        public string FolderName
        {
            get { return _folderName; }
        }
        public OutlookContactDirectory ContactDirectory
        {
            get { return _outlookContactDirectory; }
        }

        public OutlookFolderChangeEventArgs(string AFolderName, OutlookContactDirectory AContactDirectory)
        {
            // Only the case where both are null is rejected, so either property alone may still be
            // null and handlers must check each one.
            if (AFolderName == null && AContactDirectory == null)
                throw new ArgumentNullException();

            _folderName = AFolderName;
            _outlookContactDirectory = AContactDirectory;
        }
    }
}
