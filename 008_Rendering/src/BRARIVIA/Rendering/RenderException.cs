using System;

namespace BRARIVIA.Rendering
{
    /// <summary>
    /// Raised when a render context or layout cannot be used for drawing.
    /// </summary>
    public class RenderException : Exception
    {
        public RenderException(string message) : base(message)
        {
        }
    }
}
