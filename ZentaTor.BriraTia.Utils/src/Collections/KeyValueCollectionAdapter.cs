/*
 * Presents the values of a collection of key/value pairs as a plain collection of values. A
 * caller-supplied delegate derives each value's key when adding, finding or removing. When the
 * wrapped collection is a dictionary, enumeration, copying, lookup and removal go through its
 * Values and key operations. Otherwise whole pairs are scanned or matched, and each read builds a
 * fresh list of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTor.BriraTia.Utils.Collections
{
    /// <summary>
    /// Adapter to bind a collection of keyed value pairs to just the values of that collection
    /// </summary>
    /// <typeparam name="TKey">key class of the collection to be adapted</typeparam>
    /// <typeparam name="TValue">value class of the collection to be adapted</typeparam>
    public class KeyValueCollectionAdapter<TKey, TValue> : ICollection<TValue>
    {
		/// <summary>
		/// Maps a value to the key it is stored under. It has to return the same key for the same
		/// value, or Contains and Remove will miss entries that Add inserted.
		/// </summary>
		public delegate TKey DetermineKeyFromValueDelegate(TValue value);

        private DetermineKeyFromValueDelegate _determineKeyFromValueFunction;
        private ICollection<KeyValuePair<TKey, TValue>> _collection;

        #region internal properties

        /// <summary>
        /// A snapshot of all values in the source's enumeration order, rebuilt on every access and
        /// used only when the source is not a dictionary.
        /// </summary>
        protected List<TValue> _CopiedList
        {
            get
            {
                List<TValue> result = new List<TValue>();

                foreach (KeyValuePair<TKey, TValue> pair in _collection)
                {
                    result.Add(pair.Value);
                }

                return result;  
            }
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            IDictionary<TKey, TValue> asDictionary = _collection as IDictionary<TKey, TValue>;

            if (asDictionary != null)
				return asDictionary.Values.GetEnumerator();
			return ((System.Collections.IEnumerable)_CopiedList).GetEnumerator();
        }

        #endregion

        #region IEnumerable<KeyValueCollectionAdapter<TKey, TValue>.AdaptTo> Members

        public IEnumerator<TValue> GetEnumerator()
        {
            IDictionary<TKey, TValue> asDictionary = _collection as IDictionary<TKey, TValue>;

			if (asDictionary != null)
				return asDictionary.Values.GetEnumerator();
			return _CopiedList.GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValueCollectionAdapter<TKey, TValue>.AdaptTo> Members

        /// <summary>
        /// Counts pairs, which equals the number of values enumerated because every pair yields
        /// exactly one value.
        /// </summary>
        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return _collection.IsReadOnly; }
        }

        public void Add(TValue item)
        {
            if (item == null)
                throw new ArgumentNullException("KeyValueCollectionAdapter<>.Add(null)");
            _collection.Add(new KeyValuePair<TKey, TValue>(_determineKeyFromValueFunction(item), item));
        }

        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary>
        /// A dictionary is probed by key alone, so a different value that shares the key still
        /// counts as contained. Other collections need the whole pair to match. A null item returns
        /// false without calling the delegate.
        /// </summary>
        public bool Contains(TValue item)
        {
            bool result = false;

            if (item != null)
            {
                IDictionary<TKey, TValue> asDictionary = _collection as IDictionary<TKey, TValue>;

                if (asDictionary != null)
                    result = asDictionary.ContainsKey(_determineKeyFromValueFunction(item));
                else
                    result = _collection.Contains(new KeyValuePair<TKey, TValue>(_determineKeyFromValueFunction(item), item));
            }

            return result;
        }

        public void CopyTo(TValue[] array, int arrayIndex)
        {
            IDictionary<TKey, TValue> asDictionary = _collection as IDictionary<TKey, TValue>;

			if (asDictionary != null)
				asDictionary.Values.CopyTo(array, arrayIndex);
			else
            	_CopiedList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Uses the same split as Contains. A dictionary removes whatever is stored under the
        /// derived key, while other collections remove only an equal pair.
        /// </summary>
        public bool Remove(TValue item)
        {
            bool result = false;

            if (item != null)
            {
                IDictionary<TKey, TValue> asDictionary = _collection as IDictionary<TKey, TValue>;

                if (asDictionary != null)
                    result = asDictionary.Remove(_determineKeyFromValueFunction(item));
                else
                    result = _collection.Remove(new KeyValuePair<TKey, TValue>(_determineKeyFromValueFunction(item), item));
            }

            return result;
        }

        #endregion

        public KeyValueCollectionAdapter(ICollection<KeyValuePair<TKey, TValue>> ACollection, DetermineKeyFromValueDelegate ADetermineKeyFromValueFunction)
        {
            _determineKeyFromValueFunction = ADetermineKeyFromValueFunction;
            _collection = ACollection;
        }
    }
}
