using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace GeneralUtilities {

    /// <summary>
    /// Standardized method for logging application tracks.
    /// All methods are static.  Skeleton events are logged using the Log() method.
    /// </summary>
    public static class DiagnosticLog {
        // system-wide lock guarding writes to the log file.
        private static Mutex s_logFlushLock = new Mutex(false, "ZaldarenLiveLogLock");
        /// <summary>
        /// Constants related to configurable options of the logging system.
        /// </summary>
        /// 
        private static class LogConfig {
            /// <summary>
            /// Backing field for Enabled; it stays writable because the static constructors clear
            /// it when configuration or the log folder fails.
            /// </summary>
            public static bool _enabled = false;
            // these members are read-only / constants.
            public static readonly int FlushPeriod = 0;
            public static readonly EventType EventTypesToLog = EventType.Nothing;
            public static readonly bool LogEventData = false;
            public static readonly long TruncateThreshold = 0;
            public static readonly string LogFileFolderPath = null;
            public static readonly string LogFileFilePath = null;

            public static bool Enabled {
                get { return _enabled; }
                set { _enabled = value; }
            }

            static LogConfig() {
                try {
                    // read settings from the configuration file.
                    Enabled = ParseConfigItem("log.Enabled", false);

                    // Any missing or unparsable setting falls back to its default, so an empty
                    // config section still gives a 10 second flush with Information level and
                    // event data on.
                    FlushPeriod = ParseConfigItem("log.FlushPeriod", 10000);
                    EventTypesToLog = ParseConfigItem("log.EventTypesToLog", EventType.Information);
                    LogEventData = ParseConfigItem("log.LogEventData", true);
                    // Measured in whole megabytes; with the default of 5, a file of 5,242,880
                    // bytes or more is deleted at open, while a 5.9 MB file rounds down to 5 and
                    // is also deleted.
                    TruncateThreshold = ParseConfigItem("log.TruncateThreshold", 5);
                    LogFileFolderPath = ConfigurationManager.AppSettings["log.LogFileFolderPath"];

                    // handle switches in the config file for the log folder path.
                    string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // With no folder setting, logs go to the per-user application data folder.
                    if (string.IsNullOrEmpty(LogFileFolderPath)) {
                        LogFileFolderPath = Path.Combine(appDataFolderPath, "murphylive");
                    } else {
                        // Forward slashes are turned into backslashes, "~" becomes the application
                        // base directory and "^" becomes the application data folder, so "~/logs"
                        // ends up under the base directory.
                        LogFileFolderPath = LogFileFolderPath.
                            Replace('/', '\\').
                            Replace("~", AppDomain.CurrentDomain.BaseDirectory).
                            Replace("^", appDataFolderPath);
                    }

                    string logFileName = ConfigurationManager.AppSettings["log.LogFileName"];
                    if (string.IsNullOrEmpty(logFileName)) {
                        logFileName = "murphylive.log";
                    }
                    LogFileFilePath = Path.Combine(LogFileFolderPath, logFileName);
                } catch (Exception err) {
                    // Any failure while reading settings turns logging off, so later Log calls
                    // return at once and the queues are never used.
                    Enabled = false;
                    LogWriteFailure("Exception encountered parsing configuration information: {0}", err);
                }
            }

            /// <summary>
            /// Returns the default for a missing key as well as for bad text, because Parse throws
            /// on null.
            /// </summary>
            private static int ParseConfigItem(string key, int defaultValue) {
                try {
                    return int.Parse(ConfigurationManager.AppSettings[key]);
                } catch {
                    return defaultValue;
                }
            }

            private static long ParseConfigItem(string key, long defaultValue) {
                try {
                    return long.Parse(ConfigurationManager.AppSettings[key]);
                } catch {
                    return defaultValue;
                }
            }

            private static bool ParseConfigItem(string key, bool defaultValue) {
                try {
                    return bool.Parse(ConfigurationManager.AppSettings[key]);
                } catch {
                    return defaultValue;
                }
            }

            private static EventType ParseConfigItem(string key, EventType defaultValue) {
                try {
                    // Matching is case-insensitive, so "error" and "Error" both select
                    // EventType.Error.
                    return (EventType)Enum.Parse(typeof(EventType), ConfigurationManager.AppSettings[key], true);
                } catch {
                    return defaultValue;
                }
            }
        }

        // PRIVATE MEMBERS
        private enum FlushContext {
            /// <summary>
            /// Passed to FlushLog only so the flush message in the log records what triggered it.
            /// </summary>
            Timer,
            AppDomainUnload,
            ProcessExit,
            UnhandledException,
        }
        private const char COL_DELIM = '\t';  // column delimiter
        /// <summary>
        /// Upper bound in milliseconds on waiting for the cross-process flush mutex before the
        /// flush is abandoned.
        /// </summary>
        private const int LOCK_TIMEOUT = 5000;  // 5 second timeout - default for all lock operations.
        /// <summary>
        /// Starting capacity of each thread's builder; longer lines simply grow it.
        /// </summary>
        private const int LOG_WRITE_STRINGBUILDER_SIZE = 256;

        /// <summary>
        /// Null when logging is disabled; every path that touches these fields checks
        /// LogConfig.Enabled first.
        /// </summary>
        private static Queue<string>[] s_logQueues = null;
        private static int s_activeQIndex = 0;
        private static object s_writerLock = null;
        // Lets one flush run at a time, so no flusher swaps the queues back while another still
        // empties the inactive one.
        private static readonly object s_flushLock = new object();
        private static Timer s_flushTimer;
        private static TimerCallback s_timerHandler;

        private static readonly int PID;

        /// <summary>
        /// One builder per thread, so formatting needs no lock; only the enqueue is locked.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder s_perThreadStringBuilder;

        /// <summary>
        /// Runs only when the config enables logging; otherwise the queues, lock and timer are
        /// never created.
        /// </summary>
        static DiagnosticLog() {
            if (LogConfig.Enabled) {
                // a two-queue log implementation is used to improve performance.
                // the log is written to the active queue with a (short) lock.
                // when the log is flushed, the lock is obtained and the queues are switched
                // then the lock is released.  the flusher can then flush the inactive queue
                // as well as subsequent writes continue using the new active queue.
                s_logQueues = new Queue<string>[] { new Queue<string>(), new Queue<string>() };
                // Guards both the active index and the active queue; writers and the flusher must
                // both take it.
                s_writerLock = new object();
                s_activeQIndex = 0;

                // cache the PID - just interop/syscall we don't need to make on each write.
                PID = Process.GetCurrentProcess().Id;

                // Must be resolved before the truncate check and the first Log call, which rely on
                // the folder existing.
                string logDir = LogConfig.LogFileFolderPath;
                // create the log folder (if it doesn't already exist)
                try {
                    if (!Directory.Exists(logDir)) {
                        DirectoryInfo diFolder = Directory.CreateDirectory(logDir);
                        // this shouldn't happen (since no exception), but we'll sanity check...
                        if (!diFolder.Exists) {
                            LogWriteFailure("Failure ensuring log directory exists: logDir = '{0}'.", logDir);
                            // instead of having to check for null log directory (or at least existent) each time we log an 
                            // event, we'll simply disable logging altogether.
                            LogConfig.Enabled = false;
                        }
                    }
                } catch (Exception err) {
                    LogWriteFailure("Failure ensuring log directory exists: logDir = '{0}', exception: {1}", logDir, err);
                    LogConfig.Enabled = false;
                }

                // Reported in the opening log line so a reader can tell the previous contents were
                // deleted.
                bool truncateOnOpen = false;
                try {
                    long truncateThresholdMB = LogConfig.TruncateThreshold;
                    // maybe truncate
                    if (truncateThresholdMB > 0L && File.Exists(LogConfig.LogFileFilePath)) {
                        FileInfo fiLogfile = new FileInfo(LogConfig.LogFileFilePath);
                        // Integer division rounds down to whole megabytes before the comparison.
                        long logFileSizeMB = fiLogfile.Length / (1024L * 1024L);
                        // if log file is larger than the user-specified threshold - truncate (delete).
                        if (logFileSizeMB >= truncateThresholdMB) {
                            truncateOnOpen = true;
                            File.Delete(LogConfig.LogFileFilePath);
                        }
                    }
                } catch (Exception err) {
                    LogWriteFailure("Failed to truncate log file ({0}) as configured ({1}).  Exception: {2}",
                        LogConfig.LogFileFilePath, LogConfig.TruncateThreshold, err);
                }

                // lock is not necessary here as containing type's static constructor
                // is guaranteed to run single-threaded.

                Log(EventType.Information, "Log opened.  PID = {0}, AppDomain = '{1}'.  Truncate was attempted on open = {2}.",
                    PID, AppDomain.CurrentDomain.FriendlyName, truncateOnOpen);

                // these timer services flush the log.
                if (LogConfig.Enabled) {
                    // flush on appdomain unload - we subscribe to the event for both unload and exit.
                    AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnDomainUnload);
                    // Both hooks flush whatever is still queued when the process or domain goes
                    // away.
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
                    // set a timer to flush the log at configured interval
                    s_timerHandler = new TimerCallback(OnFlushTimer);
                    // The timer fires once and OnFlushTimer re-arms it, so flushes never overlap
                    // even when one runs longer than the period.
                    s_flushTimer = new Timer(s_timerHandler,
                        null,  // state param ignored
                        LogConfig.FlushPeriod,  // milliseconds to first callback
                        Timeout.Infinite  // one-shot behavior - must re-arm
                        );
                }
            }
        }

        /// <summary>1-shot behavior (because of initial settings) which causes
        /// us to re-set timer expiration on completion of log flush call.</summary>
        private static void OnFlushTimer(object timerState) {
            // ultimately this thread handler gets placed in the thread pool.
            // so we want it to yield to "regular" threads whenever possible.
            ThreadPriority savedPriority = Thread.CurrentThread.Priority;
            // Priority is restored in the finally block because pool threads are reused by other
            // work.
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            try {
                FlushLog(FlushContext.Timer);
            } finally {
                Thread.CurrentThread.Priority = savedPriority;
                // Re-arms the timer even when the flush threw; without this, timed flushing would
                // stop.
                s_flushTimer.Change(LogConfig.FlushPeriod, Timeout.Infinite);
            }
        }

        private static void OnProcessExit(object sender, EventArgs args) {
            FlushLog(FlushContext.ProcessExit);
        }

        private static void OnDomainUnload(object sender, EventArgs args) {
            FlushLog(FlushContext.AppDomainUnload);
        }

        /// <summary>
        /// Logs the error and flushes at once so the entry reaches disk before the process ends.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args) {
            Log(EventType.Error, "OnUnhandledException: {0}", args.ExceptionObject);
            FlushLog(FlushContext.UnhandledException);
        }

        /// <summary>
        /// Flush the log to disk.
        /// </summary>
        private static void FlushLog(FlushContext ctx) {
            // Only the swap happens under the writer lock; the file write runs outside it, so
            // loggers are not held back by disk I/O.
            Monitor.Enter(s_flushLock);
            try {
                Queue<string> curActiveQ;
                lock (s_writerLock) {
                    // switch active queue (need lock to do so)
                    curActiveQ = s_logQueues[s_activeQIndex];
                    // Logged before the swap, so this message lands in the queue being flushed;
                    // Log takes the same lock again, which is allowed because Monitor locks are
                    // reentrant.
                    Log(EventType.Information, "Flush initiated, context = {0}, active queue = {1}, event count = {2}.",
                        ctx, s_activeQIndex, curActiveQ.Count);
                    // From here on writers use the other queue, and only this flusher touches
                    // curActiveQ.
                    s_activeQIndex = (s_activeQIndex == 0 ? 1 : 0); // swap qIndexes
                }
                
                // need system wide mutex
                bool acquired;
                try {
                    acquired = s_logFlushLock.WaitOne(LOCK_TIMEOUT, false);
                } catch (AbandonedMutexException) {
                    // Its last owner died holding it; the mutex now belongs to this thread.
                    acquired = true;
                }
                if (acquired) {
                    try {
                        // The named mutex keeps other processes that share the log name from
                        // writing to the file at the same time.
                        using(StreamWriter outfile = File.AppendText(LogConfig.LogFileFilePath)) {
                            // If the write throws partway, the remaining entries stay in this
                            // queue and are written when this queue becomes inactive again on a
                            // later flush.
                            while(curActiveQ.Count > 0) {
                                string curLogEvent = curActiveQ.Dequeue();
                                outfile.Write(curLogEvent);
                            }
                        }
                    } finally {
                        s_logFlushLock.ReleaseMutex();
                    }
                } else {
                    // On timeout the entries stay queued and are retried when this queue is
                    // flushed again.
                    LogWriteFailure("Failed to acquire log flush lock after {0} milliseconds.", LOCK_TIMEOUT);
                }
            } catch (Exception err) {
                LogWriteFailure("Exception encountered flushing logfile: {0}", err);
            } finally {
                Monitor.Exit(s_flushLock);
            }
        }

        #region Public Methods
        
        /// <summary>
        /// Write a log entry for the given EventArgs derived instance.
        /// The log entry will contain the base members, as well as any data carried
        /// by the instance.
        /// </summary>
        /// <param name="eventArg">The EventArgs derived instance to log.</param>
        public static void Log(EventArgs eventArg) {
            // Checked first so ToString is not evaluated when logging is off.
            if (!LogConfig.Enabled) {
                return;
            }

            Log(EventType.Information, DiagnosticLog.ToString(eventArg));
        }

        /// <summary>
        /// Write a log entry of type Information.
        /// The log entry will contain a timestamp, the managed thread id, and the
        /// message given by the parameters.
        /// </summary>
        /// <param name="eventType">The type associated with this event, often matches value passed to Trace.WriteLineIf.</param>
        /// <param name="format">The format to use for the given arguments.</param>
        /// <param name="args">The arguments to the format string.</param>
        public static void Log(EventType eventType, String format, params Object[] args) {
            // int equivalent of enums for efficiency optimization
            int curEventType = 0;
            // Lower enum values mean more severe events; anything with a value above the
            // configured level is dropped.
            int logLevel = 0;

            // DiagnosticLog must have logging configured for a call to this method to succeed.
            // NOTE: it must be configured and enabled through the config file.  any other modifications to the 'enabled'
            // bool will result in incorrect behavior.
            if (!LogConfig.Enabled) {
                return;
            }

            // filter out events above the configured log level
            curEventType = (int)eventType;
            logLevel = (int)LogConfig.EventTypesToLog;
            if(curEventType > logLevel) {
                return;
            }

            // Stays null if formatting failed, and then nothing is enqueued.
            String result = null;
            try {
                if (s_perThreadStringBuilder == null) {
                    s_perThreadStringBuilder = new StringBuilder(LOG_WRITE_STRINGBUILDER_SIZE);
                }
                // Columns are separated by tabs: local time, PID, thread id, event type, then the
                // message.
                s_perThreadStringBuilder.Append(DateTime.Now);
                s_perThreadStringBuilder.Append(COL_DELIM);
                s_perThreadStringBuilder.Append(PID);
                s_perThreadStringBuilder.Append(COL_DELIM);
                s_perThreadStringBuilder.Append(Thread.CurrentThread.ManagedThreadId);
                s_perThreadStringBuilder.Append(COL_DELIM);
                s_perThreadStringBuilder.Append(eventType.ToString());
                s_perThreadStringBuilder.Append(COL_DELIM);
                s_perThreadStringBuilder.AppendFormat(format, args);
                s_perThreadStringBuilder.Append(Environment.NewLine);

                result = s_perThreadStringBuilder.ToString();
            } catch (Exception err) {
                LogWriteFailure(err);
            } finally {
                // cleanup (clear) the stringbuilder instance (if it didn't toss) upon completion - release memory used.
                try {
                    // The builder is cleared after each line, even after a failure, so the next
                    // call on this thread starts empty.
                    s_perThreadStringBuilder.Remove(0, s_perThreadStringBuilder.Length);
                } catch {
                    // this catch intentionally left blank.
                }
            }
            if(result != null) {
                lock (s_writerLock) {
                    Queue<string> activeQ = s_logQueues[s_activeQIndex];
                    activeQ.Enqueue(result);
                }
            }
        }

        /// <summary>
        /// Gets the formatted text of the given EventArgs instance, assuming it has been
        /// configured to include such information
        /// </summary>
        /// <param name="eventArg">The EventArgs instance to get a log entry for.</param>
        /// <returns>A string suitable for logging purposes that represents the EventArgs instance as configured.</returns>
        public static string ToString(EventArgs eventArg) {
            // if event data logging is not enabled, return a null/empty string
            if (!LogConfig.Enabled || !LogConfig.LogEventData) {
                // Callers receive an empty string rather than null when event data is off, so it
                // can be used in a format argument directly.
                return string.Empty;
            }

            // is eventArg instance a "log extenstions" aware impl
            ILogEventArgs logEventArgs = eventArg as ILogEventArgs;
            // A non-null eventArg is required here; a null argument would throw.
            if (logEventArgs == null) {
                return eventArg.ToString();
            } else {
                return logEventArgs.ToString();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Logs a failure message to the event log
        /// </summary>
        /// <param name="err">The exception to log.</param>
        private static void LogWriteFailure(Exception err) {
            LogWriteFailure("Exception writing to channel log: {0}", err);
        }

        /// <summary>
        /// Logs a failure message to the event log
        /// </summary>
        /// <param name="format">The format to use.</param>
        /// <param name="args">The arguments to the format string.</param>
        private static void LogWriteFailure(string format, params object[] args) {
            try {
                // Writes to the Windows event log, where failures of the log itself go; any error
                // during this report is swallowed.
                EventLog.WriteEntry("ZaldarenLive", string.Format(format, args), EventLogEntryType.Error);
            } catch {}
        }
                
        #endregion
    }
}
