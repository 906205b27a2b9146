/*
 * Flags enum for Alt, Control and Shift, combinable with bitwise OR.
 */
using System;

namespace BRARIVIA.Rendering.Control
{
    [Flags]
    public enum RenderControlKeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
    }
}
