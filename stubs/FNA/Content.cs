// Stands in for the XNA 4.0 API (FNA): content loading of fonts and effects from .xnb placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
  public class ContentManager
  {
    readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

    internal ContentManager() { }

    public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
    {
      ServiceProvider = serviceProvider;
      RootDirectory = rootDirectory;
    }

    public IServiceProvider ServiceProvider { get; }

    public string RootDirectory { get; set; } = "";

    // The file <RootDirectory>/<name>.xnb must exist; its content is not read.
    public T Load<T>(string assetName)
    {
      object asset;
      if (loaded.TryGetValue(assetName, out asset))
        return (T)asset;
      var path = Path.Combine(RootDirectory, assetName + ".xnb");
      if (!File.Exists(path))
        throw new FileNotFoundException("No .xnb file for " + assetName, path);
      if (typeof(T) == typeof(Effect))
        asset = new Effect(null);
      else
        asset = new SpriteFont();
      loaded[assetName] = asset;
      return (T)asset;
    }

    public void Unload() { loaded.Clear(); }
  }
}
