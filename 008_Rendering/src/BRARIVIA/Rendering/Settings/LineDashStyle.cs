/*
 * Enum of line dash patterns, each tied to a display name looked up in the Resources class, so
 * user-facing labels come from resources rather than member names.
 */
using System.ComponentModel.DataAnnotations;
using BRARIVIA.Rendering.Properties;

namespace BRARIVIA.Rendering.Settings
{
    public enum LineDashStyle
    {
        /// <summary>
        /// Name is a resource key, not display text; renaming the resource entry breaks this
        /// lookup.
        /// </summary>
        [Display(ResourceType = typeof(Resources), Name = "LineDashStyleSolid")]
        Solid = 0,	
        [Display(ResourceType = typeof(Resources), Name = "LineDashStyleDash")]
        Dash = 1,
        [Display(ResourceType = typeof(Resources), Name = "LineDashStyleDot")]
        Dot = 2,
        [Display(ResourceType = typeof(Resources), Name = "LineDashStyleDashDot")]
        DashDot = 3,
        [Display(ResourceType = typeof(Resources), Name = "LineDashStyleDashDotDot")]
        DashDotDot = 4
    }
}
