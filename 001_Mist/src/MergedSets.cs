/*
 * Set-difference helpers that compare a previous set with a new one and return, as lists, what
 * disappeared or what appeared.
 */
using Mist;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public static class MergedSets<T>
    {
        /// <summary>
        /// Returns the items of oldValues that are missing from newValues, in oldValues'
        /// enumeration order; e.g. old {a,b} and new {b,c} give [a].
        /// </summary>
        public static List<T> GetValuesRemoved(HashSet<T> oldValues, HashSet<T> newValues)
        {
            List<T> removed = new List<T>();

            foreach (var value in oldValues)
            {
                if (!newValues.Contains(value))
                {
                    removed.Add(value);
                }
            }

            return removed;
        }

        /// <summary>
        /// Mirror of GetValuesRemoved: old {a,b} and new {b,c} give [c]; neither set is modified.
        /// </summary>
        public static List<T> GetValuesAdded(HashSet<T> oldValues, HashSet<T> newValues)
        {
            List<T> added = new List<T>();

            foreach (var value in newValues)
            {
                if (!oldValues.Contains(value))
                {
                    added.Add(value);
                }
            }

            return added;
        }
    }
}
