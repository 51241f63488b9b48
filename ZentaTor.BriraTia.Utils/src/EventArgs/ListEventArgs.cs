/*
 * Read-only event data that pairs a list item with the operation applied to it, as raised by
 * MonitorableCollection's Changed event.
 */
using System;

namespace ZentaTor.BriraTia.Utils.EventArgs
{
    public class ListEventArgs<T> : System.EventArgs
    {
        private T _ListItem;
        private ListOperation _Operation;

        public ListOperation Operation { get { return _Operation; } }

        public T Item { get { return _ListItem; } }

        public ListEventArgs(T AListItem, ListOperation AOperation)
        {
            _Operation = AOperation;
            _ListItem = AListItem;
        }
    }
}
