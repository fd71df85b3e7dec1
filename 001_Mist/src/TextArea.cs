/*
 * Lays out and draws text inside the sibling GraphicsArea and maps between character indices and
 * positions. Each Draw and each position query first rebuilds Lines through GenerateLines, either
 * splitting at newlines or word wrapping against the area width. ComputeLineInfo then fills in
 * each line's text, size and offset from the area centre, with Y growing upward. Draw turns those
 * offsets into world positions through the transform and draws a shadow, an eight-copy border and
 * the text. Lines is shared state rebuilt on every call, so no layout carries over between calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    [Interface(typeof(StandardGraphic))]
    public class TextArea : StandardGraphic
    {
        [Property]
        public IHandle<FontResource> Font;

        /// <summary>
        /// Backing field; Serialize writes it directly, which skips the setter's normalisation.
        /// </summary>
        string TextInternal;

        [Property]
        public string Text
        {
            get { return TextInternal; }
            set
            {
                // Null and whitespace-only input are stored as the empty string, so a set never
                // leaves Text null; for example "  \t" becomes "".
                if (string.IsNullOrWhiteSpace(value))
                    value = string.Empty;

                TextInternal = value;
            }
        }

        [Property]
        public bool WordWrap;

        [Property]
        public bool Clipped;

        [Property]
        public VerticalAlignment Vertical;

        [Property]
        public HorizontalAlignment Horizontal;

        [Property]
        public TextEffect TextTransform;

        [Property]
        public Vector2 Scale;

        [Property]
        public float LineSpacing;

        [Property]
        public Vector2 ShadowOffset;

        [Property]
        public Color ShadowColor;

        [Property]
        public float Border;

        [Property]
        public Color BorderColor;

        /// <summary>
        /// Layout result, cleared and rebuilt on each draw or query; Start and End of each entry
        /// index into Text, with End exclusive.
        /// </summary>
        List<LineInfo> Lines = new List<LineInfo>();

        private void GenerateLines()
        {
            Lines.Clear();

            if (WordWrap)
                GenerateFromWrappedLines();
            else
                GenerateFromNewLines();
        }

        private void GenerateFromNewLines()
        {
            // The CRLF separator comes before the single characters so that CRLF gives one break,
            // not two. Start and End are the line's character range in Text, separator excluded.
            var lines = Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();

            int start = 0;
            foreach (var l in lines)
            {
                int end = start + l.Length;
                Lines.Add(new LineInfo { Text = l, Start = start, End = end });
                // Steps over the separator, two characters for CRLF and one otherwise. For
                // "ab\r\ncd" the first line is 0..2 and the next starts at 4.
                start = end + (end + 1 < Text.Length && Text[end] == '\r' && Text[end + 1] == '\n' ? 2 : 1);
            }
        }

        /// <summary>
        /// Scans one word from startIndex; End is exclusive and includes a trailing space, tab or
        /// newline, and Result says why the scan stopped. Each character is measured as
        /// Start..End+1 before it is taken, so a word wider than areaWidth stops at the last
        /// character that fits with Result Ignore, and End equals Start when even the first
        /// character is too wide.
        /// </summary>
        private ParseInfo ParseNextWord(int startIndex, float areaWidth, string text)
        {
            ParseInfo info = new ParseInfo();
            info.Start = startIndex;
            info.End = startIndex;

            while (info.End < text.Length)
            {
                var r = text[info.End];

                if (MeasureToEnd(info.Start, info.End + 1).X > areaWidth)
                {
                    info.Result = ParseResult.Ignore;
                    return info;
                }

                switch (r)
                {
                    case '\r':
                        // A CR directly followed by LF does not end the word, so the next pass
                        // takes the LF and both characters land in the same word.
                        if (info.End + 1 >= text.Length || text[info.End + 1] != '\n')
                            info.Result = ParseResult.Newline;
                        break;
                    case '\n':
                        info.Result = ParseResult.Newline;
                        break;
                    case '\x09':
                    case ' ':
                        info.Result = ParseResult.Ignore;
                        break;
                    case '\x0B':
                        // Vertical Tab
                        break;
                    case '\x0C':
                        // Form Feed
                        break;
                }

                ++info.End;

                // Any result other than NotSet ends the scan, with the current character already
                // counted.
                if (info.Result != ParseResult.NotSet)
                    break;
            }

            // The text ran out without a separator.
            if (info.Result == ParseResult.NotSet)
                info.Result = ParseResult.EndOfText;

            return info;
        }

        /// <summary>
        /// Greedy wrapping: start is the current line's first index and split is the last word
        /// boundary seen. When adding a word overflows the width, the line closes at split and the
        /// next one begins there. Example: if "hello " fits but "hello world" does not, the lines
        /// are 0..6 and 6..11, and the space stays on the first line.
        /// </summary>
        private void GenerateFromWrappedLines()
        {
            Vector2 dimensions = Area.Handle.Dimensions;
            int parsed = 0;
            int start = 0;
            int split = 0;
            bool skipping = false;

            while (parsed < Text.Length)
            {
                var info = ParseNextWord(parsed, dimensions.X, Text);
                parsed = info.End;

                // if the start and end are the same, it means we could
                // not parse a char because the spacing is too large
                if (info.Start == info.End)
                {
                    // A single character wider than the area would never advance parsed, so layout
                    // is abandoned with no lines.
                    Lines.Clear();
                    return;
                }

                // check to make sure we aren't overflowing the width just because of a new character
                if (MeasureToEnd(start, info.End).X > dimensions.X)
                {
                    Lines.Add(new LineInfo { Start = start, End = split });
                    start = split;
                }

                // A newline closes the line just after the separator characters, so they stay
                // inside that line's range.
                if (info.Result == ParseResult.Newline)
                {
                    // if we are skipping the new line (ex. \r\n combination)...
                    if (skipping)
                        skipping = false;
                    else
                        split = info.End;

                    Lines.Add(new LineInfo { Start = start, End = split });
                    start = split;
                }
                else if (!skipping)
                    split = info.End;
            }

            Lines.Add(new LineInfo { Start = start, End = split });
        }

        private Vector2 RawMeasure(string text)
        {
            return Font.Value.Font.MeasureString(text);
        }

        private Vector2 RawMeasureLength(int start, int length)
        {
            return RawMeasure(Text.Substring(start, length));
        }

        private Vector2 RawMeasureToEnd(int start, int end)
        {
            return RawMeasure(Text.Substring(start, end - start));
        }

        private Vector2 MeasureLength(int start, int length)
        {
            return Measure(Text.Substring(start, length));
        }

        private Vector2 MeasureToEnd(int start, int end)
        {
            return Measure(Text.Substring(start, end - start));
        }

        /// <summary>
        /// Scale multiplies width and height separately.
        /// </summary>
        private Vector2 Measure(string text)
        {
            return RawMeasure(text) * Scale;
        }

        private float GetLineSpacing()
        {
            // Scaled line advance; ComputeLineInfo moves each line down by this much.
            return Font.Value.Font.LineSpacing * Scale.Y;
        }

        public Vector2 GetWorldPositionFromCharacter(CharacterPosition position)
        {
            var matrix = Transform.Handle.ToWorld;
            return Vector2.Transform(GetLocalPositionFromCharacter(position), matrix);
        }

        public Vector2 GetLocalPositionFromCharacter(CharacterPosition position)
        {
            GenerateLines();
            ComputeLineInfo();

            if (position.Character < 0)
                position.Character = 0;

            if (position.Character > Text.Length)
                position.Character = Text.Length;

            foreach (var l in Lines)
            {
                if (position.Character < l.End || (position.Character == l.End && !position.NextLine))
                {
                    // X is the line's left edge (centre minus half the width) plus the width of
                    // the text before the character.
                    var len = MeasureToEnd(l.Start, position.Character);
                    return new Vector2(l.Offset.X - l.Size.X / 2.0f + len.X, l.Offset.Y);
                }
            }

            if (Lines.Count != 0)
            {
                var l = Lines[Lines.Count - 1];
                // Fallback for indices past every line. X is the line's right edge, the centre
                // plus half the width.
                return new Vector2(l.Offset.X + l.Size.X / 2.0f, l.Offset.Y);
            }

            return Vector2.Zero;
        }

        public CharacterPosition GetCharacterFromWorldPosition(Vector2 positionWorld)
        {
            // Inverting ToWorld brings the point into the local space the line offsets use.
            var matrix = Matrix.Invert(Transform.Handle.ToWorld);
            var positionLocal = Vector2.Transform(positionWorld, matrix);
            return GetCharacterFromLocalPosition(positionLocal);
        }

        /// <summary>
        /// Works in the y-up local space, where each line owns the band from half a line spacing
        /// below its centre to half above. A point above the first band returns a default position,
        /// and one at or below the last band's bottom returns the end of the last line.
        /// </summary>
        public CharacterPosition GetCharacterFromLocalPosition(Vector2 positionLocal)
        {
            GenerateLines();
            ComputeLineInfo();

            CharacterPosition output = new CharacterPosition();

            if (Lines.Count == 0)
                return output;

            float halfLineSpacing = GetLineSpacing() * 0.5f;

            var firstLine = Lines[0];
            var lastLine = Lines[Lines.Count - 1];
            float topExtent = firstLine.Offset.Y + halfLineSpacing;
            float bottomExtent = lastLine.Offset.Y - halfLineSpacing;

            if (positionLocal.Y > topExtent)
                return output;

            if (positionLocal.Y <= bottomExtent)
            {
                output.Character = lastLine.End;
                // An empty last line reports NextLine, so the caret maps onto that line and not
                // the previous line's end.
                output.NextLine = lastLine.Start == lastLine.End;
                return output;
            }

            foreach (var l in Lines)
            {
                float lt = l.Offset.Y + halfLineSpacing;
                float lb = l.Offset.Y - halfLineSpacing;

                if (positionLocal.Y <= lt && positionLocal.Y > lb)
                {
                    float left = l.Offset.X - l.Size.X / 2.0f;
                    float right = l.Offset.X + l.Size.X / 2.0f;

                    if (positionLocal.X < left)
                    {
                        // Left of the text maps to the line start, marked NextLine so it lands on
                        // this line rather than the previous line's end.
                        output.Character = l.Start;
                        output.NextLine = true;
                        return output;
                    }

                    if (positionLocal.X > right)
                    {
                        output.Character = l.End;
                        output.NextLine = l.Start == l.End;
                        return output;
                    }

                    float pos = positionLocal.X - left;
                    Vector2 lastLength = Vector2.Zero;

                    // Grows the measured prefix one character at a time until it passes the point,
                    // then picks the nearer boundary. Example: prefixes 8 and 14 wide with the
                    // point at 10 give d0 = 4 and d1 = 2, so the earlier boundary, i - 1, wins.
                    for (int i = l.Start + 1; i <= l.End; ++i)
                    {
                        var length = MeasureToEnd(l.Start, i);

                        if (length.X > pos)
                        {
                            float d0 = length.X - pos;
                            float d1 = pos - lastLength.X;

                            if (d0 < d1)
                                output.Character = i;
                            else
                                output.Character = i - 1;

                            output.NextLine = output.Character == l.Start;
                            return output;
                        }

                        lastLength = length;
                    }

                    output.Character = l.End;
                    output.NextLine = l.Start == l.End;
                    return output;
                }
            }

            return output;
        }

        /// <summary>
        /// Offsets are line centres relative to the area centre, with Y up and each next line one
        /// spacing lower. Vertical sets the first line's centre, and any value not listed, such as
        /// Center, leaves it at 0. Example with area height 100, spacing 20 and 3 lines: Top gives
        /// 40, 20, 0; Bottom gives 0, -20, -40, so the last line's lower edge meets -50; TrueCenter
        /// gives 20, 0, -20.
        /// </summary>
        private void ComputeLineInfo()
        {
            Vector2 dimensions = Area.Handle.Dimensions;
            Vector2 offset = Vector2.Zero;

            // blockHeight is the height of the whole block. For example, with 3 lines at spacing 20
            // it is 60.
            float blockHeight = Lines.Count * GetLineSpacing();
            float halfLineSpacing = GetLineSpacing() * 0.5f;

            switch (Vertical)
            {
                case VerticalAlignment.Top:
                    offset.Y += dimensions.Y / 2.0f - halfLineSpacing;
                    break;
                case VerticalAlignment.Bottom:
                    offset.Y += -dimensions.Y / 2.0f + blockHeight - halfLineSpacing;
                    break;
                case VerticalAlignment.TrueCenter:
                    offset.Y += blockHeight * 0.5f - halfLineSpacing;
                    break;
            }

            foreach (var l in Lines)
            {
                // Line text is cut from Text here and then case-transformed, replacing any text
                // set during generation.
                l.Text = Text.Substring(l.Start, l.End - l.Start);

                if (TextTransform == TextEffect.Uppercase)
                    l.Text = l.Text.ToUpperInvariant();
                else if (TextTransform == TextEffect.Lowercase)
                    l.Text = l.Text.ToLowerInvariant();

                var lineDimensions = Measure(l.Text);
                var halfDimensions = new Vector2();

                // DrawString applies the scale to the origin as well, so the origin stays in
                // unscaled font units; dividing by Scale.X undoes the scaling done in Measure.
                halfDimensions.X = lineDimensions.X / (2.0f * Scale.X);
                halfDimensions.Y = Font.Value.Font.LineSpacing / 2.0f;

                offset.X = 0;

                // Center is not listed and keeps X at 0, which centres the line on the area.
                switch (Horizontal)
                {
                    case HorizontalAlignment.Left:
                        offset.X = -dimensions.X / 2.0f + lineDimensions.X / 2.0f;
                        break;
                    case HorizontalAlignment.Right:
                        offset.X = dimensions.X / 2.0f - lineDimensions.X / 2.0f;
                        break;
                }

                l.Size = lineDimensions;
                l.Origin = halfDimensions;
                l.Offset = offset;
                offset.Y -= GetLineSpacing();
            }
        }

        /// <summary>
        /// Keeps the source's RGB and multiplies the two alphas, so a shadow of alpha 0.5 under
        /// text of alpha 0.5 draws at 0.25.
        /// </summary>
        public static Color CombineAlphas(Color sourceColor, Color alphaFrom)
        {
            Vector4 sourceVector = sourceColor.ToVector4();
            Vector4 alphaVector = alphaFrom.ToVector4();
            return new Color(sourceVector.X, sourceVector.Y, sourceVector.Z, sourceVector.W * alphaVector.W);
        }

        public override void Draw(ref DrawInfo info)
        {
            GenerateLines();
            ComputeLineInfo();

            var scale = Scale;
            // The Y scale is negated to match the y-up layout, where higher lines have larger
            // Offset.Y.
            scale.Y = -scale.Y;

            var matrix = Transform.Handle.ToWorld;

            foreach (var line in Lines)
            {
                var position = Vector2.Transform(line.Offset, matrix);

                position = MathEx.OptionalSnapToIntegers(position, info.SnapToPixels);
                var origin = MathEx.OptionalSnapToIntegers(line.Origin, info.SnapToPixels);

                // The scissor rectangle is set to the area before each line and reset to the full
                // render area afterwards.
                if (Clipped)
                    info.Graphics.Device.ScissorRectangle = Graphics.GenerateGraphicRectangle(Area.Handle, Margin.Zero, info);

                var shadowFinalColor = CombineAlphas(ShadowColor, Color);

                // Shadow, border and main text are drawn in that order. ShadowOffset and the
                // border offsets are added after the world transform, so they do not rotate with
                // the text.
                if (ShadowOffset != Vector2.Zero)
                    info.Batch.DrawString(Font.Value.Font, line.Text, position + ShadowOffset, info.GetColor(shadowFinalColor), Transform.Handle.WorldRotationRadians, origin, scale, SpriteEffects.None, LayerDepth);

                if (Border != 0.0f)
                {
                    var borderFinalColor = CombineAlphas(BorderColor, Color);

                    // Eight copies at 45 degree steps around a circle of radius Border form the
                    // outline.
                    for (int i = 0; i < 8; ++i)
                    {
                        var angle = ((float)i / 8.0f) * (float)(Math.PI * 2.0f);
                        var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                        var offset = direction * Border;
                        info.Batch.DrawString(Font.Value.Font, line.Text, position + offset, info.GetColor(borderFinalColor), Transform.Handle.WorldRotationRadians, origin, scale, SpriteEffects.None, LayerDepth);
                    }
                }

                info.Batch.DrawString(Font.Value.Font, line.Text, position, info.GetColor(Color), Transform.Handle.WorldRotationRadians, origin, scale, SpriteEffects.None, LayerDepth);

                if (Clipped)
                    info.Graphics.Device.ScissorRectangle = info.RenderArea;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Text goes straight into the backing field, bypassing the setter.
            serializer.Member("Text", ref TextInternal, string.Empty);
            serializer.Member("Font", ref Font, GraphicsAssets.DefaultFont);
            serializer.Member("WordWrap", ref WordWrap, false);
            serializer.Member("Clipped", ref Clipped, false);
            serializer.Member("Vertical", ref Vertical, VerticalAlignment.Center);
            serializer.Member("Horizontal", ref Horizontal, HorizontalAlignment.Center);
            serializer.Member("TextTransform", ref TextTransform, TextEffect.None);
            serializer.Member("Scale", ref Scale, new Vector2(1, 1));
            serializer.Member("LineSpacing", ref LineSpacing, 1.0f);
            serializer.Member("ShadowOffset", ref ShadowOffset, Vector2.Zero);
            serializer.Member("ShadowColor", ref ShadowColor, new Color(0, 0, 0, 0.5f));
            serializer.Member("Border", ref Border, 0.0f);
            serializer.Member("BorderColor", ref BorderColor, new Color(0, 0, 0, 1.0f));
        }

        /// <summary>
        /// A class, not a struct, so ComputeLineInfo can update entries while it iterates Lines.
        /// </summary>
        class LineInfo
        {
            public Vector2 Size;
            public Vector2 Origin;
            public Vector2 Offset;
            public int Start;
            public int End;
            public string Text;
        }

        /// <summary>
        /// NotSet means the scan keeps going.
        /// </summary>
        enum ParseResult
        {
            NotSet,
            Ignore,
            Newline,
            EndOfText
        }

        struct ParseInfo
        {
            public int Start;
            public int End;
            public ParseResult Result;
        }
    }
}
