/*
 * Delegate type for mouse events carrying RenderControlMouseEventArgs.
 */
namespace BRARIVIA.Rendering.Control
{
    public delegate void RenderControlMouseEventHandler(object sender, RenderControlMouseEventArgs e);
}
