/*
 * Enums for the rendering backend kind and for interpolation, smoothing and text-aliasing
 * settings, with explicit numeric values that fix each member's stored integer.
 */
namespace BRARIVIA.Rendering.Context
{
    public enum RenderContextType
    {
        Unknown,
        GDIPlus,
        Direct2D
    }

    public enum RenderInterpolationModes
    {
        NearestNeighbor = 5,
    }

    public enum RenderSmoothingModes
    {
        Invalid = -1,
        Default = 0,
        HighSpeed = 1,
        HighQuality = 2,
        None = 3,
        AntiAlias = 4
    }

    public enum RenderTextRenderingHint
    {
        Aliased = 0,
        AntiAlias = 1
    }
}
