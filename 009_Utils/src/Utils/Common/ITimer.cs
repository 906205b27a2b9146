/*
 * Describes a named timer with a logger, a time of day and a period, wrapping a
 * System.Threading.Timer and offering its own Dispose.
 */
using System;
using System.Threading;
using Utils.Common.Logging;

namespace Utils.Common
{
    public interface ITimer
    {
        ILoggerSource Logger { get; set; }
        string Name { get; set; }
        TimeSpan TimeOfDay { get; set; }
        TimeSpan Period { get; set; }
        Timer Timer { get; set; }

        void Dispose();
    }
}
