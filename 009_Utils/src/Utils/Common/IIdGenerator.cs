/*
 * Issues ids as long, int, uint or string, and can reset to a starting value.
 */
namespace Utils.Common
{
    public interface IIdGenerator
    {
        long GetLong();
        int GetInt();
        uint GetUint();
        string GetString();
        void Reset(long startId);
    }
}
