using System;
using System.Collections.ObjectModel;
using ValdaRen.Helpers;

namespace ValdaRen.Model
{
    /// <summary>
    /// What a client manager hands back to a view: the items loaded and how the load went.
    /// </summary>
    public class ViewEventArgs<T> : EventArgs
    {
        public ObservableCollection<T> Result { get; set; }
        public EnumHelper.Status Status { get; set; }
        public string ErrorText { get; set; }

        /// <summary>
        /// The client manager that raised the event.
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// True when the course's items must be taken in order.
        /// </summary>
        public bool LearningFlowType { get; set; }

        /// <summary>
        /// True when the server has no content for the user.
        /// </summary>
        public bool NoConent { get; set; }

        /// <summary>
        /// True when courses are present to show.
        /// </summary>
        public bool BroadcastCoursesPresent { get; set; }
    }

    /// <summary>
    /// The result of opening or downloading a lesson, or the progress of a download.
    /// </summary>
    public class ViewerEventArgs : EventArgs
    {
        /// <summary>
        /// Server id of the lesson.
        /// </summary>
        public int Id { get; set; }
        public string FileType { get; set; }
        public string LocalFilePath { get; set; }

        /// <summary>
        /// The lesson's URL on the server.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// True when the lesson is opened from the device.
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// An ErrorHelper.StatusCodes value.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// The downloaded text tracks: a JSON list of TextTrack.
        /// </summary>
        public string TextTracksLocalFilepath { get; set; }

        /// <summary>
        /// Download progress in percent.
        /// </summary>
        public int Progress { get; set; }
    }

    /// <summary>
    /// Whether something the view waits for is the case, e.g. new notifications.
    /// </summary>
    public class ViewStatusArgs : EventArgs
    {
        public bool CurrentStatus { get; set; }
    }
}
