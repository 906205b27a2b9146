/*
 * Enum of color schemes for a heatmap, numbered 0 to 3.
 */
using System.Windows;

namespace BRARIVIA.Rendering.Heatmap
{
    public enum HeatmapTypes
    {
        DarkToOrange = 0,
        DarkToRed = 1,
        LightToRed = 2,
        Grayscale = 3
    }
}
