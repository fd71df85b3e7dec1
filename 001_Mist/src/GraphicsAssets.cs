/*
 * Registers the graphics resource types with the asset manager, then loads a fixed set of
 * placeholder and default resources into static handles. Initialize maps file extensions and
 * folders to resource types and their loaders. OnAllComponentsInitialized runs after every
 * component has initialized and fills the static handles, which other classes use as serialization
 * defaults. The asset manager calls both loader methods, passing null on first load or the
 * previous handle on reload; reusing that handle means existing references see the new content.
 */
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  [Dependency(typeof(Assets))]
  [Dependency(typeof(Graphics))]
  public class GraphicsAssets : EngineComponent
  {
    /// <summary>
    /// These None and Default handles stay null until OnAllComponentsInitialized has run.
    /// </summary>
    public static IHandle<Texture2DResource> NoneTexture2D;
    public static IHandle<BorderedSpriteResource> NoneBorderedSprite;
    public static IHandle<AnimationResource> NoneAnimation;
    public static IHandle<FontResource> NoneFont;
    public static IHandle<SpriteSheetResource> NoneSpriteSheet;
    public static IHandle<GradientResource> NoneGradient;

    public static IHandle<Texture2DResource> DefaultTexture2D;
    public static IHandle<BorderedSpriteResource> DefaultBorderedSprite;
    public static IHandle<AnimationResource> DefaultAnimation;
    public static IHandle<FontResource> DefaultFont;
    public static IHandle<SpriteSheetResource> DefaultSpriteSheet;
    public static IHandle<GradientResource> DefaultGradient;

    public static IHandle<CloneableResource<Doodad>> MotionBlurFader;

    ComponentHandle<Assets> AssetManager;
    ComponentHandle<Graphics> Graphics;

    public override void Initialize()
    {
      base.Initialize();

      var assets = AssetManager.Handle;
      assets.AddResourceInterface<IDisplay2DResource>();
      assets.AddResourceInterface<Texture2DResource>();
      // Each extension gets its own Texture2DResource subclass, so the generic loader creates the
      // matching type.
      assets.AddResourceType<JpgTexture2DResource>("jpg", "Textures", LoadTexture2DResource<JpgTexture2DResource>, null, false);
      assets.AddResourceType<PngTexture2DResource>("png", "Textures", LoadTexture2DResource<PngTexture2DResource>, null, false);
      assets.AddResourceType<FontResource>("xnb", "Fonts", LoadFontResource, null, false);

      // These registrations give no loader method; SpriteSheetResource, for one, reads its fields
      // in its own Serialize.
      assets.AddDirectDataType<SpriteSheetResource>("spritesheet", "Sprite Sheets");
      assets.AddDirectDataType<BorderedSpriteResource>("borderedsprite", "Bordered Sprites");
      assets.AddDirectDataType<AnimationResource>("animation", "Animations");
      assets.AddDirectDataType<GradientResource>("gradient", "Gradients");
    }

    public override void OnAllComponentsInitialized()
    {
      base.OnAllComponentsInitialized();

      var assets = AssetManager.Handle;
      NoneTexture2D = assets.LoadRequiredResource<Texture2DResource>("Core\\None.png");
      NoneBorderedSprite = assets.LoadRequiredResource<BorderedSpriteResource>("Core\\None.borderedsprite");
      // Fonts come from the Content folder because LoadFontResource reads them through the XNA
      // content manager rather than a raw file stream.
      NoneFont = assets.LoadRequiredResource<FontResource>("Content\\None.xnb");
      NoneSpriteSheet = assets.LoadRequiredResource<SpriteSheetResource>("Core\\None.spritesheet");
      NoneAnimation = assets.LoadRequiredResource<AnimationResource>("Core\\None.animation");
      NoneGradient = assets.LoadRequiredResource<GradientResource>("Core\\None.gradient");

      DefaultTexture2D = assets.LoadRequiredResource<Texture2DResource>("Core\\Default.png");
      DefaultBorderedSprite = assets.LoadRequiredResource<BorderedSpriteResource>("Core\\Default.borderedsprite");
      DefaultFont = assets.LoadRequiredResource<FontResource>("Content\\Default.xnb");
      DefaultSpriteSheet = assets.LoadRequiredResource<SpriteSheetResource>("Core\\Default.spritesheet");
      DefaultAnimation = assets.LoadRequiredResource<AnimationResource>("Core\\Default.animation");
      DefaultGradient = assets.LoadRequiredResource<GradientResource>("Core\\Default.gradient");
      MotionBlurFader = assets.LoadRequiredResource<CloneableResource<Doodad>>("Core\\MotionBlurFader.doodad");
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);

      AssetManager.RefreshSibling(info);
      Graphics.RefreshSibling(info);
    }

    /// <summary>
    /// Loads an image file into a Texture2D on the graphics device. On first load a new
    /// TextureResourceType is created. On reload the previous handle is reused and its CPU-side
    /// cache is cleared; if it held a cache, that cache is refilled from the old texture, which is
    /// still assigned, before the new texture replaces it.
    /// </summary>
    public IHandle<Resource> LoadTexture2DResource<TextureResourceType>(ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous)
      where TextureResourceType : Texture2DResource, new()
    {
      var graphics = Graphics.Handle;
      IHandle<Texture2DResource> textureResource;
      bool hadCachedTexture = false;
      if (previous == null)
      {
        textureResource = (IHandle<Texture2DResource>)new TextureResourceType().Handle;
      }
      else
      {
        textureResource = (IHandle<Texture2DResource>)previous;
        // This is checked before FlushCache, since the flush leaves the cache null either way.
        hadCachedTexture = textureResource.Value.DataCache != null;
        textureResource.Value.FlushCache();
      }

      // If there was a texture cached we recache it here as we are
      // about to dispose the old one and stream in a new one. We
      // don't want to try to access the new one and fail because
      // of a race.
      if (hadCachedTexture)
      {
        textureResource.Value.GetTextureData(true);
      }

      // The file is opened read-only with shared read access, and the stream is closed when the
      // using block exits after the return.
      using (SafeFileStream stream = assets.RawOpen(identifier, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        textureResource.Value.Texture = Texture2D.FromStream(graphics.Device, stream);
        textureResource.Value.Texture.Name = identifier.FriendlyName;
        return textureResource;
      }
    }

    /// <summary>
    /// Loads a SpriteFont through an XNA ContentManager, which takes an asset name without its
    /// extension, relative to its root directory; for example, "Default.xnb" becomes "Default".
    /// </summary>
    public IHandle<Resource> LoadFontResource(ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous)
    {
      IHandle<FontResource> fontResource;
      ContentManager content = assets.Content;

      var filename = identifier.File.Name;
      // The DebugDraw font library entry is served by the default font file.
      if (identifier.FullLibraryName == "Content\\DebugDraw.xnb")
      {
        filename = "Default.xnb";
      }

      if (previous == null)
      {
        var resource = new FontResource();
        fontResource = (IHandle<FontResource>)resource.Handle;
      }
      else
      {
        // A separate content manager has an empty cache, so the following Load reads the file
        // again while the assets held by the shared manager stay loaded.
        content = new ContentManager(assets.Content.ServiceProvider, assets.Content.RootDirectory);
        fontResource = (IHandle<FontResource>)previous;
      }

      fontResource.Value.Font = content.Load<SpriteFont>(Path.GetFileNameWithoutExtension(filename));

      return fontResource;
    }
  }
}
