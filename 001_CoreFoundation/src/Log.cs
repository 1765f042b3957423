/*
 * Static logging front end. Each call passes through CanPrintLog, which checks the Enable switch,
 * a non-null handler and LogLevel, before reaching the ILogHandler; by default that handler writes
 * to Unity's Debug console. Severity numbers rise with verbosity, from Exception 0 to Info 3. The
 * Format variants build their string only after the check passes.
 */
using System;

namespace CoreFoundation
{
    [Pair("Lua", "LogEx")]
    public static class Log
    {

        /// <summary>
        /// The log handler
        /// </summary>
        public static ILogHandler LogHandler
        {
            get
            {
                return logHandler;
            }
            set
            {
                // Setting null silences all output, since CanPrintLog refuses when no handler is
                // set.
                logHandler = value;
            }
        }

        /// <summary>
        /// The log level
        /// </summary>
        public static int LogLevel
        {
            get
            {
                return logLevel;
            }
            // Highest level number that prints; the default of -1 prints everything.
            set
            {
                logLevel = value;
            }
        }

        /// <summary>
        /// The swicth of log
        /// </summary>
        public static bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                enable = value;
            }
        }

        /// <summary>
        /// Lower numbers are more severe, and a message prints when its number is at most LogLevel.
        /// </summary>
        public enum LogType
        {
            Info = 3,
            Warnning = 2,
            Error = 1,
            Exception = 0
        }

        static int logLevel = -1; //0(exception) 1(error) 2(warning) 3(info)

        static bool enable = true;
        /// <summary>
        /// The loghandler
        /// </summary>
        static ILogHandler logHandler = new DefaultLogHandler();

        class DefaultLogHandler : ILogHandler
        {

            #region [Implementation of ILogHandler]

            /// <summary>
            /// The default handler ignores the level number.
            /// </summary>
            public void Info(object message, uint logLevel)
            {
                UnityEngine.Debug.Log(message);
            }

            public void Error(object message)
            {
                UnityEngine.Debug.LogError(message);
            }

            public void Exception(Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
            }

            public void Warning(object message)
            {
                UnityEngine.Debug.LogWarning(message);
            }

            #endregion
        }

        #region [Log functions]

        public static void Info(object message)
        {
            if (CanPrintLog((int)LogType.Info))
                logHandler.Info(message, (uint)LogType.Info);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            if (CanPrintLog((int)LogType.Info))
                logHandler.Info(string.Format(format, args), (uint)LogType.Info);
        }

        /// <summary>
        /// level 越大打印log的级别越高
        /// </summary>
        public static void InfoWithLevel(object message, uint level)
        {
            // Shifts by Info's 3 so that level 0 means plain Info. Level 2 becomes 5 and prints
            // only when LogLevel is negative or at least 5.
            level += (uint)LogType.Info;
            if (CanPrintLog((int)level))
                logHandler.Info(message, level);
        }

        /// <summary>
        /// level 越大打印log的级别越高
        /// </summary>
        public static void InfoWithLevelFormat(uint level, string format, params object[] args)
        {
            level += (uint)LogType.Info;
            if (CanPrintLog((int)level))
                logHandler.Info(string.Format(format, args), level);
        }

        public static void Warning(object message)
        {
            if (CanPrintLog((int)LogType.Warnning))
                logHandler.Warning(message);
        }

        public static void WarningFormat(string format, params object[] args)
        {
            if (CanPrintLog((int)LogType.Warnning))
                logHandler.Warning(string.Format(format, args));
        }

        public static void Error(object message)
        {
            if (CanPrintLog((int)LogType.Error))
                logHandler.Error(message);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            if (CanPrintLog((int)LogType.Error))
                logHandler.Error(string.Format(format, args));
        }

        public static void Exception(Exception exception)
        {
            if (CanPrintLog((int)LogType.Exception))
                logHandler.Exception(exception);
        }

        /// <summary>
        /// For example, with LogLevel 1, Exception (0) and Error (1) print while Warnning (2) and
        /// Info (3) do not.
        /// </summary>
        static bool CanPrintLog(int level)
        {
            if (!enable ||
                logHandler == null)
                return false;

            if (logLevel < 0 ||
                level <= logLevel)
                return true;
            return false;
        }
        #endregion
    }

}
