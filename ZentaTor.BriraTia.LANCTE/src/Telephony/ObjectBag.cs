/*
 * Keeps a map, shared across threads, from non-empty string keys to non-null objects. PlaceObject
 * stores an entry, RemoveObject takes it out once with a typed cast, and Clear drops all entries.
 * All three methods lock the same dictionary, so a placement and a removal of one key never
 * interleave.
 */
using System.Collections.Generic;

using ZentaTor.BriraTia.Model.Error;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    public class ObjectBag
    {
        public void PlaceObject(string key, object o)
        {
            // Null objects are refused, so no stored entry is ever null, and default(T) from
            // RemoveObject can only mean that the key was absent.
            if (null == o)
            {
                throw new PhoneStarModelException("ObjectBag: passed in object is null! This is a bug!");
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new PhoneStarModelException("ObjectBag: passed in key is either String.Empty or null. This is a bug!");
            }
            // Placing under an existing key replaces the earlier object instead of failing.
            lock (_storage)
            {
                if (_storage.ContainsKey(key))
                {
                    _storage[key] = o;
                }
                else
                {
                    _storage.Add(key, o);
                }
            }
        }
        /// <summary>
        /// Takes the entry out of the bag; a second call with the same key gets default(T).
        /// </summary>
        public T RemoveObject<T>(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new PhoneStarModelException("ObjectBag: could not remove an object for the key specified is either String.Empty or null. This is a bug!");
            }
            T o;
            try
            {
                lock (_storage)
                {
                    if (_storage.ContainsKey(key))
                    {
                        // The cast runs before Remove, so on a type mismatch the entry stays in
                        // the bag. For example, a boxed int stored under a key and removed as long
                        // fails here, because unboxing needs the exact type.
                        o = (T)_storage[key];
                        _storage.Remove(key);
                    }
                    else
                    {
                        o = default(T);
                    }
                }
            }
            catch (System.Exception t) // using System.Exception to include 'InvalidCastException' and/or 'NullReferenceException'
            {
                throw new PhoneStarModelException("ObjectBag: could not remove an object for the type specified does not match the object type. Key: \"" + key + "\". For more information on the type, please refer to inner excpetion.", t);
            }
            return o;
        }
        public void Clear()
        {
            lock (_storage)
            {
                _storage.Clear();
            }
        }
        private Dictionary<string, object> _storage = new Dictionary<string, object>();
    }
}
