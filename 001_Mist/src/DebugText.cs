/*
 * Holds on-screen debug text lines with lifetimes and draws them in one sprite batch. Add and
 * AddVariable append entries, and Update ages them and drops expired ones. Draw stacks entries
 * that have no position down the left edge and draws each one with a one-pixel black shadow.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
  public class DebugText
  {
    private class DebugTextEntry
    {
      public string Text;
      public float Duration;
      public Color? Color;
      public Vector2? Position;
    }

    private readonly List<DebugTextEntry> Entries;
    public bool IsPadded;
    private int NameLength;

    public DebugText()
    {
      Entries = new List<DebugTextEntry>();
    }

    public void Add(string text, float duration = 0.0f, Color? color = null, Vector2? position = null)
    {
      Entries.Add(new DebugTextEntry
      {
        Text = text,
        Duration = duration,
        Color = color,
        Position = position
      });
    }

    public void AddVariable(string name, object value, Color? color = null)
    {
      // NameLength only grows, so with IsPadded each name is right-aligned to the longest name
      // seen so far; for example, "fps" is padded to eight characters after "position" was added.
      if (name.Length > NameLength)
        NameLength = name.Length;
      // When no color is given, the name's hash code is passed to ColorEx.RandomPastel.
      Color newColor = color.HasValue ? color.Value : ColorEx.RandomPastel(name.GetHashCode());
      string final = name;
      if (IsPadded)
        final = name.PadLeft(NameLength);
      Add(final + ": " + value.ToString(), 0.0f, newColor);
    }

    public void Update(float time)
    {
      if (Entries.Count == 0)
        return;

      foreach (var e in Entries)
        e.Duration -= time;

      // Removal uses strictly below zero, so a zero-duration entry survives an update with time 0
      // and is dropped by the first positive step.
      Entries.RemoveAll(entry => entry.Duration < 0.0f);
    }

    public void Draw(SpriteBatch spriteBatch, bool doDraw)
    {
      if (Entries.Count == 0)
        return;

      int n = 0;
      spriteBatch.Begin();

      var font = GraphicsAssets.DefaultFont.Value.Font;
      int delta = font.LineSpacing;

      foreach (var e in Entries)
      {
        if (doDraw)
        {
          // Only entries without a position use a line slot, placed at n times the font's
          // LineSpacing.
          Vector2 position = e.Position.HasValue ? e.Position.GetValueOrDefault() : new Vector2(0.0f, (float)(n++ * delta));
          Color color1 = e.Color.HasValue ? e.Color.GetValueOrDefault() : Color.White;
          var components = color1.ToVector4();
          float transformed = (components.X + components.Y + components.Z) / 3;
          float invertedValue = 1.0f - transformed;
          Color color2 = new Color(invertedValue, invertedValue, invertedValue);
          color2.A = color1.A;
          // The shadow is drawn first, one pixel down and right, so the colored text lands on top
          // of it.
          spriteBatch.DrawString(font, e.Text, position + new Vector2(1f, 1f), Color.Black);
          spriteBatch.DrawString(font, e.Text, position, color1);
        }
      }

      spriteBatch.End();
    }
  }
}
