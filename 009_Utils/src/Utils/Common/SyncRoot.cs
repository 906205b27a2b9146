/*
 * Lets one thread wait for a one-shot signal from another, optionally carrying an exception, using
 * this object's own monitor. The signaled flag records a Pulse that arrives before anyone waits,
 * so that signal is not lost, and a successful wait consumes it.
 */
using System;
using System.Threading;

namespace Utils.Common
{
    public class SyncRoot
    {
        private bool signaled;
        private Exception error;

        public SyncRoot()
        {
        }

        #region Public methods

        public void Enter()
        {
            Monitor.Enter(this);
        }

        public void Exit()
        {
            Monitor.Exit(this);
        }

        public void Reset()
        {
            lock (this)
            {
                error = null;
                signaled = false;
            }
        }

        public void Pulse(Exception error = null)
        {
            lock (this)
            {
                // Setting the error and the flag under the lock before Monitor.Pulse lets a
                // waiter, whether already blocked or arriving later, see both together.
                this.error = error;
                signaled = true;
                Monitor.Pulse(this);
            }
        }

        public void Wait()
        {
            // int.MaxValue milliseconds is about 24.8 days, used here as the longest wait.
            Wait(TimeSpan.FromMilliseconds(int.MaxValue));
        }

        public bool TryWait(TimeSpan timeout)
        {
            lock (this)
            {
                if (signaled == false && Monitor.Wait(this, timeout) == false)
                {
                    return false;
                }

                // Clearing the flag makes the next wait block again; the error field stays set
                // until Reset or the next Pulse.
                signaled = false;
                if (error != null)
                {
                    throw error;
                }

                return true;
            }
        }

        public void Wait(TimeSpan timeout)
        {
            if (TryWait(timeout) == false)
            {
                throw new TimeoutException();
            }
        }

        #endregion
    }
}
