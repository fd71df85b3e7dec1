/*
 * A dictionary that keeps its pairs in a list sorted by key, using a supplied comparer or the
 * default comparer for TKey. Add appends and then re-sorts the whole list, while key lookups use
 * the binary search in FindIndex. Duplicate keys are allowed because Add never rejects one. Keyed
 * lookups then return whichever equal entry the search meets first. Keys and Values are live
 * read-only views over the same entries, not copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public class SortedMultiList<TKey,TValue> : IDictionary<TKey,TValue>
    {
        /// <summary>
        /// A read-only view of the keys in sorted order. Every mutator throws
        /// NotSupportedException, and every read goes to the current Entries, so later changes show
        /// through.
        /// </summary>
        sealed class KeyIterator : ICollection<TKey>
        {
            public SortedMultiList<TKey,TValue> List;

            #region ICollection<TKey> Members

            public void Add(TKey item)
            {
                throw new NotSupportedException();         
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(TKey item)
            {
	            // Uses the binary search, so it agrees with ContainsKey.
	            return List.ContainsKey(item);
            }

            public void CopyTo(TKey[] array, int arrayIndex)
            {
                // The array needs room for Count keys starting at arrayIndex; otherwise the array
                // write throws.
                for (int i = 0; i < List.Entries.Count; ++i)
                {
                    array[i + arrayIndex] = List.Entries[i].Key;
                }
            }

            public int Count
            {
                get { return List.Count; }
            }

            public bool IsReadOnly
            {
            	get { return true; }
            }

            public bool Remove(TKey item)
            {
	            throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<TKey> Members

            public IEnumerator<TKey> GetEnumerator()
            {
                // Reads by index on each step, so changes made during iteration are not detected
                // the way List's own enumerator detects them.
                for(int i=0; i < List.Entries.Count; ++i)
	            {
		            yield return List.Entries[i].Key;
	            }
        	}

            IEnumerator IEnumerable.GetEnumerator()
            {
	            for(int i=0; i < List.Entries.Count; ++i)
	            {
		            yield return List.Entries[i].Key;
	            }
            }

        	#endregion
        }

        /// <summary>
        /// The value counterpart of KeyIterator, yielding values in key order.
        /// </summary>
        sealed class ValueIterator : ICollection<TValue>
        {
            public SortedMultiList<TKey, TValue> List;

            #region ICollection<TValue> Members

            public void Add(TValue item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(TValue item)
            {
                // A linear scan, because values are not sorted. Equals is called on each stored
                // value, so a stored null value throws.
                for (int i = 0; i < List.Entries.Count; ++i)
                {
                    if (List.Entries[i].Value.Equals(item))
                    {
                        return true;
                    }
                }

                return false;
            }

            public void CopyTo(TValue[] array, int arrayIndex)
            {
                for (int i = 0; i < List.Entries.Count; ++i)
                {
                    array[i + arrayIndex] = List.Entries[i].Value;
                }
            }

            public int Count
            {
                get { return List.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(TValue item)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<TValue> Members

            public IEnumerator<TValue> GetEnumerator()
            {
                for (int i = 0; i < List.Entries.Count; ++i)
                {
                    yield return List.Entries[i].Value;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                for (int i = 0; i < List.Entries.Count; ++i)
                {
                    yield return List.Entries[i].Value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Used for both sorting and searching, so the sort order and the binary search always
        /// agree.
        /// </summary>
        private Comparison<TKey> Comparer;

        public SortedMultiList()
        {
            // Default is Comparer<TKey>.Default, which uses TKey's IComparable implementation.
            Comparer = System.Collections.Generic.Comparer<TKey>.Default.Compare;
        }

        public SortedMultiList(IComparer<TKey> comparer)
        {
            Comparer = comparer.Compare;
        }

        private const int InvalidIndex = -1;

        /// <summary>
        /// Kept sorted by key after each Add. Remove and in-place replacement preserve that order.
        /// </summary>
        private List<KeyValuePair<TKey, TValue>> Entries = new List<KeyValuePair<TKey, TValue>>();

        ///<summary>
        /// Adds a value to this dictionary
        ///
        /// @param key
        /// @param value
        ///</summary>
        public void Add(TKey key, TValue value)
        {
            // Goes through the pair overload, which re-sorts.
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        private int FindIndex(TKey key)
        {
            // Binary search over the half-open range [low, high). For keys [1,3,5,7], searching 4
            // gives mid 2 (5 > 4, high = 2), then mid 1 (3 < 4, low = 2), and the loop ends with
            // InvalidIndex. For keys [2,2,2], searching 2 returns index 1, the middle duplicate.
            int low = 0;
            int high = Entries.Count;

            while (low < high)
            {
                int mid = (low + high) / 2;
                int compare = Comparer(Entries[mid].Key, key);

                if (compare < 0)
                {
                    low = mid + 1;
                }
                else if (compare > 0)
                {
                    high = mid;
                }
                else
                {
                    return mid;
                }
            }

            return InvalidIndex;
        }

        #region IDictionary<TKey,TValue> Members

        public bool ContainsKey(TKey key)
        {
            return FindIndex(key) != InvalidIndex;
        }

        public ICollection<TKey> Keys
        {
            get { return new KeyIterator() { List = this }; }
        }

        public ICollection<TValue> Values
        {
            get { return new ValueIterator() { List = this }; }
        }

        public bool Remove(TKey key)
        {
            int index = FindIndex(key);

            if (index == InvalidIndex)
            {
                return false;
            }

            // Removes only the one entry FindIndex hit; other entries with the same key stay.
            // Removal keeps the order, so no sort is needed.
            Entries.RemoveAt(index);

            return true;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = FindIndex(key);

            if (index == InvalidIndex)
            {
                value = default(TValue);
                return false;
            }

            value = Entries[index].Value;
            return true;
        }

        public TValue this[TKey key]
        {
            get
            {
                int index = FindIndex(key);

                if (index == InvalidIndex)
                {
                    // A missing key raises KeyNotFoundException.
                    throw new KeyNotFoundException();
                }

                return Entries[index].Value;
            }

            set
            {
                int index = FindIndex(key);

                if (index == InvalidIndex)
                {
                    // A new key goes through Add and is sorted into place.
                    Add(key, value);
                    return;
                }

                // Replaces only the entry found, in place. The key compares equal, so the order
                // still holds.
                Entries[index] = new KeyValuePair<TKey, TValue>(key, value);
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // The new pair is appended and the whole list is sorted on every call. List.Sort is
            // not stable, so entries with equal keys may change relative order on each add.
            Entries.Add(item);

            Entries.Sort((xPair, yPair) => Comparer(xPair.Key, yPair.Key));
        }

        public void Clear()
        {
            Entries.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // A linear search with default equality on the whole pair, not the binary search.
            return Entries.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            Entries.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Entries.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes the first pair equal on both key and value, found by linear search.
            return Entries.Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Returns List's enumerator, which throws if the list is changed during enumeration.
            return Entries.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        #endregion
    }
}
