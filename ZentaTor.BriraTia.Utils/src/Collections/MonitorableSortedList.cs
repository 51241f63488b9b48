/*
 * Wraps a SortedList as a MonitorableCollection of key-value pairs and exposes the wrapped list by
 * its own concrete type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public class MonitorableSortedList<TKey, TValue> : MonitorableCollection<KeyValuePair<TKey, TValue>>
    {
        #region internal properties

        [XmlIgnore]
        public SortedList<TKey, TValue> InternalSortedList { get { return ((SortedList<TKey, TValue>)InternalCollection); } }

        #endregion

        public MonitorableSortedList(SortedList<TKey, TValue> AExistingSortedListToWrap) : base(AExistingSortedListToWrap) { }

        /// <summary>
        /// Chains with a new, empty SortedList that orders keys by the default comparer.
        /// </summary>
        public MonitorableSortedList() : this(new SortedList<TKey, TValue>()) { }
    }
}
