using System.Threading;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Atomic set of state bits of a socket session (1 = sending, 2 = receiving, 4 = closed).
    /// </summary>
    internal sealed class StateFlags
    {
        private int value;

        /// <summary>
        /// Sets the bit; false when it was already set.
        /// </summary>
        public bool TrySet(int bit)
        {
            int current;
            do
            {
                current = Volatile.Read(ref this.value);
                if ((current & bit) != 0)
                    return false;
            }
            while (Interlocked.CompareExchange(ref this.value, current | bit, current) != current);

            return true;
        }

        public void Reset(int bit)
        {
            int current;
            do
            {
                current = Volatile.Read(ref this.value);
            }
            while (Interlocked.CompareExchange(ref this.value, current & ~bit, current) != current);
        }

        public bool IsSet(int bit)
        {
            return (Volatile.Read(ref this.value) & bit) != 0;
        }
    }
}
