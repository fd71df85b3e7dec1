namespace Mist
{
    [Dependency(typeof(Assets))]
    public class Loaded : EngineComponent
    {
    }
}
