/*
 * Logging contract used through Logger instances created per type. It offers a few
 * message-specific helpers, plus log4net-style Debug, Info, Warn, Error and Fatal methods that
 * take any object and optionally an exception.
 */
using System;

namespace LannoTia.Log
{
    public interface ILogger
    {
        void LogException(Exception exception, bool doSkipVersionInfo = false);

        void LogError(string message);

        void LogWarningMessage(string message);

        void LogInfoMessage(string message);

        void Error(Exception exception);
        
        void Debug(Object message);
        
        void Debug(Object message, Exception exception);
        
        void Error(Object message);
        
        void Error(Object message, Exception exception);
        
        void Fatal(Object message);
        
        void Fatal(Object message, Exception exception);
        
        void Info(Object message, Exception exception);
        
        void Info(Object message);

        void Warn(Object message);
        
        void Warn(Object message, Exception exception);
    }
}
