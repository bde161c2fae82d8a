using LannoTia.Log;
using Rocket.Prinefen.API.Models.Exceptions;
using System;
using System.Windows;

namespace RocketExchangeCommon
{
    /// <summary>
    /// Logs an error that ends an action and shows it to the user; the caller decides whether the program goes on
    /// </summary>
    public static class GlobalExceptionHandler
    {
        private static readonly ILogger logger = new Logger(typeof(GlobalExceptionHandler));

        public static void HandleException(Exception exception)
        {
            // Task and reflection wrappers are unwrapped so that the log and the box show the
            // failure itself. The loop stops at a wrapper that has no inner exception.
            while ((exception is AggregateException || exception is System.Reflection.TargetInvocationException) && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            logger.LogException(exception);

            // A service error with an empty message shows its status code and reason phrase
            // instead.
            string message = exception is ServiceException service && string.IsNullOrEmpty(service.Message)
                ? service.StatusCode + " " + service.ReasonPhrase
                : exception.Message;
            // The box is shown on the UI thread, so a caller may run on any thread.
            Application.Current.Dispatcher.Invoke(() =>
                MessageBox.Show(message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error));
        }
    }
}
