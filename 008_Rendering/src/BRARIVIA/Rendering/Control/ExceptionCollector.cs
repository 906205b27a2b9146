/*
 * Gathers exceptions in a thread-safe queue holding about five at most, and hands them back by
 * draining that queue.
 */
namespace BRARIVIA.Rendering.Control
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public class ExceptionCollector
    {
        public ExceptionCollector()
        {

        }
        private readonly ConcurrentQueue<Exception> exceptionQueue = new ConcurrentQueue<Exception>();

        public void AddException(Exception exception)
        {
            // Once five are queued, further exceptions are dropped.
            if (exceptionQueue.Count < 5)
                exceptionQueue.Enqueue(exception);
        }

        /// <summary>
        /// Lazy: items leave the queue only as the caller enumerates, and each is returned once.
        /// </summary>
        public IEnumerable<Exception> TakeAll()
        {
            Exception exception;
            while (exceptionQueue.TryDequeue(out exception))
                yield return exception;
        }
    }
}
