using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  // Spawns blurs when the game object is moving.
  [Dependency(typeof(Sprite))]
  public class MotionBlur : DoodadComponent
  {
    [Property]
    public float FadeTime;

    [Property]
    public float AlphaScale;

    [Property]
    public float RequiredMoveDelta;

    Vector2 LastWorldPosition;

    public override void Initialize()
    {
      base.Initialize();

      ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      if (!Active)
        return;

      var transform = Owner.Get<Transform2D>();
      var sprite = Owner.Get<Sprite>();
      var area = Owner.Get<GraphicsArea>();

      if (!sprite.Visible)
        return;

      var pos = transform.WorldPosition;

      // LastWorldPosition starts at the zero vector and is only updated when a blur spawns. Small
      // per-frame moves therefore add up until the total distance reaches the threshold.
      if (Vector2.Distance(pos, LastWorldPosition) < RequiredMoveDelta)
        return;

      // Spawn a new motion blur.
      var blurObj = Space.Create(GraphicsAssets.MotionBlurFader);
      var blurTransform = blurObj.Get<Transform2D>();
      var blurSprite = blurObj.Get<Sprite>();
      var blurArea = blurObj.Get<GraphicsArea>();
      var fader = blurObj.Get<MotionBlurFader>();

      fader.FadeTime = FadeTime;

      blurTransform.WorldPosition = transform.WorldPosition;
      blurTransform.WorldRotationRadians = transform.WorldRotationRadians;
      blurTransform.ZValue = transform.ZValue;

      var newColor = sprite.Color.ToVector4();
      // Only alpha is scaled: an opaque sprite with the default 0.4 gives a ghost at alpha 0.4.
      newColor.W *= AlphaScale;

      blurSprite.AnimateFrames = false;
      blurSprite.AnimationSpeedModifier = 0;
      blurSprite.Source = sprite.Source;
      blurSprite.Color = new Color(newColor);
      // Drawables with equal LayerDepth are sorted by ascending Priority and drawn in that order.
      // One less therefore puts the ghost underneath the source sprite.
      blurSprite.Priority = sprite.Priority - 1;
      blurSprite.Options = sprite.Options;
      blurSprite.Mode = sprite.Mode;
      blurSprite.CurrentFrame = sprite.CurrentFrame;

      blurArea.Dimensions = area.Dimensions;

      LastWorldPosition = pos;
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("FadeTime", ref FadeTime, 1);
      serializer.Member("AlphaScale", ref AlphaScale, 0.4f);
      serializer.Member("RequiredMoveDelta", ref RequiredMoveDelta, 0.5f);
    }

  }

  [Dependency(typeof(Sprite))]
  public class MotionBlurFader : DoodadComponent
  {
    public float FadeTime = 1;

    public override void Initialize()
    {
      base.Initialize();

      ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      var sprite = Owner.Get<Sprite>();

      var color = sprite.Color.ToVector4();

      // Alpha drops by 1/FadeTime per second of scaled time. A ghost starting at 0.4 with FadeTime
      // 1 vanishes after about 0.4 seconds.
      color.W -= e.ScaledFrameTime * (1.0f / FadeTime);

      if (color.W < 0)
      {
        sprite.Visible = false;
        Owner.Destroy();
      }
      else
        sprite.Color = new Color(color);
    }
  }
}
