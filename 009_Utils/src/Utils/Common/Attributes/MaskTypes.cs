/*
 * Lists mask kinds; None is zero, so it is the enum's default.
 */
namespace Utils.Common.Attributes
{
    public enum MaskTypes
    {
        None,
        DateTime,
        DateTimeAdvancingCaret,
        Numeric,
        RegEx,
        Regular,
        Simple
    }
}
