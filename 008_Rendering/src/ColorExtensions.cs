/// <summary>
/// Converts a WPF media color to a System.Drawing color, copying the alpha, red, green and blue
/// channels unchanged.
/// </summary>
internal static class ColorExtensions
{
    public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
    {
        return System.Drawing.Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B);
    }
}
