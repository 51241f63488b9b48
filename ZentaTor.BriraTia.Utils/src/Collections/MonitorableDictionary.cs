/*
 * Wraps a Dictionary as a MonitorableCollection of key-value pairs and exposes the wrapped
 * dictionary by its own concrete type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public class MonitorableDictionary<TKey, TValue> : MonitorableCollection<KeyValuePair<TKey, TValue>>
    {
        #region internal properties

        /// <summary>
        /// XmlSerializer skips this property; the cast throws if InternalCollection is not a
        /// Dictionary.
        /// </summary>
        [XmlIgnore]
        public Dictionary<TKey, TValue> InternalDictionary { get { return ((Dictionary<TKey, TValue>)InternalCollection); } }

        #endregion

        public MonitorableDictionary(Dictionary<TKey, TValue> AExistingDictionaryToWrap) : base(AExistingDictionaryToWrap) { }

        public MonitorableDictionary() : this(new Dictionary<TKey, TValue>()) { }
    }
}
