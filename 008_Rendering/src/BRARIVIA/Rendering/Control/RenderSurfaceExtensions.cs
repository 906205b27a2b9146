/*
 * Adds extension calls on a render surface that only forward to the given render context's
 * BeginRender and EndRender; the surface argument itself is not used.
 */
using BRARIVIA.Rendering.Context;

namespace BRARIVIA.Rendering.Control
{
    public static class RenderSurfaceExtensions
    {
        public static void RenderContextBeginRender(this IRenderSurface surface, RenderContext renderContext)
        {
            renderContext.BeginRender();
        }

        public static void RenderContextEndRender(this IRenderSurface surface, RenderContext renderContext)
        {
            renderContext.EndRender();
        }
    }
}
