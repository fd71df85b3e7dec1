/*
 * Adapts any object to ISerialized by serializing its marked members through reflection.
 */
namespace Mist
{
    public class DummyISerialized : ISerialized
    {
        public object Instance;

        public void Serialize(SerialStream serializer)
        {
            serializer.AutoSerializeProperties(Instance);
        }
    }
}
