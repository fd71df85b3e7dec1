/*
 * Maps a component list to a table from type to list positions, and shares one table among lists
 * with the same layout. ComposerManager hashes the run-time type names and positions of a list and
 * caches one Composer per hash. On a miss it registers each component under its own type and under
 * every type named by its InterfaceAttribute, at that component's position. Composer stores only
 * indices, so every lookup takes the caller's list. Composition gets a new Composer after each add
 * or remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public static class ComposerManager
    {
        /// <summary>
        /// This map is shared across all callers, and every access to it happens inside the lock in
        /// GetComposer.
        /// </summary>
        private static Dictionary<ulong, Composer> ComposerMap = new Dictionary<ulong, Composer>();

        public static Composer GetComposer(List<Component> list)
        {
            const ulong OffsetBasis = 12764787846358441471;

            const ulong Multiplier = 5754853343;

            int count = list.Count;

            ulong hash = OffsetBasis;

            // Each step XORs in the hash code of the type name, then adds the position before
            // multiplying. The same types in another order therefore hash differently. The
            // arithmetic wraps modulo 2^64 in C#'s default unchecked context. An empty list hashes
            // to OffsetBasis.
            for (int i = 0; i < count; ++i)
            {
                Type type = list[i].GetType();
                // Only the short Name is hashed, so two types with the same name in different
                // namespaces contribute the same value.
                hash ^= (ulong)type.Name.GetHashCode();
                hash = (hash + (ulong)i) * Multiplier;
            }

            lock (ComposerMap)
            {
                Composer composer;

                // Only the hash is compared, so any list whose hash matches reuses the cached
                // Composer.
                if (ComposerMap.TryGetValue(hash, out composer) == false)
                {
                    composer = new Composer();

                    for (int i = 0; i < count; ++i)
                    {
                        Type type = list[i].GetType();
                        composer.AddInterface(type, i);

                        // Passing true also picks up InterfaceAttribute declared on base classes.
                        InterfaceAttribute[] interfaces = (InterfaceAttribute[])type.GetCustomAttributes(typeof(InterfaceAttribute), true);

                        for (int q = 0; q < interfaces.Length; ++q)
                        {
                            composer.AddInterface(interfaces[q].InterfaceType, i);
                        }
                    }

                    ComposerMap.Add(hash, composer);
                }

                return composer;
            }
        }
    }

    public class Composer
    {
        /// <summary>
        /// Each index list grows in the order positions were registered, which is ascending, so
        /// entry 0 is the lowest position holding that type.
        /// </summary>
        private readonly Dictionary<Type, List<int>> InterfacesToIndices = new Dictionary<Type, List<int>>();

        public Component GetComponent(Type queryType, List<Component> list)
        {
            List<int> indices;

            if (InterfacesToIndices.TryGetValue(queryType, out indices))
            {
                return list[indices[0]];
            }

            return null;
        }

        /// <summary>
        /// interfaceIndex chooses among several matches and falls back to the first when out of
        /// range. For indices [1, 4]: interfaceIndex 1 gives list[4], and 5 gives list[1].
        /// </summary>
        public Component GetComponent(Type queryType, List<Component> list, int interfaceIndex)
        {
            List<int> indices;

            if (InterfacesToIndices.TryGetValue(queryType, out indices))
            {
                if (interfaceIndex < indices.Count)
                {
                    return list[indices[interfaceIndex]];
                }
                else
                {
                    return list[indices[0]];
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up by the exact run-time type, not by interface types. It returns the component's
        /// rank among entries of that type, or 0 when it is not found.
        /// </summary>
        public int GetInterfaceIndex(Component component, List<Component> list)
        {
            Type type = component.GetType();
            List<int> indices;

            if (InterfacesToIndices.TryGetValue(type, out indices))
            {
                for (int index = 0; index < indices.Count; ++index)
                {
                    if (list[indices[index]] == component)
                    {
                        return index;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Always returns a new list, which is empty when nothing matches.
        /// </summary>
        public List<Component> GetComponents(Type queryType, List<Component> list)
        {
            List<Component> matches = new List<Component>();
            List<int> indices;

            if (InterfacesToIndices.TryGetValue(queryType, out indices))
            {
                for (int i = 0; i < indices.Count; ++i)
                {
                    matches.Add(list[indices[i]]);
                }
            }

            return matches;
        }

        public void AddInterface(Type type, int index)
        {
            List<int> indices;

            if (InterfacesToIndices.TryGetValue(type, out indices) == false)
            {
                indices = new List<int>();
                InterfacesToIndices.Add(type, indices);
            }

            indices.Add(index);
        }
    }
}
