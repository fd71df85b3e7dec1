/*
 * Declares the option enums for pixel painting tools, each marked PropertyEnum: which chunks an
 * edit touches, paint mode, brush shape and shift direction. It also declares two plain value
 * structs, one describing a pixel within a group and one describing a sampled pixel position.
 */
using System;

namespace Mist
{
  [PropertyEnum]
  public enum ChunksAffected
  {
    AllChunksRight,
    AllChunksLeft,
    AllChunksAbove,
    AllChunksBelow,
    AllChunks,
    VerticalChunks,
    HorizontalChunks,
    SingleChunk,
  }

  [PropertyEnum]
  public enum PaintingMode
  {
    Normal,
    Overwrite,
    Replace,
  }

  [PropertyEnum]
  public enum PaintingBrush
  {
    Square,
    Circle,
  }

  [PropertyEnum]
  public enum ShiftDirection
  {
    Right,
    Left,
    Up,
    Down,
  }

  public struct PixelGroupPoint
  {
    public PixelMeta Meta;
    public IHandle<CloneableResource<Pixel>> PixelType;
    public IntVec2 LocalPosition;
    /// <summary>
    /// Local and world positions are stored separately, so a point can be placed both inside its
    /// group and in the world without recomputing either.
    /// </summary>
    public IntVec2 WorldPosition;
    public int Index;
  }

  public struct PixelSamplePoint
  {
    public IntVec2 Position;
    public int Index;
    public bool IsBorder;
  }
}
