/*
 * Flags enum of mouse buttons, each a separate bit, so pressed buttons combine.
 */
using System;

namespace BRARIVIA.Rendering.Control
{
    [Flags]
    public enum RenderControlMouseButtons
    {
        None = 0x00000000,
        Left = 0x00100000,
        Right = 0x00200000,
        Middle = 0x00400000,
        XButton1 = 0x00800000,
        XButton2 = 0x01000000
    }
}
