/*
 * Parameter holder for reading a slice of a MAPI table. It keeps the table, the start index, the
 * number of rows and the callback that receives the found contacts.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Engine.Events;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    /// <summary>
    /// When enqueued this work item gets the entryids of "count" consecutive
    /// outlook contacts, starting from "first_index" in "_table".
    /// The found contacts are then passed to "_callback".
    /// </summary>
    internal class GetContactsFromTableWorkItem : DelegateWorkItem
    {
        private MAPITableWrapper _table;
        public MAPITableWrapper Table
        {
            get { return _table; }
        }

        private int _first_index;
        public int FirstIndex
        {
            get { return _first_index; }
        }

        private int _count;
        public int Count
        {
            get { return _count; }
        }

        private MAPITableWrapperGetContactsDelegate _callback;
        public MAPITableWrapperGetContactsDelegate Callback
        {
            get { return _callback; }
        }

        /// <summary>
        /// The table and the callback are required, and a null for either throws before any field
        /// is set. The index and count are stored unchecked, so first_index 20 with count 10 asks
        /// for the entries at 20 through 29.
        /// </summary>
        public GetContactsFromTableWorkItem(DelegateWorkItemEvent DelegateWorkItemWorkEvent, MAPITableWrapper table, int first_index, int count, MAPITableWrapperGetContactsDelegate callback)
            : base(DelegateWorkItemWorkEvent )
        {
            if (table == null || callback == null )
            {
                throw new ArgumentNullException();
            }
            _table = table;
            _first_index = first_index;
            _count = count;
            _callback = callback;
        }
    }
}
