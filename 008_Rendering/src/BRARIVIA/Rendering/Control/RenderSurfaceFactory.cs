/*
 * Keeps one static table that maps each render context type to the factory that builds surfaces
 * for it, and picks a surface for a requested type, with a second type as a fallback. Subclasses
 * supply CreateRenderSurface, and the protected table lets them be registered by type. The table
 * is created on first access with GDIPlus already present but mapped to no factory.
 */
using System.Collections.Generic;
using BRARIVIA.Rendering.Context;

namespace BRARIVIA.Rendering.Control
{
    public abstract class RenderSurfaceFactory
    {
        #region Class data

        private static Dictionary<RenderContextType, RenderSurfaceFactory> factories;

        #endregion

        #region Class properties

        protected static Dictionary<RenderContextType, RenderSurfaceFactory> Factories
        {
            get
            {
                if (factories == null)
                {
                    factories = new Dictionary<RenderContextType, RenderSurfaceFactory>();
                    factories.Add(RenderContextType.GDIPlus, null);
                }
                return factories;
            }
        }

        #endregion

        #region Instance methods

        protected abstract IRenderSurface CreateRenderSurface(Profiler profiler = null);

        #endregion    
      
        #region Other

        internal static IRenderSurface CreateSurfaceForType(
            RenderContextType renderContextType,
            RenderContextType alternateRenderContextType,
            Profiler profiler)
        {
            RenderSurfaceFactory renderSurfaceFactory;
            // Any key that is present ends the search, even when its factory is null: GDIPlus, for
            // example, returns null here, and the alternate type is never tried.
            if (Factories.TryGetValue(renderContextType, out renderSurfaceFactory))
            {
                if (renderSurfaceFactory == null)
                {
                    return null;
                }
                return renderSurfaceFactory.CreateRenderSurface(profiler);
            }
            // The alternate type is tried only when the requested type has no entry at all and the
            // two types differ.
            if (renderContextType != alternateRenderContextType)
            {
                if (Factories.TryGetValue(alternateRenderContextType, out renderSurfaceFactory))
                {
                    if (renderSurfaceFactory == null)
                    {
                        return null;
                    }
                    return renderSurfaceFactory.CreateRenderSurface(profiler);
                }
            }
            return null;
        }

        #endregion
    }
}
