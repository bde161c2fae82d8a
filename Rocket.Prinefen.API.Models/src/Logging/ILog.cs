/*
 * Logging contract that takes one message string per call, at error, info or debug level.
 */
namespace Rocket.Prinefen.API.Models.Logging
{
    public interface ILog
    {
        void Error(string message);
        void Info(string message);
        void Debug(string message);
    }
}
