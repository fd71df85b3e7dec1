/*
 * A dictionary stored as a plain list of pairs in insertion order, searched linearly with
 * Key.Equals on every lookup. Add appends without checking for an existing key. Duplicates can
 * therefore be stored, and lookups then see only the first one. As a List it also exposes index
 * access and list methods next to the IDictionary members.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mist
{
    public class ListDictionary<Key, Value> : List<KeyValuePair<Key, Value>>, IDictionary<Key, Value>
    {
        public Value this[Key key]
        {
            // A missing key raises a plain Exception, not KeyNotFoundException.
            get
            {
                foreach(KeyValuePair<Key, Value> x in this)
                {
                    // Equals is called on the stored key, so a stored null key throws here.
                    if(x.Key.Equals(key))
                    {
                        return x.Value;
                    }
                }

                throw new Exception("Key not found");
            }

            // Replaces an existing key; a missing key is added.
            set
            {
                for(int i = 0; i < Count; ++i)
                {
                    if(this[i].Key.Equals(key))
                    {
                        // Only the first matching pair is replaced, at its current position.
                        this[i] = new KeyValuePair<Key, Value>(key, value);
                        return;
                    }
                }

                Add(key, value);
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<Key> Keys
        {
            // Returns a new snapshot list, so editing it does not change the dictionary.
            get
            {
                List<Key> list = new List<Key>();

                foreach (KeyValuePair<Key, Value> x in this)
                {
                    list.Add(x.Key);
                }

                return list;
            }
        }

        public ICollection<Value> Values
        {
            // Also a snapshot in insertion order, which can include values under duplicate keys.
            get
            {
                List<Value> list = new List<Value>();

                foreach (KeyValuePair<Key, Value> x in this)
                {
                    list.Add(x.Value);
                }

                return list;
            }
        }

        public void Add(Key key, Value value)
        {
            base.Add(new KeyValuePair<Key, Value>(key, value));
        }

        public bool ContainsKey(Key key)
        {
            foreach (KeyValuePair<Key, Value> x in this)
            {
                if (x.Key.Equals(key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes only the first pair with a matching key and shifts later pairs down.
        /// </summary>
        public bool Remove(Key key)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].Key.Equals(key))
                {
                    RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public bool TryGetValue(Key key, out Value value)
        {
            // The first match wins. A miss sets value to default and returns false.
            foreach (KeyValuePair<Key, Value> x in this)
            {
                if (x.Key.Equals(key))
                {
                    value = x.Value;
                    return true;
                }
            }

            value = default(Value);

            return false;
        }
    }
}
