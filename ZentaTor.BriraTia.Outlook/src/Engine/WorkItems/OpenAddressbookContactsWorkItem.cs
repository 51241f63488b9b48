/*
 * Extends the address book opening item with the specific entry IDs to open from that address
 * book.
 */
using System;
using System.Collections.Generic;

using Outlook_Interop = Microsoft.Office.Interop.Outlook;

using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Error;

using ZentaTor.Localization;

using System.Windows.Threading;

using ZentaTor.BriraTia.Outlook.Contacts.Events;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class OpenAddressbookContactsWorkItem : OpenContactsWorkItem
    {
        private IEnumerable<MAPI33.ENTRYID> _entryIDs;
        public IEnumerable<MAPI33.ENTRYID> ENTRYIDs
        {
            get
            {
                return _entryIDs;
            }
        }

        /// <summary>
        /// The base constructor runs first, so a null address book fails there before entryids is
        /// checked. The sequence is stored as given and not copied, so a lazy sequence is evaluated
        /// whenever it is enumerated later.
        /// </summary>
        public OpenAddressbookContactsWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, ABContainerWrapper addressbook, IEnumerable<MAPI33.ENTRYID> entryids)
            : base(DelegateWorkItemEvent, addressbook)
        {
            if (entryids == null)
            {
                throw new NullReferenceException();
            }

            _entryIDs = entryids;
        }
    }
}
