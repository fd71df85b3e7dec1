/*
 * Shows a timed notification. Create clones the popup space into an activity and sets its text.
 * Setup queues a sequence that slides the transform to Position, optionally waits for Progress to
 * reach 1, holds for HoldTime, slides back and destroys the space. Progress resizes the child
 * doodad named "Progress".
 */
namespace Mist
{
  using Microsoft.Xna.Framework;
  using static Microsoft.Xna.Framework.MathHelper;
  using System;

  [AutoSerialize]
  public class Popup : DoodadComponent
  {
    [Property, AutoSerialize]
    public float ProgressWidth;
    [Property, AutoSerialize]
    public Vector2 Position;
    [Property, AutoSerialize]
    public float TransitionTime = 0.5f;
    [Property, AutoSerialize]
    public float HoldTime = 5.0f;

    /// <summary>
    /// Starts at 1, so a progress wait ends at once unless Progress is lowered first.
    /// </summary>
    float ProgressInternal = 1.0f;
    [Property, AutoSerialize]
    public float Progress
    {
      get { return ProgressInternal; }
      set
      {
        ProgressInternal = value;
        var area = ProgressArea;
        var sprite = ProgressSprite;
        var dimensions = area.Dimensions;
        // Example: ProgressWidth 200 and value 0.25 give width 50 and sprite offset (0.25 - 1) *
        // 200 * 0.5 = -75. The sprite's left edge stays at -100, where the full bar's left edge
        // is.
        dimensions.X = ProgressWidth * value;
        area.Dimensions = dimensions;
        sprite.Offset = new Vector2((value - 1) * ProgressWidth * 0.5f, 0.0f);
      }
    }

    public string Text
    {
      get
      {
        return TextArea.Text;
      }

      set
      {
        TextArea.Text = value;
      }
    }

    /// <summary>
    /// The child is looked up by name on every access.
    /// </summary>
    public Doodad ProgressDoodad { get { return Doodad.Children.FindChildByName("Progress"); } }
    public Doodad TextAreaDoodad { get { return Doodad.Children.FindChildByName("TextArea"); } }

    public Sprite ProgressSprite { get { return ProgressDoodad.Get<Sprite>(); } }
    public GraphicsArea ProgressArea { get { return ProgressDoodad.Get<GraphicsArea>(); } }
    public TextArea TextArea { get { return TextAreaDoodad.Get<TextArea>(); } }

    public void Setup(bool showProgress)
    {
      var transform = Owner.Get<Transform2D>();

      var sequence = new ActionSequence();
      Doodad.Actions.Add(sequence);

      // Captured before the slide-in, so the return slide goes back to the starting placement.
      var finalPos = transform.WorldPosition;

      // Slide in
      sequence.Add(new ActionProperty<Vector2>(
        () => { return transform.WorldPosition; },
        (value) => { transform.WorldPosition = value; },
        Position, TransitionTime, new EaseFn(Ease.SmoothInOut)));

      if (showProgress)
      {
        sequence.Add(new ActionWaitUntil(() =>
        {
          return Progress >= 1.0f;
        }));
      }

      // Wait and then slide back
      sequence.Add(new ActionDelay(HoldTime));
      sequence.Add(new ActionProperty<Vector2>(
        () => { return transform.WorldPosition; },
        (value) => { transform.WorldPosition = value; },
        finalPos, TransitionTime, new EaseFn(Ease.SmoothInOut)));
      // Destroys the popup's whole space, not just this doodad.
      sequence.Add(new ActionCall(Space.Destroy));
    }

    public static Popup Create(Activity activity, string text, bool showProgress)
    {
      // Returns null for a dead activity, so callers must check the result.
      if(activity.IsAlive == false)
      {
        return null;
      }
      var archetype = activity.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Game\\Popup.space");
      var space = activity.Create(archetype);
      var popup = space.FindDoodadByName("Popup").Get<Popup>();
      popup.TextArea.Text = text;

      if(showProgress)
      {
        // The progress sprite is shown only when progress is requested.
        popup.ProgressSprite.Visible = true;
      }

      popup.Setup(showProgress);
      return popup;
    }
  }
}
