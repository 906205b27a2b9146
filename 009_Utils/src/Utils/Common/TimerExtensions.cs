/*
 * Builds and starts daily-aligned timers through a fluent chain. Create returns an instance, and
 * the setter extensions fill in logger, name, period and time of day, each returning the same
 * instance. Start must come last because it reads those values to schedule a
 * System.Threading.Timer. Disposing the instance disposes that underlying timer once Start has
 * run.
 */
using System;
using System.Threading;

using Utils.Common.Logging;

namespace Utils.Common
{
    public static class TimerExtensions
    {

        #region Public methods

        public static ITimer Create()
        {
            return new TimerInstance();
        }

        public static ITimer Logger(this ITimer timer, ILoggerSource logger)
        {
            if (timer == null) throw new ArgumentNullException("timer");
            if (logger == null) throw new ArgumentNullException("logger");

            timer.Logger = logger;
            return timer;
        }

        public static ITimer Name(this ITimer timer, string name)
        {
            if (timer == null) throw new ArgumentNullException("timer");
            if (name == null) throw new ArgumentNullException("name");

            timer.Name = name;
            return timer;
        }

        public static ITimer Period(this ITimer timer, TimeSpan period)
        {
            if (timer == null) throw new ArgumentNullException("timer");

            timer.Period = period;
            return timer;
        }

        public static ITimer TimeOfDay(this ITimer timer, TimeSpan timeOfDay)
        {
            if (timer == null) throw new ArgumentNullException("timer");

            timer.TimeOfDay = timeOfDay;
            return timer;
        }


        public static ITimer Start(this ITimer timer, Action action)
        {
            if (timer == null) throw new ArgumentNullException("timer");
            if (action == null) throw new ArgumentNullException("action");

            var now = DateTime.UtcNow;
            // The delay runs until the next occurrence of TimeOfDay in UTC. For example, at 22:00
            // with TimeOfDay 06:00 it is 24h − 22h + 6h = 8h. When the current time equals
            // TimeOfDay exactly, the else branch schedules the first run 24 hours ahead.
            var dueDate = now.TimeOfDay < timer.TimeOfDay
                ? timer.TimeOfDay - now.TimeOfDay
                : TimeSpan.FromHours(24) - now.TimeOfDay + timer.TimeOfDay;

            if (timer.Logger != null)
            {
                timer.Logger.LogInfo(@"Timer '{0}' has been started. Due date is in {1}, period is {2}", timer.Name,
                    dueDate, timer.Period);
            }

            // The callback ignores the timer state and runs action on a thread-pool thread. A zero
            // Period, which is the default, makes the timer fire only once.
            timer.Timer = new Timer(state => action(), null, dueDate, timer.Period);
            return timer;
        }

        #endregion

        #region Nested types

        private sealed class TimerInstance : ITimer
        {
            public ILoggerSource Logger { get; set; }

            public string Name { get; set; }

            public TimeSpan TimeOfDay { get; set; }

            public TimeSpan Period { get; set; }

            public Timer Timer { get; set; }

            public void Dispose()
            {
                // Timer stays null until Start runs, so disposing an unstarted instance does
                // nothing.
                if (Timer != null)
                {
                    Timer.Dispose();
                }
            }
        }

        #endregion
    }
}
