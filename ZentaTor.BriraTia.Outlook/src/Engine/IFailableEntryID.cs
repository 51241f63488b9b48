/*
 * Exposes a MAPI entry identifier together with a Fail method for reporting failure.
 */
namespace ZentaTor.BriraTia.Outlook.Engine
{
    internal interface IFailableEntryID
    {
        void Fail();
        MAPI33.ENTRYID EntryID { get; }
    }
}
