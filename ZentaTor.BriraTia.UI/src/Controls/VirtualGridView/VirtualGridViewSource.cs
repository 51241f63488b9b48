using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    /// <summary>
    /// The ordered items a VirtualGridView shows. Each item sits in a VirtualGridViewSourceNode of
    /// a doubly linked chain that caches its top offset; a node whose predecessors changed is made
    /// dirty, so its offset is recomputed when next read.
    /// </summary>
    public class VirtualGridViewSource : IEnumerable<IGuiVirtualizable>
    {
        public delegate int VirtualGridViewSourceComparerDelegate(IGuiVirtualizable a, IGuiVirtualizable b);

        private List<VirtualGridViewSourceNode> _nodes = new List<VirtualGridViewSourceNode>();

        public event EventHandler<ListModifiedEventArgs> ItemAdded;
        public event EventHandler<ListModifiedEventArgs> ItemRemoved;
        public event EventHandler ItemUpdated;
        public event EventHandler Cleared;

        public int Count
        {
            get { return _nodes.Count; }
        }

        public IGuiVirtualizable this[int index]
        {
            get { return _nodes[index].Virtualizable; }
        }

        /// <summary>
        /// Sum of all item heights: the bottom of the last node.
        /// </summary>
        public int TotalHeight
        {
            get
            {
                if (_nodes.Count == 0)
                    return 0;
                VirtualGridViewSourceNode last = _nodes[_nodes.Count - 1];
                return last.Location + last.Virtualizable.ViewHeight;
            }
        }

        private void _makeDirtyFrom(int index)
        {
            for (int i = index; i < _nodes.Count; i++)
            {
                _nodes[i].MakeDirty();
            }
        }

        private int _indexOf(IGuiVirtualizable v)
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].Virtualizable == v)
                    return i;
            }
            return -1;
        }

        private void _handleViewUpdated(object sender, GuiVirtualizableStateChangedEventArgs e)
        {
            int index = _indexOf(sender as IGuiVirtualizable);
            if (index < 0)
                return;
            // The item's own top is unchanged; every later one moves by the height difference.
            _makeDirtyFrom(index + 1);
            if (ItemUpdated != null)
                ItemUpdated(this, EventArgs.Empty);
        }

        public void Add(IGuiVirtualizable v)
        {
            Insert(_nodes.Count, v);
        }

        public void Insert(int index, IGuiVirtualizable v)
        {
            VirtualGridViewSourceNode prev = index > 0 ? _nodes[index - 1] : null;
            VirtualGridViewSourceNode next = index < _nodes.Count ? _nodes[index] : null;
            VirtualGridViewSourceNode node = new VirtualGridViewSourceNode(v, prev, next, index);
            _nodes.Insert(index, node);
            _makeDirtyFrom(index + 1);
            v.ViewUpdated += _handleViewUpdated;
            if (ItemAdded != null)
                ItemAdded(this, new ListModifiedEventArgs(node));
        }

        /// <summary>
        /// Removing an item that is not in the source does nothing.
        /// </summary>
        public void Remove(IGuiVirtualizable v)
        {
            int index = _indexOf(v);
            if (index < 0)
                return;
            VirtualGridViewSourceNode node = _nodes[index];
            // Read before unlinking, so the node keeps its place for the ItemRemoved handlers.
            int location = node.Location;
            node.Removed();
            _nodes.RemoveAt(index);
            _makeDirtyFrom(index);
            v.ViewUpdated -= _handleViewUpdated;
            if (ItemRemoved != null)
                ItemRemoved(this, new ListModifiedEventArgs(node));
        }

        public void Clear()
        {
            foreach (VirtualGridViewSourceNode node in _nodes)
            {
                node.Virtualizable.ViewUpdated -= _handleViewUpdated;
            }
            _nodes.Clear();
            if (Cleared != null)
                Cleared(this, EventArgs.Empty);
        }

        /// <summary>
        /// Like List.BinarySearch: the index of an item comparing equal, otherwise the bitwise
        /// complement of the index where v would be inserted to keep the order.
        /// </summary>
        public int BinarySearch(IGuiVirtualizable v, VirtualGridViewSourceComparerDelegate comparer)
        {
            int lo = 0;
            int hi = _nodes.Count - 1;
            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                int order = comparer(_nodes[mid].Virtualizable, v);
                if (order == 0)
                    return mid;
                if (order < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            return ~lo;
        }

        /// <summary>
        /// The node covering the pixel offset px; the first node for offsets above the top, null
        /// past the bottom.
        /// </summary>
        internal VirtualGridViewSourceNode GetNodeByLocation(int px)
        {
            if (_nodes.Count == 0 || px >= TotalHeight)
                return null;
            if (px < 0)
                return _nodes[0];
            int lo = 0;
            int hi = _nodes.Count - 1;
            while (lo < hi)
            {
                int mid = lo + ((hi - lo + 1) >> 1);
                if (_nodes[mid].Location <= px)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return _nodes[lo];
        }

        public IGuiVirtualizable GetVirtualizableByControl(Control control)
        {
            foreach (VirtualGridViewSourceNode node in _nodes)
            {
                if (node.Virtualizable.View == control)
                    return node.Virtualizable;
            }
            return null;
        }

        public IEnumerator<IGuiVirtualizable> GetEnumerator()
        {
            foreach (VirtualGridViewSourceNode node in _nodes)
            {
                yield return node.Virtualizable;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
