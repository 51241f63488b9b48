/*
 * Makes a MAPI table's entry ids usable in foreach by wrapping one TableOfEntryIDsEnumerator,
 * which is created and reset when this object is constructed.
 */
using System.Collections.Generic;

using MAPI33;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    class EnumerableTableOfEntryIDs : IEnumerable<IFailableEntryID>
    {
        private TableOfEntryIDsEnumerator _enumerator;

        /// <summary>
        /// Both GetEnumerator methods return that same instance, so all enumerations share one
        /// position in the table.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IFailableEntryID> GetEnumerator()
        {
            return (this._enumerator);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this._enumerator);
        }


        public EnumerableTableOfEntryIDs(IMAPITable table)
        {
            this._enumerator = new TableOfEntryIDsEnumerator(table);
        }
    }
}
