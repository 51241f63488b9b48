/*
 * Wraps a SortedDictionary as a MonitorableCollection of key-value pairs and exposes the wrapped
 * dictionary by its own concrete type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public class MonitorableSortedDictionary<TKey, TValue> : MonitorableCollection<KeyValuePair<TKey, TValue>>
    {
        #region internal properties

        /// <summary>
        /// Hidden from XmlSerializer; the cast throws InvalidCastException if InternalCollection
        /// holds another collection type.
        /// </summary>
        [XmlIgnore]
        public SortedDictionary<TKey, TValue> InternalSortedDictionary { get { return ((SortedDictionary<TKey, TValue>)InternalCollection); } }

        #endregion

        public MonitorableSortedDictionary(SortedDictionary<TKey, TValue> AExistingSortedDictionaryToWrap) 
            : base(AExistingSortedDictionaryToWrap) { }

        /// <summary>
        /// Starts empty, ordering keys by the default comparer.
        /// </summary>
        public MonitorableSortedDictionary() : this(new SortedDictionary<TKey, TValue>()) { }
    }
}
