/*
 * A holder for one event value that coroutine code can fill or read.
 */
namespace Mist
{
    public class CoroutineEvent<T> where T : BaseEvent<T>
    {
        public T Event;
    }
}
