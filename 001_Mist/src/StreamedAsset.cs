/*
 * Pairs a value of T with the StreamedResult from producing it.
 */
namespace Mist
{
    public class StreamedAsset<T>
    {
        public T Value;
        public StreamedResult Result;
    }
}
