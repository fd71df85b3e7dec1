namespace Mist
{
    /// <summary>
    /// A composition that also holds a list of actions. The owner runs them: Engine.Update, the
    /// space update, or an ActionUpdater component on a doodad.
    /// </summary>
    public abstract class ActionComposition : Composition
    {
        public readonly ActionGroupRoot Actions = new ActionGroupRoot();
    }
}
