using System;
using System.Net.Http;
using System.Threading.Tasks;
using ValdaRen.Manager.ClientManager;
using ValdaRen.LocResources;
using Microsoft.Identity.Client;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace ValdaRen.Helpers
{
    public class ErrorHelper
    {
        public const int NameResolutionFailure = 1;

        public enum EnumRestApi
        {
            None = 1,
            GetCourse,
            ForumCommentResult,
            ForumCommentPost,
            ForumReplyCommentPost,
            DownloadLesson,
            GetUserStatus,
            GetCourseContent,
            GetCertificate,
            GetNotifications,
            UpdateProfilePicture,
            GetCoursesMetaContent,
            GetCKBSearchResults

        }
        public enum StatusCodes
        {
            Data_Fetch_Success = 1,
            Data_Fetch_Error,
            No_Internet_Connectivity,
            User_Not_Registered,
            No_Content_From_Service,
            Open_Pdf_Error,
            Request_Cancelled_Error
        }

        /// <summary>
        /// This function will return specific error message based on the Enum value/
        /// </summary>
        /// <param name="serviceApiCode">Enum to represent Rest Service Api call</param>
        /// <param name="statusCode">Enum to represent Response status code of the Service Api call</param>
        /// <returns>Returns Specific error message to show in the UI</returns>
        public static string GetErrorMessage(ErrorHelper.EnumRestApi serviceApiCode, StatusCodes statusCode)
        {
            // This check runs before the API switch, so a missing connection always shows the
            // network message, whatever API failed.
            if (statusCode == StatusCodes.No_Internet_Connectivity)
                return LocResources.AppResource.NetworkError;

            switch (serviceApiCode)
            {
                case EnumRestApi.ForumCommentResult: return ValdaRen.LocResources.AppResource.CommentsRetrieveFailure;
                case EnumRestApi.ForumCommentPost: return ValdaRen.LocResources.AppResource.CommentPostError;
                case EnumRestApi.ForumReplyCommentPost: return ValdaRen.LocResources.AppResource.ReplyCommentPostError;
                // A download can fail in two ways. Open_Pdf_Error means the file was fetched but
                // could not be opened, and any other status is reported as a download failure.
                case EnumRestApi.DownloadLesson: return statusCode == StatusCodes.Open_Pdf_Error ? ValdaRen.LocResources.AppResource.OpenFailedMsg : ValdaRen.LocResources.AppResource.DownloadFailedMsg;
                case EnumRestApi.GetCourseContent: return ValdaRen.LocResources.AppResource.LessonsRetrieveFailure;
                case EnumRestApi.GetUserStatus: return GetErrorMessageForUserStatus(statusCode);
                case EnumRestApi.GetCourse: return GetErrorMessageForNoContent(statusCode);
                case EnumRestApi.GetNotifications: return LocResources.AppResource.NotificationsNotFound;
                case EnumRestApi.UpdateProfilePicture: return LocResources.AppResource.UpdateProfilePictureFailure;
                // None, GetCertificate, GetCoursesMetaContent, GetCKBSearchResults and any unnamed
                // value (including 0, since the enum starts at 1) land here.
                default:
                    return LocResources.AppResource.ServiceFailureError;
            }
        }
        /// <summary>
        /// This method will handle the Access Token expire failures. It will retry the service hit call automatically after retrieving the Authentication Token again.
        /// </summary>
        /// <param name="loginObject">Login object which contains the Token Refresh Implementation for the respective clients</param>
        /// <param name="ex">Exception that has occured while doing the service api call</param>
        /// <param name="retryCount">Retry count to retry AL limit the number of retry</param>
        /// <returns>Status of the Token retry Success or Failure</returns>
        public static async Task<EnumHelper.Status> HandleServiceError(IClientLoginManager loginObject, Exception ex, int retryCount)
        {
            //On First attempt there is a chance that AccessToken might be Expired.
            if (retryCount == 0 && loginObject != null && loginObject.TokenRefreshRequired(ex))
            {
                await loginObject.RefreshToken();
                // Success is judged by whether Settings.AuthData is set after the refresh, not by
                // anything RefreshToken returns.
                if (Settings.AuthData != null)
                {
                    return EnumHelper.Status.Success;
                }
                else
                    return EnumHelper.Status.RefreshTokenFailure;
            }
            else
                return EnumHelper.Status.Failure;
        }

        /// <summary>
        /// This will take a specfic user status and return which specific error message to be displayed
        /// </summary>
        /// <param name="statusCode">Server response status</param>
        private static string GetErrorMessageForUserStatus(StatusCodes statusCode)
        {
            if (statusCode == StatusCodes.User_Not_Registered)
            {
                // The UserNotRegistered resource is a format string, and ApiConstants.BaseUrl
                // fills its {0} placeholder.
                return string.Format(LocResources.AppResource.UserNotRegistered, ApiConstants.BaseUrl);
            }
            return LocResources.AppResource.ServiceFailureError;
        }
        private static string GetErrorMessageForNoContent(StatusCodes statusCode)
        {
            if (statusCode == StatusCodes.No_Content_From_Service)
            {
                // Only No_Content_From_Service gets the course-specific text, and other GetCourse
                // failures get the generic message.
                return string.Format(LocResources.AppResource.CoursesNotFound, ApiConstants.BaseUrl);
            }
            return LocResources.AppResource.ServiceFailureError;
        }
    }
}
