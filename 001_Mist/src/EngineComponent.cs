namespace Mist
{
	public class EngineComponent : Component, IEngineReference
	{
		/// <summary>
		/// Throws InvalidCastException when Owner is not an Engine.
		/// </summary>
		public Engine Engine { get { return (Engine)Owner; } }
	}
}
