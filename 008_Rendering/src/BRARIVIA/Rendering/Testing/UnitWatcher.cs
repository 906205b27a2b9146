using System;
using System.Diagnostics;

namespace BRARIVIA.Rendering.Testing
{
    /// <summary>
    /// Adds up Stopwatch ticks across Start and Stop pairs and counts completed pairs. A Stop
    /// without a matching Start adds whatever ticks the stopwatch last held.
    /// </summary>
    public class UnitWatcher
    {
        #region Private Fields

        private long _min;
        private long _max;
        private long _total;
        private readonly Stopwatch _watcher = new Stopwatch();
        private readonly string _name;
        private int _count;

        #endregion

        public UnitWatcher(string methodName)
        {
            this._name = methodName;
        }

        /// <summary>
        /// Converts ticks to milliseconds. For example, at a frequency of 10,000,000 the modifier
        /// is 10,000, so 25,000 ticks equals 2.5 ms.
        /// </summary>
        private static readonly double _stopwatchModifier = (double) Stopwatch.Frequency / 1000.0;

        /// <summary>
        /// Gets the name of method.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets number of attempts of method.
        /// </summary>
        public int Count => _count;

        private void SetCount(int count) => _count = count;

        /// <summary>
        /// Gets the working time of method.
        /// </summary>
        public double TotalTime => _total / _stopwatchModifier;

        /// <summary>Restart method time counter.</summary>
        public void Start() => _watcher.Restart();

        /// <summary>Stop adding method time to total.</summary>
        public void Stop()
        {
            _watcher.Stop();
            var time = _watcher.ElapsedTicks;

            _total += time;
            // Zero means no sample yet, so the first Stop sets the minimum directly. A true 0-tick
            // sample is treated the same way.
            _min = Math.Min(_min == 0 ? time : _min, time);
            _max = Math.Max(_max, time);

            var count = Count;

            SetCount(count + 1);
        }

        #region Internal Methods

        /// <summary>
        /// Resets the method time counter.
        /// </summary>
        public void Reset()
        {
            SetCount(0);
            this._total = 0;
            this._min = 0;
            this._max = 0;
        }

        #endregion
    }
}
