using System;

using ZentaTor.BriraTia.Outlook.Service.Events;
using ZentaTor.BriraTia.Outlook.Contacts;
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    internal class NewContactHandler
    {
        private MAPIFolderWrapper _folder;
        private global::Outlook.ContactItem _contact;
        private bool _saved;
        private bool _saveNeeded;
        // Delegate instance of CA Delegate for Contact
        private NewContactAddedDelegate _contactAdded = null;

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
