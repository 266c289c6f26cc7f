namespace Daldevel.Rpc.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    public static class Logger
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// LogToMemory: Log to print later
        /// This is also used to print logs when we have an exception
        /// </summary>
        private static readonly List<string> logs = new List<string>();

        /// <summary>
        /// Logger settings
        /// </summary>
        public static LoggerSettings Settings { get; } = new LoggerSettings();

        /// <summary>
        /// Settings that control how messages are logged
        /// </summary>
        public class LoggerSettings
        {
            /// <summary>
            /// Telling where to log to file
            /// Needs to be a full path
            /// </summary>
            public string LogFilePath { get; set; }

            /// <summary>
            /// Used to chose witch flag will be logged
            /// </summary>
            public LogType LogFilter { get; set; } = LogType.All;

            /// <summary>
            /// Flip this switch to show thread id in messages
            /// </summary>
            public bool LogThread { get; set; } = true;

            /// <summary>
            /// Flip this switch to show datetime on messages
            /// </summary>
            public bool LogTime { get; set; } = true;

            /// <summary>
            /// Flip this swtich to enable console logging
            /// </summary>
            public bool LogToConsole { get; set; }

            /// <summary>
            /// Flip this switch to log to memory
            /// </summary>
            public bool LogToMemory { get; set; }
        }

        /// <summary>
        /// Delete log file
        /// </summary>
        public static void ClearLogFile()
        {
            if (!string.IsNullOrWhiteSpace(Settings.LogFilePath))
            {
                try
                {
                    File.Delete(Settings.LogFilePath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(@"Failed to log to file " + Settings.LogFilePath + @", " + e.Message);
                }
            }
        }

        /// <summary>
        /// CreateFileNameWithTime
        /// </summary>
        /// <param name="prefix">string prefix, default = "" </param>
        /// <param name="suffix"> string </param>
        /// <returns> log fileName with time prefixing</returns>
        public static string CreateFileNameWithTime(string prefix = "", string suffix = ".log")
        {
            var now = DateTime.Now;
            return prefix + $"{now.Hour}-{now.Minute}-{now.Second}-{now.Millisecond}" + suffix;
        }

        /// <summary>
        /// Debug messages
        /// </summary>
        /// <param name="message"> DEBUG message </param>
        public static void Debug(string message)
        {
            Log(message, LogType.Debug);
        }

        /// <summary>
        /// Will disable a log type, to disable all logs flags will need to be set one at a time
        /// </summary>
        /// <param name="logType"> The log flag </param>
        public static void DisableLogType(LogType logType)
        {
            Settings.LogFilter &= ~logType;
        }

        /// <summary>
        /// Will enable a log type to be filtered, to enable all logs EnableLogType(LogType.All)
        /// </summary>
        /// <param name="logType"> The log Flag </param>
        public static void EnableLogType(LogType logType)
        {
            Settings.LogFilter |= logType;
        }

        /// <summary>
        /// Log errors but keep going
        /// </summary>
        /// <param name="message"> Error message </param>
        public static void Error(string message)
        {
            Log(message, LogType.Error);
        }

        /// <summary>
        /// Recursive exceptions displayer
        /// </summary>
        /// <param name="ex"> The exception </param>
        /// <param name="recursive"> Recursive call flip switch </param>
        public static void Exception(Exception ex, bool recursive = true)
        {
            Log(ex.Message, LogType.Exception);
            Log(ex.StackTrace, LogType.Exception);
            if (recursive)
            {
                if (ex is AggregateException e)
                {
                    Log("InnerExceptions :", LogType.Exception);
                    foreach (var innerException in e.InnerExceptions)
                    {
                        Exception(innerException);
                    }
                }
                else if (ex.InnerException != null)
                {
                    Log("InnerException :", LogType.Exception);
                    Exception(ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Fatal errors might crash the application
        /// </summary>
        /// <param name="message"> Fatal context</param>
        public static void Fatal(string message)
        {
            Log(message, LogType.Fatal);
        }

        /// <summary>
        /// Standard messages
        /// </summary>
        /// <param name="message"> Standard message</param>
        public static void Message(string message)
        {
            Log(message, LogType.Message);
        }

        /// <summary>
        /// Prints the in-memory logs to the console
        /// </summary>
        public static void PrintLogsToConsole()
        {
            lock (logLock)
            {
                foreach (var log in logs)
                {
                    Console.WriteLine(log);
                }
            }
        }

        /// <summary>
        /// Same as message it's reserved for TRACE messages
        /// </summary>
        /// <param name="message"> TRACE message</param>
        public static void Trace(string message)
        {
            Log(message, LogType.Trace);
        }

        /// <summary>
        /// Warning messages
        /// </summary>
        /// <param name="message"> WARNING context</param>
        public static void Warning(string message)
        {
            Log(message, LogType.Warning);
        }

        private static void DoLogToConsole(string message)
        {
            if (Settings.LogToConsole)
            {
                Console.WriteLine(message);
            }
        }

        private static void DoLogToFile(string message)
        {
            if (Settings.LogFilePath != null && !string.IsNullOrWhiteSpace(Settings.LogFilePath))
            {
                try
                {
                    File.AppendAllLines(Settings.LogFilePath, new[] { message });
                }
                catch (Exception e)
                {
                    Console.WriteLine(@"Failed to log to file " + Settings.LogFilePath + @", " + e.Message);
                }
            }
        }

        private static void DoLogToMemory(string message)
        {
            if (Settings.LogToMemory)
            {
                logs.Add(message);
            }
        }

        private static void Log(string message, LogType logType = LogType.All)
        {
            if (Settings.LogFilter.HasFlag(logType))
            {
                lock (logLock)
                {
                    // Prepare message

                    // Add log type
                    var messageToLog = $"[{logType}]";

                    // Add thread
                    if (Settings.LogThread)
                    {
                        messageToLog += $"[{Thread.CurrentThread.Name ?? "Unnamed thread"}({Thread.CurrentThread.ManagedThreadId})] ";
                    }

                    // Add time
                    if (Settings.LogTime)
                    {
                        messageToLog += "[" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + "] ";
                    }

                    // Add message
                    messageToLog += message;


                    // At this point the messages is ready to be logged
                    DoLogToConsole(messageToLog);

                    DoLogToMemory(messageToLog);

                    DoLogToFile(messageToLog);
                }
            }
        }
    }
}
