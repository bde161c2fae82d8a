/*
 * Wraps one log4net logger, obtained per type in the constructor, and forwards each call to the
 * matching level: Debug, Info, Warn, Error or Fatal. LogException writes two Error entries, the
 * application info line and then the exception's message with the exception; the first is left out
 * on request.
 */
using log4net;
using LannoTia.Utils;
using System;

namespace LannoTia.Log
{
    /// <summary>
    /// ILogger on log4net, configured from App.config
    /// </summary>
    public class Logger : ILogger
    {
        private readonly ILog log;

        public Logger(Type type)
        {
            // log4net names the logger after the type's full name, so App.config can set levels
            // per class.
            log = LogManager.GetLogger(type);
        }

        /// <param name="doSkipVersionInfo">leave out the application's version line (ApplicationUtils logs its own failures so)</param>
        public void LogException(Exception exception, bool doSkipVersionInfo = false)
        {
            if (!doSkipVersionInfo)
            {
                // Written before the exception so that each logged failure carries the application
                // info.
                log.Error(ApplicationUtils.getApplicationInfo());
            }
            log.Error(exception.Message, exception);
        }

        public void LogError(string message) { log.Error(message); }

        public void LogWarningMessage(string message) { log.Warn(message); }

        public void LogInfoMessage(string message) { log.Info(message); }

        /// <summary>
        /// Writes the exception as LogException does, but without the application info line.
        /// </summary>
        public void Error(Exception exception) { log.Error(exception.Message, exception); }

        public void Debug(object message) { log.Debug(message); }

        public void Debug(object message, Exception exception) { log.Debug(message, exception); }

        public void Error(object message) { log.Error(message); }

        public void Error(object message, Exception exception) { log.Error(message, exception); }

        public void Fatal(object message) { log.Fatal(message); }

        public void Fatal(object message, Exception exception) { log.Fatal(message, exception); }

        public void Info(object message, Exception exception) { log.Info(message, exception); }

        public void Info(object message) { log.Info(message); }

        public void Warn(object message) { log.Warn(message); }

        public void Warn(object message, Exception exception) { log.Warn(message, exception); }
    }
}
