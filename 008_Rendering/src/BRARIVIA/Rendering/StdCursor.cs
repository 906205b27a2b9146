/*
 * Enum of standard cursor kinds, with NULL at -1 and gaps between values.
 */
namespace BRARIVIA.Rendering
{
    public enum StdCursor
    {
        NULL = -1,
        Default = 0,
        Arrow = 2,
        Cross = 3,
        Hand = 4,
        HSplit = 6,
        SizeAll = 20,
        SizeNESW = 21,
        SizeNS = 22,
        SizeWE = 24
    }
}
