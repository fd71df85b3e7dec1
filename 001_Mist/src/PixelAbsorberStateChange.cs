namespace Mist
{
  /// <summary>
  /// The pixel absorber state change.
  /// </summary>
  [Dependency(typeof(PixelAbsorber))]
  public class PixelAbsorberStateChange : PixelComponent
  {
    /// <summary>Gets or sets the change at absorb percentage.</summary>
    [Property]
    public float ChangeAtAbsorbPercent;

    /// <summary>Gets or sets the mode.</summary>
    [Property]
    public AbsorberMode Mode;

    /// <summary>Gets or sets the change into.</summary>
    [Property]
    public IHandle<CloneableResource<Pixel>> ChangeInto;

    /// <summary>
    /// The interaction handler.
    /// </summary>
    private PixelInteractionHandler<AbsorbInteractionDetails> InteractionHandler;

    /// <summary>The get info.</summary>
    /// <param name="handledTypes">The handled types.</param>
    /// <returns>The GetInfo <see cref="string"/>.</returns>
    public override string GetInfo(System.Collections.Generic.HashSet<System.Type> handledTypes)
    {
      if (this.ChangeInto != null)
        return "Changes into " + this.ChangeInto.Value.Identifier.FriendlyNameWithSpaces + " when it gets full";
      return "Dies when it gets full";
    }

    /// <summary>The initialize.</summary>
    public override void Initialize()
    {
      base.Initialize();
      this.InteractionHandler =
        this.Owner.Get<PixelAbsorber>().Registry.AddInteractionHandler(this.GetInteractionThreaded);
    }

    /// <summary>The destroy.</summary>
    public override void Destroy()
    {
      base.Destroy();
      this.Owner.Get<PixelAbsorber>().Registry.RemoveInteractionHandler(this.InteractionHandler);
    }

    /// <summary>The get performance cost.</summary>
    /// <returns>The GetPerformanceCost <see cref="float"/>.</returns>
    public override float GetPerformanceCost()
    {
      return 3.0f;
    }

    /// <summary>The details.</summary>
    /// <param name="details">The details.</param>
    /// <returns>The <see cref="PixelActionFn"/>.</returns>
    private PixelActionFn GetInteractionThreaded(AbsorbInteractionDetails details)
    {
      // The action can run after this component is gone, hence the liveness check.
      var action = (PixelActionFn)(() =>
                                     {
                                       if (!ObjectLife.IsAlive(this))
                                       {
                                         return;
                                       }

                                       if (this.ChangeInto != null)
                                       {
                                         this.Grid.ConvertPixelInto(this.Pixel, this.ChangeInto);
                                       }
                                       else
                                       {
                                         this.Pixel.Destroy();
                                       }
                                     });

      // In High mode the change happens at or above the threshold, in Low mode at or below it.
      // Either way it fires each time the absorber reports a change.
      if (this.Mode == AbsorberMode.High)
      {
        if (details.NewAbsorbPercent >= this.ChangeAtAbsorbPercent)
        {
          return action;
        }
      }
      else
      {
        if (details.NewAbsorbPercent <= this.ChangeAtAbsorbPercent)
        {
          return action;
        }
      }

      return null;
    }

    /// <summary>The serialize.</summary>
    /// <param name="serializer">The serializer.</param>
    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("ChangeAtAbsorbPercent", ref this.ChangeAtAbsorbPercent, 1f);
      serializer.Member("Mode", ref this.Mode, AbsorberMode.High);
      serializer.Member("ChangeInto", ref this.ChangeInto, null);
    }
  }
}
