/*
 * Wraps a HashSet as a MonitorableCollection and exposes the wrapped set by its own concrete type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public class MonitorableHashSet<T> : MonitorableCollection<T>
    {
        #region internal properties

        [XmlIgnore]
        public HashSet<T> InternalHashSet { get { return ((HashSet<T>)InternalCollection); } }

        #endregion

        public MonitorableHashSet(HashSet<T> AExistingHashSetToWrap) : base(AExistingHashSetToWrap) { }

        /// <summary>
        /// Chains to the wrapping constructor with a new, empty HashSet.
        /// </summary>
        public MonitorableHashSet() : this(new HashSet<T>()) { }
    }
}
