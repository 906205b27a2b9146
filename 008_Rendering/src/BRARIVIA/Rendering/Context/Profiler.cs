using System.Collections.Generic;
using BRARIVIA.Rendering.Testing;
using Utils.Common;

namespace BRARIVIA.Rendering.Context
{
    /// <summary>
    /// Provides a profiler functionality. 
    /// </summary>
    /// <remarks>
    /// Steps of use:
    /// 1. Create profiler instance.
    /// 2. Wrap on call-side the creation of objects to be profiled with the ProfileTo extensions.
    /// 3. Get Watchers and CustomCounters to view results.
    /// 4. Use Reset, Lock and Unlock to control the profiler.
    /// </remarks>
    public class Profiler
    {
        /// <summary>
        /// Watcher as for every unit.
        /// </summary>
        private readonly Dictionary<string, UnitWatcher> watchers = new Dictionary<string, UnitWatcher>();
        /// <summary>
        /// Labels as for every string.
        /// </summary>
        private readonly Dictionary<string, string> customCounters = new Dictionary<string, string>();

        /// <summary>
        /// The profiler only stores this flag and exposes it through Locked; Lock and Unlock set
        /// it.
        /// </summary>
        private bool locked;

        /// <summary>
        /// Gets a value indicating whether locked.
        /// </summary>
        /// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
        public bool Locked
        {
            get
            {
                return locked;
            }
        }

        private void SetLocked(bool locked)
        {
            this.locked = locked;
        }

        /// <summary>
        /// Gets the watchers.
        /// </summary>
        /// <value>The watchers.</value>
        public Dictionary<string, UnitWatcher> Watchers
        {
            // The live dictionary is returned rather than a copy, so callers see updates as they
            // happen and can change the contents.
            get
            {
                return watchers;
            }
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public Dictionary<string, string> CustomCounters
        {
            get
            {
                return customCounters;
            }
        }

        /// <summary>
        /// Locks the profiler.
        /// </summary>
        public void Lock() {
          SetLocked(true);
        }

        /// <summary>
        /// Unlocks the profiler
        /// </summary>
        public void Unlock() {
          SetLocked(false);
        }

        /// <summary>
        /// Resets the timers.
        /// </summary>
        public void Reset() {
          // Only the watchers are reset; custom counters and the lock flag keep their values.
          foreach (var (key, unitWatcher) in Watchers) {
            unitWatcher.Reset();
          }
        }
    }
}
