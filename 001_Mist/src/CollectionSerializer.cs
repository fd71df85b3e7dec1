/*
 * Adapts any ICollection<T> to ISerialized. Writing emits each element as a bare value in
 * enumeration order, and reading appends values until the stream reports that none are left.
 */
using System.Collections.Generic;

namespace Mist
{
    public class CollectionSerializer<T> : ISerialized
    {
        public ICollection<T> Collection;
        public void Serialize(SerialStream serializer)
        {
            Serialize(serializer, Collection);
        }
        
        public static void Serialize(SerialStream serializer, ICollection<T> collection)
        {
            if (serializer.Mode == SerialMode.Writing)
            {
                foreach (var val in collection)
                    serializer.WriteValue(val);
            }
            else
            {
                // No element count is stored, so reading ends only when CanReadValue returns
                // false. Elements are added to whatever the collection already holds rather than
                // replacing it.
                while (serializer.CanReadValue())
                {
                    var val = serializer.ReadValue<T>();
                    collection.Add(val);
                }
            }
        }
    }
}
