/*
 * Plain data: a shape's width, height, per-cell collision flags and penetration vectors.
 */
using Microsoft.Xna.Framework;
using System.Dynamic;

namespace Mist
{
  public class CollisionShape
  {
    public int Width;
    public int Height;
    public bool[] CollisionMap;
    public Vector2[] PenetrationVectors;
  }
}
