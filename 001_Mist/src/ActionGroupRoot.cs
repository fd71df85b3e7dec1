/*
 * Makes a group that never completes, even when it has no children.
 */
namespace Mist
{
  public class ActionGroupRoot : ActionGroup
  {
    protected override bool CanDie { get { return false; } }
  }
}
