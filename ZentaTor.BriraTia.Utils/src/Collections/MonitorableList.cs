/*
 * Narrows MonitorableCollection to wrap a List, so InternalList can return the wrapped list typed
 * as List while change monitoring works unchanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public class MonitorableList<T> : MonitorableCollection<T>
    {
        #region internal properties

        [XmlIgnore]
        public List<T> InternalList { get { return (List<T>)InternalCollection; } }

        #endregion

        public MonitorableList(List<T> AExistingListToWrap) : base(AExistingListToWrap) { }

        public MonitorableList() : this(new List<T>()) { }
    }
}
