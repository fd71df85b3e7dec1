/*
 * Decides whether an object counts as alive: null never does, and a non-ILifespan object always
 * does.
 */
using System.Linq;

namespace Mist
{
  public static class ObjectLife
  {
    public static bool IsAlive(object obj)
    {
      if (obj == null)
        return false;

      var lifespan = obj as ILifespan;
      return lifespan == null || lifespan.IsAlive;
    }

    public static bool IsAlive(ILifespan lifespan)
    {
      return lifespan != null && lifespan.IsAlive;
    }
  }
}
