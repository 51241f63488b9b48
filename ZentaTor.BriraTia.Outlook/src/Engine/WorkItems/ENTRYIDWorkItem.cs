/*
 * A delegate work item that also carries the MAPI entry ID of the object its work delegate should
 * act on.
 */
using MAPI33;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal class ENTRYIDWorkItem : DelegateWorkItem
    {
        private MAPI33.ENTRYID _EntryID;
        public MAPI33.ENTRYID EntryID { get { return _EntryID; } }

        public ENTRYIDWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, MAPI33.ENTRYID entryid) :
            base(DelegateWorkItemEvent)
        {
            _EntryID = entryid;
        }
    }
}
