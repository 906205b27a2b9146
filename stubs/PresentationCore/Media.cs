// Stand-in for WPF's System.Windows.Media.Color and Colors (PresentationCore); not the real thing.
// An sRGB colour of four bytes, as the non-UI code reads and builds it.
namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        // WPF writes a colour as #AARRGGBB.
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>
    /// The named colours used in the tree, with WPF's values.
    /// </summary>
    public static class Colors
    {
        public static Color Black => Color.FromRgb(0, 0, 0);
        public static Color Blue => Color.FromRgb(0, 0, 255);
        public static Color Gray => Color.FromRgb(128, 128, 128);
        public static Color Green => Color.FromRgb(0, 128, 0);
        public static Color Maroon => Color.FromRgb(128, 0, 0);
        public static Color Red => Color.FromRgb(255, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }
}
