/*
 * Measures how long a block of code runs and logs the elapsed milliseconds at a severity chosen
 * from five thresholds. A LogTimer starts its stopwatch when constructed and writes one log line
 * when Dispose is called, so it fits a using block around the timed work. LogTimerFactory builds
 * timers with preset thresholds for kinds of work.
 */
using log4net;
using System;
using System.Diagnostics;

namespace VELTATIA.TRS.Common.Logging.Timer
{
    public class LogTimer : IDisposable
    {
        private Stopwatch sw = new Stopwatch();
        private readonly ILog log;
        private bool disposed = false;
        private string msg;
        /// <summary>
        /// Thresholds in milliseconds; Dispose tests them from fatal down to debug and logs at the
        /// first one the elapsed time reaches.
        /// </summary>
        private readonly long debugCount;
        private readonly long infoCount;
        private readonly long warnCount;
        private readonly long errorCount;
        private readonly long fatalCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LogTimer(ILog logging, string message, long fatal, long error, long warn, long info, long debug)
        {
            this.log = logging;
            this.msg = message;
            this.fatalCount = fatal;
            this.errorCount = error;
            this.warnCount = warn;
            this.infoCount = info;
            this.debugCount = debug;
            // Timing starts here, so the measured span runs from construction until Dispose.
            sw.Start();
        }

        /// Destructor.
        ~LogTimer()
        {
            // The finalizer passes false, so a timer that is never disposed explicitly logs
            // nothing.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {

                    long milliseconds = sw.ElapsedMilliseconds;
                    string extraMessage = " LogTimer: " + milliseconds.ToString();
                    // With the web service preset (200, 100, 50, 25, 0), an elapsed time of 120 ms
                    // fails the fatal test and is logged as Error; if the time is below every
                    // threshold, no line is written.
                    if (milliseconds >= this.fatalCount)
                    {
                        log.Fatal(this.msg + extraMessage);                       
                    }
                    else if (milliseconds >= this.errorCount)
                    {
                        log.Error(this.msg + extraMessage);
                    }
                    else if (milliseconds >= this.warnCount)
                    {
                        log.Warn(this.msg + extraMessage);
                    }
                    else if (milliseconds >= this.infoCount)
                    {
                        log.Info(this.msg + extraMessage);
                    }
                    else if (milliseconds >= this.debugCount)
                    {
                        log.Debug(this.msg + extraMessage);
                    }                 
                   
                }
            }
            // Set after the first call, so later Dispose calls write no further log line.
            this.disposed = true;
        }
    }


    /// <summary>
    /// Factory class that creates LogTimers
    /// </summary>
    public static class LogTimerFactory
    {
        /// <summary>
        /// Arguments run fatal, error, warn, info, debug; a debug threshold of 0 means every run is
        /// logged at Debug or higher.
        /// </summary>
        public static LogTimer WebServiceTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 200, 100, 50, 25, 0);
        }

        /// <summary>
        /// When msg is omitted, CallerMemberName fills it with the calling member's name.
        /// </summary>
        public static LogTimer DatabaseRunTimer(ILog logging, [System.Runtime.CompilerServices.CallerMemberName] string msg = "")
        {
            return new LogTimer(logging, msg, 1000, 500, 250, 100, 0);
        }

        public static LogTimer FileSystemTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 1000, 500, 250, 100, 0);
        }

        public static LogTimer DMSTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 1000, 500, 250, 100, 0);
        }

        public static LogTimer XMLProcessTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 100, 50, 25, 10, 0);
        }

        public static LogTimer JobProcessTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 10000, 5000, 2500, 1000, 0);
        }

        public static LogTimer ValidationTimer(ILog logging, string msg)
        {
            return new LogTimer(logging, msg, 1000, 500, 250, 100, 0);
        }
    }
}
