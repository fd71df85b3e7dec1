namespace Mist
{
	/// <summary>
	/// Carries the owning game into Engine.Serialize through the serializer's context stack.
	/// </summary>
	public class EngineContext
	{
		public MistGame Owner;
	}
}
