// Stands in for the XNA 4.0 API (FNA): Color, 4 bytes R,G,B,A with the named colours.
using System;

namespace Microsoft.Xna.Framework
{
  public struct Color : IEquatable<Color>
  {
    uint packed;

    Color(uint packedValue) { packed = packedValue; }
    public Color(int r, int g, int b, int a) { packed = 0; R = Byte(r); G = Byte(g); B = Byte(b); A = Byte(a); }
    public Color(float r, float g, float b, float a) : this(Byte(r), Byte(g), Byte(b), Byte(a)) { }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }
    public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
    public Color(Vector3 v) : this(v.X, v.Y, v.Z, 1f) { }
    public Color(Color rgb, float alpha) : this(rgb.R, rgb.G, rgb.B, Byte(alpha)) { }

    static byte Byte(int v) { return (byte)(v < 0 ? 0 : v > 255 ? 255 : v); }
    static byte Byte(float v) { return (byte)MathHelper.Clamp(v * 255, 0, 255); }

    public uint PackedValue { get { return packed; } set { packed = value; } }
    public byte R { get { return (byte)packed; } set { packed = packed & 0xFFFFFF00 | value; } }
    public byte G { get { return (byte)(packed >> 8); } set { packed = packed & 0xFFFF00FF | (uint)value << 8; } }
    public byte B { get { return (byte)(packed >> 16); } set { packed = packed & 0xFF00FFFF | (uint)value << 16; } }
    public byte A { get { return (byte)(packed >> 24); } set { packed = packed & 0x00FFFFFF | (uint)value << 24; } }

    public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
    public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

    public static Color Lerp(Color a, Color b, float t)
    {
      return new Color((int)MathHelper.Lerp(a.R, b.R, t), (int)MathHelper.Lerp(a.G, b.G, t), (int)MathHelper.Lerp(a.B, b.B, t), (int)MathHelper.Lerp(a.A, b.A, t));
    }

    public static bool operator ==(Color a, Color b) { return a.packed == b.packed; }
    public static bool operator !=(Color a, Color b) { return a.packed != b.packed; }
    public bool Equals(Color o) { return packed == o.packed; }
    public override bool Equals(object o) { return o is Color c && c.packed == packed; }
    public override int GetHashCode() { return packed.GetHashCode(); }
    public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }

    public static Color Transparent { get; } = new Color(0x00000000);
    public static Color AliceBlue { get; } = new Color(0xFFFFF8F0);
    public static Color AntiqueWhite { get; } = new Color(0xFFD7EBFA);
    public static Color Aqua { get; } = new Color(0xFFFFFF00);
    public static Color Aquamarine { get; } = new Color(0xFFD4FF7F);
    public static Color Azure { get; } = new Color(0xFFFFFFF0);
    public static Color Beige { get; } = new Color(0xFFDCF5F5);
    public static Color Bisque { get; } = new Color(0xFFC4E4FF);
    public static Color Black { get; } = new Color(0xFF000000);
    public static Color BlanchedAlmond { get; } = new Color(0xFFCDEBFF);
    public static Color Blue { get; } = new Color(0xFFFF0000);
    public static Color BlueViolet { get; } = new Color(0xFFE22B8A);
    public static Color Brown { get; } = new Color(0xFF2A2AA5);
    public static Color BurlyWood { get; } = new Color(0xFF87B8DE);
    public static Color CadetBlue { get; } = new Color(0xFFA09E5F);
    public static Color Chartreuse { get; } = new Color(0xFF00FF7F);
    public static Color Chocolate { get; } = new Color(0xFF1E69D2);
    public static Color Coral { get; } = new Color(0xFF507FFF);
    public static Color CornflowerBlue { get; } = new Color(0xFFED9564);
    public static Color Cornsilk { get; } = new Color(0xFFDCF8FF);
    public static Color Crimson { get; } = new Color(0xFF3C14DC);
    public static Color Cyan { get; } = new Color(0xFFFFFF00);
    public static Color DarkBlue { get; } = new Color(0xFF8B0000);
    public static Color DarkCyan { get; } = new Color(0xFF8B8B00);
    public static Color DarkGoldenrod { get; } = new Color(0xFF0B86B8);
    public static Color DarkGray { get; } = new Color(0xFFA9A9A9);
    public static Color DarkGreen { get; } = new Color(0xFF006400);
    public static Color DarkKhaki { get; } = new Color(0xFF6BB7BD);
    public static Color DarkMagenta { get; } = new Color(0xFF8B008B);
    public static Color DarkOliveGreen { get; } = new Color(0xFF2F6B55);
    public static Color DarkOrange { get; } = new Color(0xFF008CFF);
    public static Color DarkOrchid { get; } = new Color(0xFFCC3299);
    public static Color DarkRed { get; } = new Color(0xFF00008B);
    public static Color DarkSalmon { get; } = new Color(0xFF7A96E9);
    public static Color DarkSeaGreen { get; } = new Color(0xFF8BBC8F);
    public static Color DarkSlateBlue { get; } = new Color(0xFF8B3D48);
    public static Color DarkSlateGray { get; } = new Color(0xFF4F4F2F);
    public static Color DarkTurquoise { get; } = new Color(0xFFD1CE00);
    public static Color DarkViolet { get; } = new Color(0xFFD30094);
    public static Color DeepPink { get; } = new Color(0xFF9314FF);
    public static Color DeepSkyBlue { get; } = new Color(0xFFFFBF00);
    public static Color DimGray { get; } = new Color(0xFF696969);
    public static Color DodgerBlue { get; } = new Color(0xFFFF901E);
    public static Color Firebrick { get; } = new Color(0xFF2222B2);
    public static Color FloralWhite { get; } = new Color(0xFFF0FAFF);
    public static Color ForestGreen { get; } = new Color(0xFF228B22);
    public static Color Fuchsia { get; } = new Color(0xFFFF00FF);
    public static Color Gainsboro { get; } = new Color(0xFFDCDCDC);
    public static Color GhostWhite { get; } = new Color(0xFFFFF8F8);
    public static Color Gold { get; } = new Color(0xFF00D7FF);
    public static Color Goldenrod { get; } = new Color(0xFF20A5DA);
    public static Color Gray { get; } = new Color(0xFF808080);
    public static Color Green { get; } = new Color(0xFF008000);
    public static Color GreenYellow { get; } = new Color(0xFF2FFFAD);
    public static Color Honeydew { get; } = new Color(0xFFF0FFF0);
    public static Color HotPink { get; } = new Color(0xFFB469FF);
    public static Color IndianRed { get; } = new Color(0xFF5C5CCD);
    public static Color Indigo { get; } = new Color(0xFF82004B);
    public static Color Ivory { get; } = new Color(0xFFF0FFFF);
    public static Color Khaki { get; } = new Color(0xFF8CE6F0);
    public static Color Lavender { get; } = new Color(0xFFFAE6E6);
    public static Color LavenderBlush { get; } = new Color(0xFFF5F0FF);
    public static Color LawnGreen { get; } = new Color(0xFF00FC7C);
    public static Color LemonChiffon { get; } = new Color(0xFFCDFAFF);
    public static Color LightBlue { get; } = new Color(0xFFE6D8AD);
    public static Color LightCoral { get; } = new Color(0xFF8080F0);
    public static Color LightCyan { get; } = new Color(0xFFFFFFE0);
    public static Color LightGoldenrodYellow { get; } = new Color(0xFFD2FAFA);
    public static Color LightGray { get; } = new Color(0xFFD3D3D3);
    public static Color LightGreen { get; } = new Color(0xFF90EE90);
    public static Color LightPink { get; } = new Color(0xFFC1B6FF);
    public static Color LightSalmon { get; } = new Color(0xFF7AA0FF);
    public static Color LightSeaGreen { get; } = new Color(0xFFAAB220);
    public static Color LightSkyBlue { get; } = new Color(0xFFFACE87);
    public static Color LightSlateGray { get; } = new Color(0xFF998877);
    public static Color LightSteelBlue { get; } = new Color(0xFFDEC4B0);
    public static Color LightYellow { get; } = new Color(0xFFE0FFFF);
    public static Color Lime { get; } = new Color(0xFF00FF00);
    public static Color LimeGreen { get; } = new Color(0xFF32CD32);
    public static Color Linen { get; } = new Color(0xFFE6F0FA);
    public static Color Magenta { get; } = new Color(0xFFFF00FF);
    public static Color Maroon { get; } = new Color(0xFF000080);
    public static Color MediumAquamarine { get; } = new Color(0xFFAACD66);
    public static Color MediumBlue { get; } = new Color(0xFFCD0000);
    public static Color MediumOrchid { get; } = new Color(0xFFD355BA);
    public static Color MediumPurple { get; } = new Color(0xFFDB7093);
    public static Color MediumSeaGreen { get; } = new Color(0xFF71B33C);
    public static Color MediumSlateBlue { get; } = new Color(0xFFEE687B);
    public static Color MediumSpringGreen { get; } = new Color(0xFF9AFA00);
    public static Color MediumTurquoise { get; } = new Color(0xFFCCD148);
    public static Color MediumVioletRed { get; } = new Color(0xFF8515C7);
    public static Color MidnightBlue { get; } = new Color(0xFF701919);
    public static Color MintCream { get; } = new Color(0xFFFAFFF5);
    public static Color MistyRose { get; } = new Color(0xFFE1E4FF);
    public static Color Moccasin { get; } = new Color(0xFFB5E4FF);
    public static Color NavajoWhite { get; } = new Color(0xFFADDEFF);
    public static Color Navy { get; } = new Color(0xFF800000);
    public static Color OldLace { get; } = new Color(0xFFE6F5FD);
    public static Color Olive { get; } = new Color(0xFF008080);
    public static Color OliveDrab { get; } = new Color(0xFF238E6B);
    public static Color Orange { get; } = new Color(0xFF00A5FF);
    public static Color OrangeRed { get; } = new Color(0xFF0045FF);
    public static Color Orchid { get; } = new Color(0xFFD670DA);
    public static Color PaleGoldenrod { get; } = new Color(0xFFAAE8EE);
    public static Color PaleGreen { get; } = new Color(0xFF98FB98);
    public static Color PaleTurquoise { get; } = new Color(0xFFEEEEAF);
    public static Color PaleVioletRed { get; } = new Color(0xFF9370DB);
    public static Color PapayaWhip { get; } = new Color(0xFFD5EFFF);
    public static Color PeachPuff { get; } = new Color(0xFFB9DAFF);
    public static Color Peru { get; } = new Color(0xFF3F85CD);
    public static Color Pink { get; } = new Color(0xFFCBC0FF);
    public static Color Plum { get; } = new Color(0xFFDDA0DD);
    public static Color PowderBlue { get; } = new Color(0xFFE6E0B0);
    public static Color Purple { get; } = new Color(0xFF800080);
    public static Color Red { get; } = new Color(0xFF0000FF);
    public static Color RosyBrown { get; } = new Color(0xFF8F8FBC);
    public static Color RoyalBlue { get; } = new Color(0xFFE16941);
    public static Color SaddleBrown { get; } = new Color(0xFF13458B);
    public static Color Salmon { get; } = new Color(0xFF7280FA);
    public static Color SandyBrown { get; } = new Color(0xFF60A4F4);
    public static Color SeaGreen { get; } = new Color(0xFF578B2E);
    public static Color SeaShell { get; } = new Color(0xFFEEF5FF);
    public static Color Sienna { get; } = new Color(0xFF2D52A0);
    public static Color Silver { get; } = new Color(0xFFC0C0C0);
    public static Color SkyBlue { get; } = new Color(0xFFEBCE87);
    public static Color SlateBlue { get; } = new Color(0xFFCD5A6A);
    public static Color SlateGray { get; } = new Color(0xFF908070);
    public static Color Snow { get; } = new Color(0xFFFAFAFF);
    public static Color SpringGreen { get; } = new Color(0xFF7FFF00);
    public static Color SteelBlue { get; } = new Color(0xFFB48246);
    public static Color Tan { get; } = new Color(0xFF8CB4D2);
    public static Color Teal { get; } = new Color(0xFF808000);
    public static Color Thistle { get; } = new Color(0xFFD8BFD8);
    public static Color Tomato { get; } = new Color(0xFF4763FF);
    public static Color Turquoise { get; } = new Color(0xFFD0E040);
    public static Color Violet { get; } = new Color(0xFFEE82EE);
    public static Color Wheat { get; } = new Color(0xFFB3DEF5);
    public static Color White { get; } = new Color(0xFFFFFFFF);
    public static Color WhiteSmoke { get; } = new Color(0xFFF5F5F5);
    public static Color Yellow { get; } = new Color(0xFF00FFFF);
    public static Color YellowGreen { get; } = new Color(0xFF32CD9A);
  }
}
