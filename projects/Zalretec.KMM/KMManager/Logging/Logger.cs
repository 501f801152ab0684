/*
 * Writes application log lines to a rolling text file through Serilog, and suppresses a message
 * that repeats within five seconds. The static constructor builds the folder path under the local
 * application data folder, creates it, and configures a single shared logger. Verbose, Info, Warn
 * and Error all pass through IsRepeatedMessage, so they share one last-message record across
 * levels. Debug and Fatal write directly and leave that record untouched.
 */
using Serilog;
using System;
using System.IO;

namespace Zalretec.KMManager.Logging
{
    public static class Logger
    {
        private static readonly ILogger LoggerInstance;
        private static readonly string LogFileDirectoryPath;
        private static readonly string TxtLogFilePath;
        /// <summary>
        /// Starts at the default DateTime, so the first check sees a very large gap and never
        /// counts as a repeat.
        /// </summary>
        private static DateTime LastLogDateTime;
        private static string LastLogMessage;
        /// <summary>
        /// Makes sure that only one "repeated" notice is written for each unbroken run of repeats.
        /// It is cleared when a new message gets through.
        /// </summary>
        private static bool LastMessageWasRepeated;

        static Logger()
        {
            LogFileDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Adlos", "KannMOTION", "LogFiles") + Path.DirectorySeparatorChar;
            TxtLogFilePath = LogFileDirectoryPath + @"KMMNG_Log.txt";
            LastLogDateTime = default(DateTime);
            LastLogMessage = "";
            LastMessageWasRepeated = false;

            // The folder path ends with a separator, so GetDirectoryName returns the folder
            // itself, and the whole chain of folders is created.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFileDirectoryPath));

            // Files are capped at 1 GiB (1073741824 bytes) each, and at most 31 are kept.
            LoggerInstance = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.RollingFile(
                    pathFormat: TxtLogFilePath,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    retainedFileCountLimit: 31
                )
                .CreateLogger();
        }

        public static void Verbose(string message, Exception exception = null)
        {
            // Here is an example. A message "A" at 0s is written. "A" at 3s writes the notice. "A"
            // at 6s is dropped silently, because the window is measured from 3s. A "B" after that
            // is written and clears the flag.
            if (!IsRepeatedMessage(message))
            {
                LoggerInstance.Verbose(exception, message);
                LastMessageWasRepeated = false;
            }
            else
            {
                if (LastMessageWasRepeated == false)
                {
                    LoggerInstance.Verbose("Last log was repeated once or multiple times.");
                    LastMessageWasRepeated = true;
                }
            }
        }

        public static void Debug(string message, Exception exception = null)
        {
            LoggerInstance.Debug(exception, message);
        }

        public static void Info(string message, Exception exception = null)
        {
            if (!IsRepeatedMessage(message))
            {
                LoggerInstance.Information(exception, message);
                LastMessageWasRepeated = false;
            }
            else
            {
                if (LastMessageWasRepeated == false)
                {
                    LoggerInstance.Information("Last log was repeated once or multiple times.");
                    LastMessageWasRepeated = true;
                }
            }
        }

        public static void Warn(string message, Exception exception = null)
        {
            if (!IsRepeatedMessage(message))
            {
                LoggerInstance.Warning(exception, message);
                LastMessageWasRepeated = false;
            }
            else
            {
                if (LastMessageWasRepeated == false)
                {
                    LoggerInstance.Warning("Last log was repeated once or multiple times.");
                    LastMessageWasRepeated = true;
                }
            }
        }

        public static void Error(string message, Exception exception)
        {
            if (!IsRepeatedMessage(message))
            {
                LoggerInstance.Error(exception, message);
                LastMessageWasRepeated = false;
            }
            else
            {
                if (LastMessageWasRepeated == false)
                {
                    LoggerInstance.Error("Last log was repeated once or multiple times.");
                    LastMessageWasRepeated = true;
                }
            }
        }

        public static void Fatal(string message, Exception exception)
        {
            LoggerInstance.Fatal(exception, message);
        }

        /// <summary>
        /// Updates the stored message and time on every call, whether or not the message repeats.
        /// Because of this, a message sent every four seconds is suppressed for as long as it keeps
        /// coming. The comparison ignores level, so a Warn of the same text right after an Info is
        /// also treated as a repeat.
        /// </summary>
        private static bool IsRepeatedMessage(string message)
        {
            bool isRepeat;
            TimeSpan timeSinceLastLog = DateTime.Now - LastLogDateTime;

            if (LastLogMessage == message && timeSinceLastLog.TotalSeconds < 5)
            {
                isRepeat = true;
            }
            else
            {
                isRepeat = false;
            }

            LastLogMessage = message;
            LastLogDateTime = DateTime.Now;

            return isRepeat;
        }
    }
}
