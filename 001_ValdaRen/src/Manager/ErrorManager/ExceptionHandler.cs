using ValdaRen.Helpers;
using System;

namespace ValdaRen.Manager.ErrorManager
{
    /// <summary>
    /// Every path ends in LogError, so handling here only reports; nothing is rethrown.
    /// </summary>
    internal static class ExceptionHandler
    {
        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="ex">Exception.</param>
        public static void HandleException(Exception ex)
        {
            LogError(ex);
        }

        /// <summary>
        /// Handles the exception with custom message.
        /// </summary>
        /// <param name="customMessage">Custom message.</param>
        /// <param name="ex">Exception.</param>
        public static void HandleException(string customMessage, Exception ex)
        {
            // With a null or empty customMessage, ex is logged unchanged.
            Exception customException = ex;
            if (!string.IsNullOrEmpty(customMessage))
            {
                // If ex is null, its message and stack trace add empty text, leaving the custom
                // message, a space and a line break; the original is kept as InnerException.
                customException = new Exception(customMessage + " " + ex?.Message + "\n" + ex?.StackTrace, ex);
            }

            LogError(customException);
        }

        /// <summary>
        /// Logs the exception to App Center.
        /// </summary>
        /// <param name="e">Exception.</param>
        public static void LogError(Exception e)
        {
            /***********For App Center***********/
            AppCenterAnalyticsTracking.TrackAppException(e, false);
            AppCenterAppTracking.TrackCustomException(e);
        }
    }
}
