/*
 * A generic clone contract returning T; out makes it covariant in T.
 */
namespace Utils.Common
{
    public interface ICloneable<out T>
    {
        T Clone();
    }
}
