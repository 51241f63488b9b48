/*
 * Carries one entry id read from a MAPI table, as the IFailableEntryID item that
 * TableOfEntryIDsEnumerator yields.
 */
using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    class FailableEntryID : IFailableEntryID
	{
		private ENTRYID _entryid;
		
		public void Fail()
		{
		}
		
		
		public ENTRYID EntryID
		{
			get
			{
				return this._entryid;
			}
		}
		
		#region Constructor(s)

		public FailableEntryID(ENTRYID entry_id)
		{
			this._entryid = entry_id;
		}
	
		#endregion
	}
}
