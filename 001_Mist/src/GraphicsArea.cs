/*
 * Keeps a width and height centred on the owner's Transform2D world position, so every corner is
 * derived on demand rather than stored. Changing Dimensions raises AreaChanged, but only when the
 * value actually differs. The four corner properties read through GetCorner. They write through
 * SetCorner, which both resizes the area and moves the transform.
 * Graphics.GenerateGraphicRectangle reads HalfDimensions and the same transform to build a screen
 * rectangle.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  public class GraphicsAreaEvent : BaseEvent<GraphicsAreaEvent>
  {
    public GraphicsArea Area;
  }

  [Dependency(typeof(Transform2D))]
  public partial class GraphicsArea : DoodadComponent
  {
    internal ComponentHandle<Transform2D> Transform;

    // +x extends to the right.
    // +y extends up.
    static readonly Vector2 DefaultDimensions = new Vector2(100, 100);

    Vector2 DimensionsInternal;

    [Property]
    public Vector2 Dimensions
    {
      get
      {
        return DimensionsInternal;
      }
      set
      {
        // Skipping equal values means re-assigning the same size, as Serialize does on every pass,
        // sends no AreaChanged event.
        if (DimensionsInternal == value)
          return;

        DimensionsInternal = value;

        SendEvent(this, Events.AreaChanged, new GraphicsAreaEvent()
        {
          Area = this
        });
      }
    }

    [Property]
    public Vector2 HalfDimensions
    {
      get
      {
        return Dimensions / 2;
      }
      set
      {
        Dimensions = value * 2;
      }
    }

    [Property]
    public Vector2 WorldRightTop
    {
      get
      {
        return GetCorner(1, 1);
      }
      set
      {
        SetCorner(value, 1, 1);
      }
    }

    [Property]
    public Vector2 WorldLeftTop
    {
      get
      {
        return GetCorner(-1, 1);
      }
      set
      {
        SetCorner(value, -1, 1);
      }
    }

    [Property]
    public Vector2 WorldRightBottom
    {
      get
      {
        return GetCorner(1, -1);
      }
      set
      {
        SetCorner(value, 1, -1);
      }
    }

    [Property]
    public Vector2 WorldLeftBottom
    {
      get
      {
        return GetCorner(-1, -1);
      }
      set
      {
        SetCorner(value, -1, -1);
      }
    }

    Vector2 GetCorner(int signX, int signY)
    {
      var half = HalfDimensions;
      // The sign pair picks the corner: for example, (1, -1) is right-bottom, which is the centre
      // plus (+half.X, -half.Y).
      return Transform.Handle.WorldPosition + new Vector2(signX * half.X, signY * half.Y);
    }

    /// <summary>
    /// Moves one corner to a world position while the opposite corner stays where it is.
    /// </summary>
    void SetCorner(Vector2 corner, int signX, int signY)
    {
      // The opposite corner must be read before Dimensions changes, because GetCorner depends on
      // the current size. Example: centre (0,0), size (100,100), and WorldRightTop set to (30,70).
      // The opposite corner is (-50,-50), the size becomes (80,120), and the centre becomes
      // (-10,10).
      var opposite = GetCorner(-signX, -signY);
      Dimensions = new Vector2(signX * (corner.X - opposite.X), signY * (corner.Y - opposite.Y));
      Transform.Handle.WorldPosition = (corner + opposite) / 2;
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);

      Transform.RefreshSibling(info);
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      // Loaded values go through the Dimensions setter, so loading a different size also raises
      // AreaChanged.
      Dimensions = serializer.Property("Dimensions", Dimensions, DefaultDimensions);
    }

    public static class Events
    {
      public static readonly Event<GraphicsAreaEvent> AreaChanged = new Event<GraphicsAreaEvent>(false);
    }
  }
}
