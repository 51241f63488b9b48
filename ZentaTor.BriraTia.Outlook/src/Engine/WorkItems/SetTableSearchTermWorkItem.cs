/*
 * Parameter holder for applying a search term to a MAPI table, along with the callback to be told
 * of the outcome.
 */
using System;
using System.Windows.Threading;

using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Engine.Events;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    /// <summary>
    /// When enqueued this work item applies "search_term" to "_table".
    /// </summary>
    internal class SetTableSearchTermWorkItem : DelegateWorkItem
    {
        private MAPITableWrapper _table;
        public MAPITableWrapper Table
        {
            get { return _table; }
        }

        private string _searchTerm;
        public string SearchTerm
        {
            get { return _searchTerm; }
        }

        private MAPITableWrapperSearchTermDelegate _callback;
        public MAPITableWrapperSearchTermDelegate Callback
        {
            get { return _callback; }
        }

        /// <summary>
        /// The table and the callback must be non-null, or an ArgumentNullException is thrown. The
        /// search term is not checked, so a null or empty term is stored as passed, and its meaning
        /// is left to whatever handles the item.
        /// </summary>
        public SetTableSearchTermWorkItem(DelegateWorkItemEvent DelegateWorkItemEvent, MAPITableWrapper table, string search_term, MAPITableWrapperSearchTermDelegate callback)
            : base(DelegateWorkItemEvent)
        {
            if (table == null || callback == null)
            {
                throw new ArgumentNullException();
            }
            _table = table;
            _searchTerm = search_term;
            _callback = callback;
        }
    }
}
