using System;
using ValdaRen.Helpers;

namespace ValdaRen.Manager.ErrorManager
{
    /// <summary>
    /// This class handles all the DB exceptions thrown by the DB Manager
    /// </summary>
    internal class DBManagerError : Exception
    {
        public static readonly string DATABASE_OPERATION_FAILURE = LocResources.AppResource.DatabaseOperationFailure;

       /// <summary>
       /// Each construction reports to App Center, even if the instance is never thrown.
       /// </summary>
       public DBManagerError(string message) : base(message)
        {
            /***********For App Center***********/
            AppCenterAnalyticsTracking.TrackAppException(this, false);
            AppCenterAppTracking.TrackCustomException(this);
        }

		/// <summary>
		/// A null inner exception is replaced by a plain one with the same message, so
		/// InnerException is never null after this constructor.
		/// </summary>
		public DBManagerError(string message, Exception innerException) : base(message, innerException ?? new Exception(message))
        {
            /***********For App Center***********/
            AppCenterAnalyticsTracking.TrackAppException(this, false);
            AppCenterAppTracking.TrackCustomException(this);
        }

        public override string ToString()
        {
            return string.Format("DBManagerError: {0}", Message);
        }
        
        /// <summary>
        /// Gets the error text.
        /// </summary>
        /// <returns>The error text.</returns>
        public string getErrorText()
        {
            // Returns the same localized text whatever Message holds.
            return DATABASE_OPERATION_FAILURE;
        }
    }
}
