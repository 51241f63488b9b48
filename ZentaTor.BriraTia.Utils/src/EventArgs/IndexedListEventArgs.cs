/*
 * Extends ListEventArgs with the position of the affected item. The two-argument constructor
 * stores -1 when no index is supplied.
 */
using System;

namespace ZentaTor.BriraTia.Utils.EventArgs
{
    public class IndexedListEventArgs<T> : ListEventArgs<T>
    {
        #region Public properties

        private int _ItemIndex;

        public int ItemIndex { get { return _ItemIndex; } }
        #endregion

        public IndexedListEventArgs(T AListItem, ListOperation AOperation) : this(AListItem, AOperation, -1) { }

        public IndexedListEventArgs(T AListItem, ListOperation AOperation, int AItemIndex)
            : base(AListItem, AOperation)
        {
            _ItemIndex = AItemIndex;
        }
    }
}
