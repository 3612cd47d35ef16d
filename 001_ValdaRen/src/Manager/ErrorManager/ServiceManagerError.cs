/*
 * Wraps a failed service call in an exception that reports itself to App Center when it is
 * constructed. Its inner exception is then mapped two ways. GetErrorText turns it into user-facing
 * text. GetErrorInfo pairs the API code given at construction with a status code derived from the
 * inner exception's type and details.
 */
using System;
using System.IO;
using System.Net;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using Refit;

namespace ValdaRen.Manager.ErrorManager
{
    /// <summary>
    /// This class handles all the service exception.
    /// </summary>
    internal class ServiceManagerError : Exception
    {
        public static readonly string SERVICENETWORKFAILURE = AppResource.NetworkError;

        /// <summary>
        /// Returned by GetErrorText when the inner exception is an IOException or WebException.
        /// </summary>
        public static readonly string SERVICENETWORKFAILURERETRY = AppResource.ServiceNetworkFailureRetry;

        /// <summary>
        /// Set only by the three-argument constructor; the one-argument constructor leaves it at
        /// its default, and GetErrorInfo returns it as the tuple's first item.
        /// </summary>
        private readonly ErrorHelper.EnumRestApi serviceApiCode;

        public ServiceManagerError(string message) : base(message)
        {
            
			/***********For App Center***********/
            AppCenterAnalyticsTracking.TrackAppException(this, false);
            AppCenterAppTracking.TrackCustomException(this);
        }

		/// <summary>
		/// A null inner exception is replaced by a plain Exception with the same message, so
		/// InnerException is not null for errors built with this constructor.
		/// </summary>
		public ServiceManagerError(string message, Exception innerException, ErrorHelper.EnumRestApi serviceApiCode = ErrorHelper.EnumRestApi.None) : base(message, innerException ?? new Exception(message))
        {
            this.serviceApiCode = serviceApiCode;

            /***********For App Center***********/
            AppCenterAnalyticsTracking.TrackAppException(this, false);
            // Tracking runs inside the constructor, so creating the error reports it whether or
            // not it is ever thrown.
            AppCenterAppTracking.TrackCustomException(this);
            
        }

        public override string ToString()
        {
            return string.Format("ServiceManagerError: {0}", Message);
        }

        /// <summary>
        /// Gets the error text.
        /// </summary>
        /// <returns>The error text.</returns>
        public string GetErrorText()
        {
            string outputError = string.Empty;
            // Type patterns also match subclasses of IOException and WebException; a null
            // InnerException falls to the default case.
            switch (InnerException)
            {
                case IOException _:
                case WebException _:
                    outputError = SERVICENETWORKFAILURERETRY;
                    break;
                default:
                    outputError = SERVICENETWORKFAILURE;
                    break;
            }
            return outputError;
        }

        /// <summary>
        /// Gets the error info.
        /// </summary>
        /// <returns>The error info.</returns>
        public Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes> GetErrorInfo()
        {
            ErrorHelper.StatusCodes statusCode;
            if (InnerException != null && InnerException is ApiException && ((ApiException) InnerException).StatusCode == HttpStatusCode.NoContent)
            {
                // For example, an ApiException whose status is 204 No Content gives this code.
                statusCode = ErrorHelper.StatusCodes.No_Content_From_Service;
            }
            else if (InnerException is System.Net.Http.HttpRequestException && InnerException.InnerException != null && InnerException.InnerException is WebException && (((WebException)InnerException.InnerException).Status == WebExceptionStatus.ConnectFailure ||
                ((WebException)InnerException.InnerException).Status == WebExceptionStatus.NameResolutionFailure))
            {
                // Reached when an HttpRequestException wraps a WebException whose status is
                // ConnectFailure or NameResolutionFailure.
                statusCode = ErrorHelper.StatusCodes.No_Internet_Connectivity;
            }
            else if(InnerException?.GetType()?.ToString() == "Java.Net.UnknownHostException")
            {
                // Matched by the full type name as a string, so this code needs no compile-time
                // reference to that type.
                statusCode = ErrorHelper.StatusCodes.No_Internet_Connectivity;
            }
            else
            {
                statusCode = ErrorHelper.StatusCodes.Data_Fetch_Error;
            }
            // For example, an error built with the one-argument constructor around a 204
            // ApiException returns the default API code paired with No_Content_From_Service.
            return Tuple.Create(serviceApiCode, statusCode);
        }
    }
}
