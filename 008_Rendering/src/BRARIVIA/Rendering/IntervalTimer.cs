/*
 * Measures time against a millisecond interval using Stopwatch timestamps, so callers poll it
 * instead of getting callbacks. Reset records a start timestamp. IsTimeOver reports whether the
 * interval has passed and restarts the count when it has, while CheckIsTimeOver and the elapsed
 * and remaining-time properties only read. After Stop, the interval checks return false; Start, or
 * setting Enabled to true, turns them back on and restarts the count.
 */
using System;
using System.Diagnostics;

namespace BRARIVIA.Rendering
{
    public sealed class IntervalTimer : IDisposable
    {
        #region Instance data

        private int interval;
        private bool enabled;
        private long startTicks;
        #endregion
        #region Constructors

        public IntervalTimer()
        {
            // The default timer is enabled with a 50 ms interval and starts counting at
            // construction.
            this.interval = 50;
            this.enabled = true;
            Reset();
        }

        public IntervalTimer(int interval, bool reset = true)
        {
            this.interval = interval;
            this.enabled = true;
            // With reset false, startTicks stays 0, so elapsed values count from timestamp zero
            // until Reset or a call that restarts the count.
            if (reset)
            {
                Reset();
            }
        }

        #endregion
        #region Instance properties

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }

                // Turning the timer on goes through Start, which also restarts the count; turning
                // it off leaves startTicks unchanged.
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public int Interval
        {
            get { return interval; }
            set
            {
                this.interval = value;
                // A negative interval is stored as 0, which makes an enabled check report the time
                // as over at once.
                if (interval < 0)
                {
                    interval = 0;
                }    
            }
        }

        /// <remarks>Reset timer.</remarks>
        public bool IsTimeOver
        {
            get
            {
                if (!enabled)
                {
                    return false;
                }

                var currentTick = Ticks;
                if ((currentTick - startTicks).ConvertTicksToMSec() < interval)
                {
                    return false;
                }

                // The count restarts from the current tick, not from startTicks plus the interval,
                // so time beyond the interval is dropped: polled at 57 ms with a 50 ms interval,
                // the next period begins at 57.
                startTicks = currentTick;
                return true;
            }
        }

        /// <remarks>Without reset timer.</remarks>
        public bool CheckIsTimeOver
        {
            get
            {
                if (!enabled)
                {
                    return false;
                }

                var currentTick = Ticks;
                var elapsedTicks = (currentTick - startTicks).ConvertTicksToMSec();
                if (elapsedTicks < interval)
                {
                    return false;
                }

                return true;
            }
        }

        /// <remarks>Without reset timer.</remarks>
        public long ElapsedTicks
        {
            get { return Ticks - startTicks; }
        }

        /// <remarks>Without reset timer.</remarks>
        public double ElapsedTime
        {
            get { return ElapsedTicks.ConvertTicksToSec(); }
        }

        /// <remarks>Without reset timer.</remarks>
        public long ElapsedTimeMSec
        {
            get { return ElapsedTicks.ConvertTicksToMSec(); }
        }

        /// <remarks>Without reset timer.</remarks>
        public double ExpiredTime
        {
            // Divides the millisecond value by 1000, so 30 ms reads as 0.03 seconds.
            get { return ExpiredTimeMSec / 1000.0f; }   
        }

        /// <remarks>Without reset timer.</remarks>
        public long ExpiredTimeMSec
        {
            get
            {
                // Remaining milliseconds, never below 0: a 50 ms interval with 20 ms elapsed gives
                // 30, and with 70 ms elapsed gives 0. Enabled is not checked.
                int expiredTimeMSec = (int)Math.Ceiling((double)(Interval - ElapsedTicks.ConvertTicksToMSec()));
                if (expiredTimeMSec < 0)
                {
                    expiredTimeMSec = 0;
                }
                return expiredTimeMSec;
            }
        }

        public static long Ticks
        {
            get { return Stopwatch.GetTimestamp(); }
        }

        public static long TimeMSec
        {
            get { return Ticks.ConvertTicksToMSec(); }
        }

        #endregion

        #region Other

        public void Dispose()
        {
        }

        public void Start()
        {
            // Calling Start on a running timer does nothing and keeps the current count.
            if (enabled)
            {
                return;
            }

            this.enabled = true;
            Reset();
        }

        public void Stop()
        {
            this.enabled = false;
        }

        public void Reset()
        {
            startTicks = Ticks;
        }
        #endregion
    }
}
