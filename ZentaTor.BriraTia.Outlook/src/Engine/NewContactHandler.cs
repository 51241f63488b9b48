using System;

using ZentaTor.BriraTia.Outlook.Service.Events;
using ZentaTor.BriraTia.Outlook.Contacts;
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    internal class NewContactHandler
    {
        private MAPIFolderWrapper _folder;
        private global::Microsoft.Office.Interop.Outlook.ContactItem _contact;
        private bool _saved;
        private bool _saveNeeded;
        // Delegate instance of CA Delegate for Contact
        private NewContactAddedDelegate _contactAdded = null;

        /// <summary>
        /// Watches a new contact item of the folder: Outlook gives it its entry id only once it is
        /// written, so the handler looks again after the write.
        /// </summary>
        public NewContactHandler(NewContactAddedDelegate contactAdded, MAPIFolderWrapper folder, global::Microsoft.Office.Interop.Outlook.ContactItem contact)
        {
            _contactAdded = contactAdded;
            _folder = folder;
            _contact = contact;
            _contact.Write += _contactWrite;
            _contact.AfterWrite += DoContactAdded;
        }

        /// <summary>
        /// A write only marks the contact as needing a save; the added event is raised once the
        /// item also has an entry id.
        /// </summary>
        private void _contactWrite(ref bool Cancel)
        {
            this._saveNeeded = true;

            DoContactAdded();
        }

        private void DoContactAdded()
        {
            // _saved makes the event fire at most once per contact, even if the item is written
            // again later.
            if (this._saveNeeded && !this._saved &&
                !String.IsNullOrEmpty(_contact.EntryID))
            {
                _saved = true;
                ENTRYID entryID = ENTRYID.Create(_contact.EntryID);
                _contactAdded(new OutlookIntermediateContact(entryID));
            }

        }
    }
}
