namespace Mist
{
/// <summary>
/// Info for how this engine talks on the network.
/// </summary>
public class NetworkInfo : ActivityComponent
{
  /// <summary>
  /// Unique "name" of the game, probably based on the game title.
  /// </summary>
  [Property]
  public string UniqueName;

  /// <summary>
  /// The port this game uses.
  /// </summary>
  [Property]
  public int Port;

  public override void Serialize(SerialStream serializer)
  {
    base.Serialize(serializer);
    // If no values are stored, these defaults are used: the name "Mist" and port 44359.
    serializer.Member("UniqueName", ref UniqueName, "Mist");
    serializer.Member("Port", ref Port, 44359);
  }
}
}
