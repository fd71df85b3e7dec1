namespace Mist
{
    /// <summary>
    /// This class simply exists so that I know which entities should be considered as "Interactors".
    /// </summary>
    public class Interactor : DoodadComponent
    {
    }
}
