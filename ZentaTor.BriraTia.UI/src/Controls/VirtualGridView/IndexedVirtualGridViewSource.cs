using System.Collections.Generic;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    /// <summary>
    /// Wraps a VirtualGridViewSource and remembers which grid item stands for which model item,
    /// so items can be removed by the model item.
    /// </summary>
    public class IndexedVirtualGridViewSource<T>
    {
        private VirtualGridViewSource _source;
        private Dictionary<T, IGuiVirtualizable> _items = new Dictionary<T, IGuiVirtualizable>();

        public IndexedVirtualGridViewSource(VirtualGridViewSource source)
        {
            _source = source;
        }

        public VirtualGridViewSource UnderlyingSource
        {
            get { return _source; }
        }

        public void Add(T item, IGuiVirtualizable v)
        {
            _items.Add(item, v);
            _source.Add(v);
        }

        public void Insert(int index, T item, IGuiVirtualizable v)
        {
            _items.Add(item, v);
            _source.Insert(index, v);
        }

        /// <summary>
        /// An item that is not in the source is ignored.
        /// </summary>
        public void Remove(T item)
        {
            IGuiVirtualizable v;
            if (_items.TryGetValue(item, out v))
            {
                _items.Remove(item);
                _source.Remove(v);
            }
        }

        public void Clear()
        {
            _items.Clear();
            _source.Clear();
        }
    }
}
