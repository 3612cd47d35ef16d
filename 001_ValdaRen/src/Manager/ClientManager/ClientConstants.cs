/*
 * Defines the shared vocabulary between the client managers and the view-model layer: a status
 * enum for the auth callback and the delegate types that managers expose as events. Each delegate
 * takes the sender and an argument object. Data listeners carry a ViewEventArgs typed by the model
 * entity they deliver, such as notifications, forum comments, courses, lessons, quizzes or
 * questions. Status, download and playback listeners carry ViewStatusArgs or ViewerEventArgs
 * instead. ClientCourseContentManager, for example, declares its item and download events with
 * CourseItemsListener and DownloadCourseItemResponseListener.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System;
using System.Collections;
using System.Collections.Generic;
namespace ValdaRen.Manager.ClientManager
{
    public class ClientConstants
    {
        /// <summary>
        /// Empty constructor; every member is a nested type, so an instance carries no state of its
        /// own.
        /// </summary>
        public ClientConstants()
        {

        }

        /// <summary>
        /// Response status data to return to Client for AuthCallback.
        /// </summary>
        public enum ClientConfigUserResponse
        {
            RELOGIN,
            USER_NOT_REGISTERED,
            NO_COURSES_FOUND,
            SUCCESS,
            FAILURE,
            NETWORK_FAILURE_ERROR
            
        }


        /// <summary>
        /// NotificationDataListener and AnnouncementDataListener share the same signature and
        /// payload type, so one handler method can be attached to either event.
        /// </summary>
        public delegate void NotificationDataListener(object sender, ViewEventArgs<Model.Notification> eventArgs);

        public delegate void AnnouncementDataListener(object sender, ViewEventArgs<Model.Notification> eventArgs);

        public delegate void NotificationStatusListener(object sender, ViewStatusArgs statusArgs);

        public delegate void AnnouncementStatusListener(object sender, ViewStatusArgs statusArgs);

        public delegate void ForumsDataListener(object sender, ViewEventArgs<ForumComment> eventArgs);

        public delegate void SubmitForumsDataListener(object sender, ViewEventArgs<ForumComment> eventArgs);

        public delegate void JobResponseListener(object sender, ViewEventArgs<Job> list);

        public delegate void CourseResponseListener(object sender, ViewEventArgs<Course> list);

        public delegate void CourseMetaDetailsListener(object sender, ValdaRen.Model.ViewEventArgs<CourseMetaContent> courseMetaData);

        public delegate void LessonResponseListener(object sender, ViewEventArgs<Lesson> list);
        public delegate void LessonSecondaryContentResponseListener(object sender, ViewEventArgs<SecondaryContent> list);

        public delegate void QuizResponseListener(object sender, ViewEventArgs<Quiz> list);

        /// <summary>
        /// The delete listeners carry strings in their ViewEventArgs rather than model objects.
        /// </summary>
        public delegate void CourseItemDeleteListener(object sender, ViewEventArgs<String> eventArgs);

        public delegate void LessonDeleteListener(object sender, ViewEventArgs<String> eventArgs);

        public delegate void UnregisteredCourseDataResponseListener(object sender, ViewEventArgs<Category> list);

        public delegate void CourseItemsListener(object sender, ViewEventArgs<CourseItem> eventArgs);

        public delegate void DownloadCourseItemResponseListener(object sender, ViewEventArgs<CourseItem> list);

        public delegate void DownloadLessonsResponseListener(object sender, ViewEventArgs<Lesson> list);

        public delegate void LessonDownloadListener(object sender, ViewerEventArgs eventArgs);

        public delegate void LessonDownloadProgressListener(object sender, ViewerEventArgs eventArgs);

        public delegate void LessonPlayListener(object sender, ViewerEventArgs eventArgs);

        public delegate void QuizQuestionsResponseListener(object sender, ViewEventArgs<Question> list);

        /// <summary>
        /// Delivers the user profile as a string-to-string dictionary wrapped in ViewEventArgs.
        /// </summary>
        public delegate void UserProfileDataListener(object sender, ViewEventArgs<IDictionary<string, string>> user);
        public delegate void CourseAddedForDownloadListener(object sender, ViewStatusArgs statusArgs);

        /// <summary>
        /// Has the same sender-plus-args shape as the listeners, with a string payload, although
        /// its name has no Listener suffix.
        /// </summary>
        public delegate void IsUserImageTakenForExamQuiz(object sender, ViewEventArgs<String> eventArgs);


    }
}
