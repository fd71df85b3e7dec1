using System;
using System.Collections.Generic;

namespace Mist
{
  // Information about the event's connection - For internal use!
  public class EventConnection
  {
    // Poor behavior strikeouts (how many runtime-errors are allowed when event-connections are executed before they are automatically removed)
    public static int BadBehaivorStrikeout = 10;
    // The Action or MethodInfo
    internal Delegate Callback;
    internal ILifespan EventListener;

    // Our source link and targte links (so we can remove ourselves when needed)
    internal LinkedListNode<EventConnection> FromLink;
    internal LinkedListNode<EventConnection> ToLink;

    // How many times has this event connection been broken in
    internal int BadBehavior = 0;

    // Removes this connection the connection list.
    public void Disconnect()
    {
      // Checking first makes Disconnect safe to call twice or from either side.
      if (FromLink.IsLinked())
        FromLink.Unlink();

      if (ToLink.IsLinked())
        ToLink.Unlink();
    }
  }
}
