/*
 * Sends text messages to one log4net logger at a chosen severity, but only while the static
 * EnableLogging switch is on; it is off by default, so nothing is written until a caller turns it
 * on. The two Log overloads route severities the same way, and the second one first appends an
 * exception's message. Each logged call ends with a flush.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using log4net;
using Svg;

namespace Evrinex.SigPlusExtLite
{
    public static class LoggerWrapper
    {
        /// <summary>
        /// All calls share this single static logger under a fixed name, so log4net configuration
        /// for that name controls where output goes.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("SigPlusExtLite");

        /// <summary>
        /// Get/set property to enable logging
        /// </summary>
        public static bool EnableLogging { get; set; } = false;

        public static void Log(string message, LoggingType loggingType)
        {
            // While logging is disabled the message is dropped with no side effects.
            if (EnableLogging)
            {
                switch (loggingType)
                {
                    case LoggingType.DEBUG:
                        log.Debug(message);
                        break;
                    case LoggingType.INFO:
                        log.Info(message);
                        break;
                    case LoggingType.WARN:
                        log.Warn(message);
                        break;
                    case LoggingType.ERROR:
                        log.Error(message);
                        break;
                    case LoggingType.FATAL:
                        log.Fatal(message);
                        break;
                    // An enum value outside the five names, such as (LoggingType)7, is logged at
                    // Info.
                    default:
                        log.Info(message);
                        break;
                }

                // Asks log4net to flush buffered appenders without waiting, so output does not sit
                // in a buffer between calls.
                LogManager.Flush(0);
            }
        }

        public static void Log(string message, LoggingType loggingType, Exception ex)
        {
            if (EnableLogging)
            {
                // Only the exception's Message is added, not its type or stack trace: "Save
                // failed" with "Disk full" becomes "Save failed EX: Disk full". A null exception
                // leaves the text unchanged.
                if (ex != null)
                {
                    message += " EX: " + ex.Message;
                }

                switch (loggingType)
                {
                    case LoggingType.DEBUG:
                        log.Debug(message);
                        break;
                    case LoggingType.INFO:
                        log.Info(message);
                        break;
                    case LoggingType.WARN:
                        log.Warn(message);
                        break;
                    case LoggingType.ERROR:
                        log.Error(message);
                        break;
                    case LoggingType.FATAL:
                        log.Fatal(message);
                        break;
                    default:
                        log.Info(message);
                        break;
                }

                LogManager.Flush(0);
            }
        }

        public enum LoggingType
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL,
        }
    }
}
