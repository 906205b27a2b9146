/*
 * Reads console lines in a loop and splits each one into arguments. It hands those arguments to
 * the subclass's OnProcessCommand until CancelProcessing is called. An exception from reading or
 * from handling a line is logged, and the loop goes on to the next line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Utils.Common.Logging;

namespace Utils.Common
{
    public abstract class BaseConsoleCommandsProcessor : BaseLoggerSource
    {
        /// <summary>
        /// Matches either a double-quoted run with its quotes kept, or a run of non-space
        /// characters; for example, copy "a b" c gives copy, "a b" and c.
        /// </summary>
        private readonly Regex m_ConsoleCommandRegex = new Regex(@"[\""].+?[\""]|[^ ]+", RegexOptions.Compiled);
        
        protected BaseConsoleCommandsProcessor()
        {
            LoggerName = "ConsoleCommandsProcessor";
        }

        private CancellationTokenSource m_cts;

        public void ProcessConsoleCommands() 
        {
            m_cts = new CancellationTokenSource();

            while (!m_cts.IsCancellationRequested)
            {
                try
                {
                    var line = Console.ReadLine();

                    // At end of input ReadLine returns null, so the loop keeps spinning here until
                    // cancellation is requested.
                    if (line == null)
                    {
                        continue;
                    }

                    LoggerHelper.LogInfo(this, "Processing command: {0}", line);

                    var args = m_ConsoleCommandRegex.Matches(line).Cast<Match>().Select(m => m.Value).ToArray();

                    OnProcessCommand(args);
                }
                catch (Exception exc)
                {
                    LoggerHelper.LogError(this, "Error occurred while reading console commands", exc);
                } 
            }
        }

        protected void CancelProcessing()
        {
            m_cts?.Cancel();
        }

        protected abstract void OnProcessCommand(string[] args);
    }
}
