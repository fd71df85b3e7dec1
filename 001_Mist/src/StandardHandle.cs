/*
 * Extension helpers for handles, plus a plain settable handle. The two type lookups build closed
 * generic types with MakeGenericType once per value type, cache them in dictionaries and lock each
 * dictionary around its check-and-add.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    public static class HandleEx
    {
        public static bool IsValid<T>(this IHandle<T> self) where T : class
        {
            // A null handle counts as invalid rather than throwing.
            return self != null && self.Value != null;
        }

        static Dictionary<Type, Type> InterfaceHandleTypes = new Dictionary<Type, Type>();

        public static Type GetInterfaceHandleType(this Type valueType)
        {
            lock (InterfaceHandleTypes)
            {
                Type output;

                // Example: FontResource becomes IHandle<FontResource> on the first call, and later
                // calls return the cached Type.
                if (!InterfaceHandleTypes.TryGetValue(valueType, out output))
                {
                    output = typeof(IHandle<>).MakeGenericType(valueType);
                    InterfaceHandleTypes.Add(valueType, output);
                }

                return output;
            }
        }

        static Dictionary<Type, Type> StandardHandleTypes = new Dictionary<Type, Type>();

        public static Type GetStandardHandleType(Type valueType)
        {
            lock (StandardHandleTypes)
            {
                Type output;

                if (!StandardHandleTypes.TryGetValue(valueType, out output))
                {
                    output = typeof(StandardHandle<>).MakeGenericType(valueType);
                    StandardHandleTypes.Add(valueType, output);
                }

                return output;
            }
        }
    }

    public class StandardHandle<T> : IHandle<T>
    {
        public StandardHandle(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
