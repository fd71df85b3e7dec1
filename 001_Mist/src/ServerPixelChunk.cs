/*
 * Holds a 128 by 128 grid of color names for one chunk and converts it to and from a run-length
 * serial form. That form is a palette of distinct names, followed by runs of start cell, palette
 * index and length in row-major order. Empty cells are null and are never written.
 */
using System.Collections.Generic;
using Lidgren.Network;
using System;

namespace Mist
{
    public class ServerPixelChunk : ISerialized
    {
        public const int Size = 128;

        /// <summary>
        /// Clients that were told about this chunk; used to relay pixel edits and to decide whether
        /// chunks can be dropped.
        /// </summary>
        public HashSet<Client> ClientsThatKnowAboutMe = new HashSet<Client>();
        /// <summary>
        /// Flat array of 16384 entries with cell (x, y) at x + y * 128; null means empty.
        /// </summary>
        public string[] PixelArray2D = new string[Size * Size];
        /// <summary>
        /// True by default so deserialized chunks count as loaded; GetChunk sets it false on
        /// placeholders.
        /// </summary>
        public bool HasData = true;
        public bool ShouldServerSaveChunk;

        public void Serialize(SerialStream serializer)
        {
            if (serializer.Mode == SerialMode.Reading)
            {
                var colors = serializer.ReadValue<int>(0);

                var indexToColor = new Dictionary<int, string>();
                for (int i = 0; i < colors; ++i)
                {
                    var colorName = serializer.ReadValue<string>("Game\\Block.pixel");
                    indexToColor.Add(i, colorName);
                }

                while (serializer.CanReadValue())
                {
                    var start = serializer.ReadValue<IntVec2>(new IntVec2(0, 0));
                    var userColorIndex = serializer.ReadValue<int>(0);
                    var userCount = serializer.ReadValue<int>(0);

                    // The start is wrapped into 0..127 on each axis; C# % keeps the sign, so -1
                    // stays -1 and then becomes 127.
                    start.X %= Size;
                    start.Y %= Size;
                    if (start.X < 0) { start.X += Size; }
                    if (start.Y < 0) { start.Y += Size; }

                    // The index must be in the palette, or the lookup throws.
                    var userColor = indexToColor[userColorIndex];

                    // A run fills consecutive array cells and can cross into the next row, which
                    // matches the writer carrying runs across row ends.
                    int arrayStart = start.X + start.Y * Size;
                    while (userCount > 0)
                    {
                        PixelArray2D[arrayStart] = userColor;
                        arrayStart += 1;
                        userCount -= 1;
                    }
                }
            }
            else
            {
                HashSet<string> uniqueColors = new HashSet<string>();
                Dictionary<string, int> colorToIndex = new Dictionary<string, int>();

                // Find all unique colors
                foreach (var color in PixelArray2D)
                {
                    if (color != null)
                    {
                        uniqueColors.Add(color);
                    }
                }

                // Assign all colors an index (and write the color name at the same time)
                int currentColor = 0;
                // Palette order is the set's enumeration order, and indices are assigned in that
                // same pass, so the written names and the indices used in runs agree.
                serializer.WriteValue<int>(uniqueColors.Count);
                foreach (var color in uniqueColors)
                {
                    serializer.WriteValue<string>(color);
                    colorToIndex.Add(color, currentColor);
                    currentColor += 1;
                }

                // Iterate over each pixel
                string lastColorName = null;
                int lastCount = 0;
                // Example: if row 0 begins A, A, empty, B, this writes run (0,0) with A's index
                // and count 2, then run (3,0) with B's index and count 1. A run still open at x =
                // 127 continues into the next row.
                for (int y = 0; y < Size; ++y)
                {
                    for (int x = 0; x < Size; ++x)
                    {
                        var arrayIndex = x + y * Size;
                        var nextColorName = PixelArray2D[arrayIndex];

                        if (nextColorName != null)
                        {
                            if (lastColorName != nextColorName)
                            {
                                if (lastColorName != null)
                                {
                                    serializer.WriteValue<int>(lastCount);
                                    lastCount = 0;
                                }

                                serializer.WriteValue<IntVec2>(new IntVec2(arrayIndex % Size, arrayIndex / Size));
                                serializer.WriteValue<int>(colorToIndex[nextColorName]);
                            }
                            lastCount += 1;
                            lastColorName = nextColorName;
                        }
                        else
                        {
                            // Add last count
                            if (lastColorName != null)
                            {
                                serializer.WriteValue<int>(lastCount);
                                lastCount = 0;
                                lastColorName = null;
                            }
                        }
                    }
                }

                // Closes a run that reaches the last cell.
                if (lastColorName != null)
                {
                    serializer.WriteValue<int>(lastCount);
                }
            }
        }
    }
}
