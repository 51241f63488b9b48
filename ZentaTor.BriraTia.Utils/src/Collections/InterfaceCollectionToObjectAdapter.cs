using System;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTor.BriraTia.Utils.Collections
{
    /// <summary>
    /// Adapter to bind a collection of objects of a base class/interface to a collection of objects
    /// of a particular type of derived class
    /// </summary>
    /// <typeparam name="TAdaptFrom">base class/interface the interface collection to be adapted from contains</typeparam>
    /// <typeparam name="TAdaptTo">specific class the collection is to be adapted to contain</typeparam>
    public class InterfaceCollectionToObjectAdapter<TAdaptFrom, TAdaptTo> : ICollection<TAdaptTo> where TAdaptFrom : class where TAdaptTo : class
    {
        /// <summary>
        /// The wrapped collection is not copied; every change goes straight through to it.
        /// </summary>
        private ICollection<TAdaptFrom> _Collection;

        /// <summary>
        /// Rebuilt on each call, so enumeration works on a snapshot and skips items that are not
        /// TAdaptTo.
        /// </summary>
        protected List<TAdaptTo> CopiedList
        {
            get
            {
                List<TAdaptTo> result = new List<TAdaptTo>();
                TAdaptTo item;

                foreach (TAdaptFrom adaptFrom in _Collection)
                {
                    item = adaptFrom as TAdaptTo;    // will be null if AdaptFrom object is not of the necessary type

                    if (item != null)
                        result.Add(item);
                }

                return result;
            }
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
			return ((System.Collections.IEnumerable)CopiedList).GetEnumerator();
        }

        #endregion

        #region IEnumerable<TAdaptTo> Members

        public IEnumerator<TAdaptTo> GetEnumerator()
        {
            return CopiedList.GetEnumerator();
        }

        #endregion

        #region ICollection<TAdaptTo> Members

        /// <summary>
        /// Counts only the source items that are TAdaptTo, matching the number of items enumerated.
        /// </summary>
        public int Count
        {
            get { return CopiedList.Count; }
        }

        public bool IsReadOnly
        {
            get { return _Collection.IsReadOnly; }
        }

        public void Clear()
        {
            _Collection.Clear();
        }

        public void CopyTo(TAdaptTo[] array, int arrayIndex)
        {
            // Copies only the TAdaptTo items, so exactly Count elements are written.
            CopiedList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Items that are not TAdaptFrom are dropped without an error.
        /// </summary>
        public void Add(TAdaptTo item)
        {
            TAdaptFrom typesafeItem = item as TAdaptFrom;   // the TAdaptTo object must be of type TAdaptFrom (the item class must be a derived class of TAdaptFrom)
                                                            // to be added to the collection; otherwise, this whole adapter becomes moot, as we want to bind a
                                                            // collection of TAdaptFrom objects to one containing objects that derive from TAdaptFrom only
            if (typesafeItem != null)
                _Collection.Add(typesafeItem);
        }

        public bool Contains(TAdaptTo item)
        {
            TAdaptFrom typesafeItem = item as TAdaptFrom;

            // Null or unconvertible items always give false.
            return (typesafeItem != null)
                && (_Collection.Contains(typesafeItem));
        }

        public bool Remove(TAdaptTo item)
        {
            TAdaptFrom typesafeItem = item as TAdaptFrom;

            return (typesafeItem != null)
                && (_Collection.Remove(typesafeItem));
        }

        #endregion

        public InterfaceCollectionToObjectAdapter(ICollection<TAdaptFrom> ACollection)
        {
            _Collection = ACollection;
        }
    }
}
