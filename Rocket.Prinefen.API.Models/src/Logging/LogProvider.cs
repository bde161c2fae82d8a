namespace Rocket.Prinefen.API.Models.Logging
{
    /// <summary>
    /// Gives the libraries that do not reference log4net a logger that writes through it
    /// </summary>
    public static class LogProvider
    {
        public static ILog GetLogger()
        {
            // Each call builds a new wrapper, and every caller gets the logger named
            // "Rocket.Prinefen" from this assembly's repository, whatever class asks.
            return new Log4netLog(log4net.LogManager.GetLogger(typeof(LogProvider).Assembly, "Rocket.Prinefen"));
        }

        private class Log4netLog : ILog
        {
            private readonly log4net.ILog logger;

            public Log4netLog(log4net.ILog logger)
            {
                this.logger = logger;
            }

            public void Error(string message) { logger.Error(message); }

            public void Info(string message) { logger.Info(message); }

            public void Debug(string message) { logger.Debug(message); }
        }
    }
}
