using Mist;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public static class MergedSets<T>
    {
        public static List<T> GetValuesRemoved(HashSet<T> oldValues, HashSet<T> newValues)
        {
            List<T> removed = new List<T>();

            foreach (var oldDoodad in oldValues)
            {
                if (!newValues.Contains(oldDoodad))
                {
                    removed.Add(oldDoodad);
                }
            }

            return removed;
        }

        public static List<T> GetValuesAdded(HashSet<T> oldValues, HashSet<T> newValues)
        {
            List<T> added = new List<T>();

            foreach (var oldDoodad in newValues)
            {
                if (!oldValues.Contains(oldDoodad))
                {
                    added.Add(oldDoodad);
                }
            }

            return added;
        }
    }
}
