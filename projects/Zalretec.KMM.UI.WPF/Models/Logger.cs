/*
 * Sends log messages to Serilog and also raises each one as PublishLogsEvent for in-process
 * subscribers. SetDirectory must run once to build the file and Debug sinks. Until then, Serilog's
 * default static logger discards the writes, but the event still fires. Publish adds a prefix to
 * messages from known senders and then sends them to the per-level methods by LogLevel. Each of
 * those methods raises the event first and then writes to Serilog. Close flushes the sinks at
 * shutdown.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMM.UI.WPF.Properties;
using Serilog;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using System;
using System.IO;

namespace Zalretec.KMM.UI.WPF.Models
{
    public static class Logger
    {
        private static string _LogDirectory;
        /// <summary>
        /// A single switch shared by the whole logger, so changing MinimumLevel at runtime changes
        /// what reaches both sinks without rebuilding the logger.
        /// </summary>
        private static LoggingLevelSwitch _LevelSwitch;
        /// <summary>
        /// Raised synchronously on the caller's thread with a null sender, before the Serilog write
        /// and regardless of the level switch, so subscribers also receive messages that Serilog
        /// filters out.
        /// </summary>
        public static event LogEventHandler PublishLogsEvent;
        public static LoggingLevelSwitch LevelSwitch { get { return _LevelSwitch; } }

        // static constructor is called before the first use of any static reference to class
        static Logger() {
            _LevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            // Gives Serilog's internal diagnostics a handler that does nothing, so sink failures
            // are silently dropped.
            SelfLog.Enable(msg => { });
        }

        public static void SetDirectory(string directory) {
            // A null or empty _LogDirectory is the only thing that allows setup. Passing an empty
            // string leaves it empty, which puts the log in the current directory and lets a later
            // call run setup again.
            if (string.IsNullOrEmpty(_LogDirectory)) {
                _LogDirectory = directory;
                // The stored setting is cast straight to LogEventLevel, whose values run from 0 =
                // Verbose to 5 = Fatal.
                LevelSwitch.MinimumLevel = (LogEventLevel)Settings.Default.LogLevelDisplayed;
                // With a daily rolling interval, Serilog inserts the date into the file name
                // before the extension. retainedFileCountLimit then keeps only the newest 31
                // files.
                string fileDirectory = Path.Combine(_LogDirectory, "Logfile.log");
                // The switch is the global floor, and each sink filters further. For example, with
                // the switch at Information, a Debug message is dropped everywhere, an Information
                // message goes only to the Debug output, and a Warning goes to both.
                Log.Logger = new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(LevelSwitch)
                    .WriteTo.File(
                        fileDirectory,
                        rollingInterval: RollingInterval.Day,
                        restrictedToMinimumLevel: LogEventLevel.Warning, // log anything from warning and above
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        retainedFileCountLimit: 31)
                    .WriteTo.Debug(
                        restrictedToMinimumLevel: LogEventLevel.Verbose, // log everything
                        outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                    .CreateLogger();
                return;
            }
            // Reached on any call made after a directory has been set.
            throw new ApplicationException("Path for _LogDirectory can't be defined twice!");
        }

        public static void Publish(object sender, LogEventArgs args) {
            // Senders must pass the Type object itself, such as typeof(BALManager). An instance or
            // any other type gives no prefix.
            Type senderType = sender as Type;
            if (senderType == typeof(BALManager)) {
                args = new LogEventArgs(args.Level, "[BAL] " + args.Message, args.Exception);
            } else if (senderType == typeof(HALManager)) {
                args = new LogEventArgs(args.Level, "[HAL] " + args.Message, args.Exception);
            }
            // LogLevel values without a case are dropped without being logged. Verbose and Debug
            // do not take the exception, so it is lost at those levels.
            switch (args.Level) {
                case LogLevel.Miscellaneous:
                    Verbose(args.Message);
                    break;
                case LogLevel.Debug:
                    Debug(args.Message);
                    break;
                case LogLevel.Information:
                    Information(args.Message, args.Exception);
                    break;
                case LogLevel.Warning:
                    Warning(args.Message, args.Exception);
                    break;
                case LogLevel.Error:
                    Error(args.Message, args.Exception);
                    break;
                case LogLevel.Fatal:
                    Fatal(args.Message, args.Exception);
                    break;
            }
        }

        public static void Verbose(string message) {
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Miscellaneous, message, null));
            Log.Verbose(message);
        }

        public static void Debug(string message) {
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Debug, message, null));
            Log.Debug(message);
        }

        public static void Information(string message, Exception ex = null) {
            // For this message text, the exception's message is appended to the text and the
            // exception object itself is not passed on. Callers must therefore supply a non-null
            // exception with it.
            if (message.Contains("Unknown device on port COM1")) {
                PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Information, message + " - " + ex.Message, null));
                Log.Information(message + " - " + ex.Message);
                return;
            }
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Information, message, ex));
            Log.Information(ex, message);
        }

        public static void Warning(string message, Exception ex = null) {
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Warning, message, ex));
            // Serilog receives a warning at Error level, so sinks label it ERR, while subscribers
            // still see LogLevel.Warning.
            Log.Error(ex, message);
        }

        public static void Error(string message, Exception ex) {
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Error, message, ex));
            Log.Error(ex, message);
        }

        public static void Fatal(string message, Exception ex) {
            PublishLogsEvent?.Invoke(null, new LogEventArgs(LogLevel.Fatal, message, ex));
            Log.Fatal(ex, message);
        }

        public static void Close() {
            // Flushes and disposes the sinks. After this, writes through the static Log go to a
            // silent logger, though PublishLogsEvent still fires.
            Log.CloseAndFlush();
        }
    }
}
