/*
 * Abstract component holding a movement vector and a control flag, with jump start and end hooks
 * that do nothing by default.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  /**************************************************************************************************/
  public abstract class Vehicle : DoodadComponent
  {
    public Vector2 Movement;
    
    public bool Controlled;

    public virtual void StartJump()
    {
    }

    public virtual void EndJump()
    {
    }
  }
}
