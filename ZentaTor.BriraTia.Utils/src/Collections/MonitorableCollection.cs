using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Utils.EventArgs;
using System.Runtime.CompilerServices;

namespace ZentaTor.BriraTia.Utils.Collections
{
    /// <summary>
    /// Wraps a collection and raises Changed per added or removed item; changes made straight to
    /// InternalCollection raise nothing.
    /// </summary>
    public class MonitorableCollection<T> : IMonitorableCollection<T>
    {
        private ICollection<T> _list;
        private int _changeDepth;
        private bool _changesOccurred;

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region ICollection<T> Members

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            // Always false, whatever the wrapped collection reports.
            get { return false; }
        }

        public void Add(T item)
        {
            _list.Add(item);
            OnChanged(item, ListOperation.Added);
        }

        public void Clear()
        {
            List<T> oldItems = null;

            // The old items are only copied when someone listens, so an unobserved Clear does not
            // allocate.
            if (Changed != null)
                oldItems = new List<T>(_list);
            _list.Clear();
            // One Removed event per item, raised after the clear, so handlers already see an empty
            // collection.
            if (oldItems != null)
                foreach (T item in oldItems)
                    OnChanged(item, ListOperation.Removed);
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            bool removed = _list.Remove(item);
            // Failed removals raise no event.
            if (removed)
                OnChanged(item, ListOperation.Removed);
            return removed;
        }

        #endregion

        #region IMonitorableCollection<T> Members

        /// <summary>
        /// This is the event MonitorableCollection raises when the contents of its list changes.  
        /// Clients can add a method to monitor for anticipated changes.
        /// </summary>
        public event EventHandler<ListEventArgs<T>> Changed;

        /// <summary>
        /// OnChanged will raise the list change event, unless the collection 
        /// is currently ignoring change events (during a BeginSuppressingChanges call, 
        /// an EndChanges call should always be paired with it)
        /// </summary>
        /// <param name="AListItem"></param>
        /// <param name="AOperation"></param>
        public void OnChanged(T AListItem, ListOperation AOperation)
        {
            // only allocate event arguments when the collection is being observed
            if (_changeDepth == 0)
            {
                if (Changed != null)
                    Changed(this, new ListEventArgs<T>(AListItem, AOperation));
            }
            else
                _changesOccurred = true;
        }

        /// <summary>
        /// Calls nest; events resume only when every Begin has a matching End.
        /// </summary>
        public void BeginSuppressingChanges()
        {
            _changeDepth++;
        }

        /// <summary>
        /// EndSuppressingChanges returns whether clients should refresh, since 
        /// while changes were suppressed, the list was different in at least some 
        /// fashion
        /// </summary>
        /// <returns>whether any changes during the suppress interval had occurred</returns>
        public bool EndSuppressingChanges()
        {
            bool result = false;

            // An End with no Begin throws instead of taking the depth below zero.
            if (_changeDepth > 0)
            {
                _changeDepth--;
                // Only the outermost End reports changes, so nested pairs return false.
                if (_changeDepth == 0 && _changesOccurred)
                {
                    _changesOccurred = false;   // reset for next time
                    result = true;
                }
            }
            else
                throw new ApplicationException("MonitorableCollection<T>.EndChanges() called without matching BeginChanges()");

            return result;
        }

        #endregion

        #region internal properties

        [XmlIgnore]
        public ICollection<T> InternalCollection { get { return _list; } }

        #endregion

        public MonitorableCollection(ICollection<T> AExistingListToWrap)
        {
            _list = AExistingListToWrap;
            _changeDepth = 0;
            _changesOccurred = false;
        }

        public MonitorableCollection() : this(new List<T>()) { }
    }
}
