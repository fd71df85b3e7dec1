/*
 * Registers the game's pixel-related asset types with the asset system, then loads a fixed set of
 * required resources into static handles that other code reads directly. Initialize registers
 * every pixel type through PixelRegistry and then maps each file extension to a data type on
 * Assets. Only after all components have initialized does OnAllComponentsInitialized load the
 * resources, each by path under "Game\\". Until that second phase runs, the static handle fields
 * are still null. Get loads any other pixel by name through the engine's Assets instance, using
 * the same path pattern.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  /// <summary>
  /// Both lifecycle methods dereference the Assets handle, so the Assets component has to be
  /// present alongside this one.
  /// </summary>
  [Dependency(typeof(Assets))]
  public class PixelAssets : EngineComponent
  {

    public static readonly string ChunkExtension = "pixelChunk";

    /// <summary>
    /// These "None" handles come from the Game\\None.* files and are kept apart from the Default
    /// handles below.
    /// </summary>
    public static IHandle<CloneableResource<Pixel>> NonePixel;
    public static IHandle<CharacterAnimationsResource> NoneCharacterAnimations;
    public static IHandle<PixelSoundEventResource> NonePixelSoundEvent;
    public static IHandle<StatusEffectResource> NoneStatusEffect;

    /// <summary>
    /// Loaded from Game\\Default.pixel and Game\\Block.pixel in OnAllComponentsInitialized.
    /// </summary>
    public static IHandle<CloneableResource<Pixel>> DefaultPixel;
    public static IHandle<CloneableResource<Pixel>> DefaultBlock;

    //Pixels embedded into the game itself.
    public static IHandle<CloneableResource<Pixel>> Fire;
    public static IHandle<CloneableResource<Pixel>> Lightning;

    public static IHandle<CloneableResource<Pixel>> AcidAsh;
    public static IHandle<CloneableResource<Pixel>> Grass;
    public static IHandle<CloneableResource<Pixel>> Dirt;
    public static IHandle<CloneableResource<Pixel>> Shale;
    public static IHandle<CloneableResource<Pixel>> SolidStone;
    public static IHandle<CloneableResource<Pixel>> Sand;
    public static IHandle<CloneableResource<Pixel>> SandStone;
    public static IHandle<CloneableResource<Pixel>> Wood;
    public static IHandle<CloneableResource<Pixel>> EternalFlame;
    public static IHandle<CloneableResource<Pixel>> SolidCloud;


    /// <summary>
    /// Doodad templates are mixed in with the pixel handles here, and InstaBomb is a pixel despite
    /// its position in the list.
    /// </summary>
    public static IHandle<CloneableResource<Doodad>> HudCoin;
    public static IHandle<CloneableResource<Doodad>> ItemElement;
    public static IHandle<CloneableResource<Pixel>> InstaBomb;
    public static IHandle<CloneableResource<Doodad>> FloatingText;

    

    public static IHandle<CharacterAnimationsResource> DefaultCharacterAnimations;
    public static IHandle<PixelSoundEventResource> DefaultPixelSoundEvent;
    public static IHandle<Texture2DResource> DefaultPixelIcon;
    public static IHandle<CloneableResource<Doodad>> DefaultNetworkProxy;
    public static IHandle<StatusEffectResource> DefaultStatusEffect;
    /// <summary>
    /// Filled from Game\\Physical.statusEffect; the field name is used as it stands.
    /// </summary>
    public static IHandle<StatusEffectResource> PhyiscalStatusEffect;

    /// <summary>
    /// Resolved against the sibling Assets component and kept current by RefreshHandles.
    /// </summary>
    ComponentHandle<Assets> Assets;

    public override void Initialize()
    {
      base.Initialize();

      // Pixel types are registered before the asset types, so they are known before any .pixel
      // file can be loaded.
      PixelRegistry.RegisterAllPixelTypes();

      var assets = Assets.Handle;
      // The first argument of each call matches the extension used in the load paths below, for
      // example "pixel" for "Game\\Fire.pixel". Pixel is registered as cloneable, while the other
      // three are direct types.
      assets.AddCloneableDataType<Pixel>("pixel", "Pixel Types");
      assets.AddDirectDataType<CharacterAnimationsResource>("characterAnimations", "Character Animations");
      assets.AddDirectDataType<PixelSoundEventResource>("pixelSoundEvent", "Pixel Sound Events");
      assets.AddDirectDataType<StatusEffectResource>("statusEffect", "Status Effects");
    }

    /// <summary>
    /// Loading waits for this phase so that every component, including Assets, has finished
    /// Initialize. Every load is a required one.
    /// </summary>
    public override void OnAllComponentsInitialized()
    {
      base.OnAllComponentsInitialized();

      var assets = Assets.Handle;
      DefaultPixelIcon = assets.LoadRequiredResource<Texture2DResource>("Game\\UiIconDefault.png");

      NonePixel = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\None.pixel");
      NoneCharacterAnimations = assets.LoadRequiredResource<CharacterAnimationsResource>("Game\\None.characterAnimations");
      NonePixelSoundEvent = assets.LoadRequiredResource<PixelSoundEventResource>("Game\\None.pixelSoundEvent");
      NoneStatusEffect = assets.LoadRequiredResource<StatusEffectResource>("Game\\None.statusEffect");


      DefaultCharacterAnimations = assets.LoadRequiredResource<CharacterAnimationsResource>("Game\\Default.characterAnimations");
      DefaultPixelSoundEvent = assets.LoadRequiredResource<PixelSoundEventResource>("Game\\Default.pixelSoundEvent");
      FloatingText = assets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\FloatingText.doodad");
      DefaultNetworkProxy = assets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\NetworkSpriteProxy.doodad");
      DefaultStatusEffect = assets.LoadRequiredResource<StatusEffectResource>("Game\\Default.statusEffect");
      PhyiscalStatusEffect = assets.LoadRequiredResource<StatusEffectResource>("Game\\Physical.statusEffect");

      DefaultPixel = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Default.pixel");
      DefaultBlock = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Block.pixel");

      Fire = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Fire.pixel");
      Lightning = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Lightning.pixel");
      AcidAsh = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\AcidAsh.pixel");
      InstaBomb = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\InstaBomb.pixel");

      Grass = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Grass.pixel");
      Dirt = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Dirt.pixel");
      Shale = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Shale.pixel");
      SolidStone = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\SolidStone.pixel");
      Sand = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Sand.pixel");
      SandStone = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\SandStone.pixel");
      Wood = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\Wood.pixel");
      EternalFlame = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\EternalFlame.pixel");
      SolidCloud = assets.LoadRequiredResource<CloneableResource<Pixel>>("Game\\SolidCloud.pixel");

      HudCoin = assets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\HudCoin.doodad");
      ItemElement = assets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\ItemElement.doodad");
    }

    /// <summary>
    /// Get("Sand") builds "Game\\Sand.pixel", the same path the Sand field is loaded from. Because
    /// the method is static, it reaches Assets through Engine.Instance rather than through the
    /// component's own handle.
    /// </summary>
    public static IHandle<CloneableResource<Pixel>> Get(string asset)
    {
      return Engine.Instance.Get<Assets>().LoadRequiredResource<CloneableResource<Pixel>>("Game\\" + asset + ".pixel");
    }

    /// <summary>
    /// The sibling Assets handle is refreshed after the base refresh so that it stays valid.
    /// </summary>
    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);
      Assets.RefreshSibling(info);
    }
  }
}
