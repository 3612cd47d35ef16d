using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;
using ValdaRen.Helpers;

namespace ValdaRen.Model
{
    /// <summary>
    /// A notification or announcement (Type, an EnumHelper.NotificationType value) as stored on
    /// the device. NotificationId is the server id; the local key is _id.
    /// </summary>
    public class Notification : INotifyPropertyChanged
    {
        private int status;
        private bool isHighlightSelectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public Notification()
        {
        }

        /// <summary>
        /// A notification holding the fields the server sent.
        /// </summary>
        public Notification(ServerNotificationEntity serverNotification)
        {
            NotificationId = serverNotification.NotificationId;
            Type = serverNotification.Type;
            Action = serverNotification.Action;
            Status = serverNotification.Status;
            CreatedBy = serverNotification.CreatedBy;
            CreateDateTime = serverNotification.CreateDateTime;
            Message = serverNotification.Message;
            DetailsJSON = serverNotification.DetailsJSON;
        }

        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int NotificationId { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// An EnumHelper.Action value: what the notification is about.
        /// </summary>
        public int Action { get; set; }

        /// <summary>
        /// An EnumHelper.NotificationStatus value.
        /// </summary>
        public int Status
        {
            get { return status; }
            set { status = value; RaisePropertyChanged("Status"); }
        }

        /// <summary>
        /// An EnumHelper.SyncState value: whether Status has reached the server.
        /// </summary>
        public int SyncState { get; set; }

        /// <summary>
        /// The sender; -1 when it is not an administrator.
        /// </summary>
        public int CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The details as the server sent them: JSON with CourseId, LessonId, ThreadId,
        /// CourseName and adminDetails.
        /// </summary>
        public string DetailsJSON { get; set; }

        /// <summary>
        /// DetailsJSON parsed; filled by NotificaitonHelper.ParseNotificationDetails.
        /// </summary>
        [Ignore]
        public NotificationDetails Details { get; set; }

        [Ignore]
        public bool IsHighlightSelectedItem
        {
            get { return isHighlightSelectedItem; }
            set { isHighlightSelectedItem = value; RaisePropertyChanged("IsHighlightSelectedItem"); }
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// A notification as the server sends it.
    /// </summary>
    public class ServerNotificationEntity
    {
        public int NotificationId { get; set; }
        public int Type { get; set; }
        public int Action { get; set; }
        public int Status { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string Message { get; set; }
        public string DetailsJSON { get; set; }

        /// <summary>
        /// True when obj is a Notification holding the same server fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            Notification notification = obj as Notification;
            if (notification == null)
            {
                return false;
            }
            return NotificationId == notification.NotificationId &&
                Type == notification.Type &&
                Action == notification.Action &&
                Status == notification.Status &&
                CreatedBy == notification.CreatedBy &&
                CreateDateTime == notification.CreateDateTime &&
                Message == notification.Message &&
                DetailsJSON == notification.DetailsJSON;
        }

        public override int GetHashCode()
        {
            return NotificationId.GetHashCode();
        }
    }

    /// <summary>
    /// One page of notifications from the server.
    /// </summary>
    public class NotificationServiceResponseEntity
    {
        public string Error { get; set; }

        /// <summary>
        /// The link to the next page; null on the last page.
        /// </summary>
        public NextPageEntity NextPageEntity { get; set; }
        public List<ServerNotificationEntity> Notifications { get; set; }
    }

    /// <summary>
    /// The link to the next page of notifications; its createdBefore value is the time stamp
    /// the next request starts from.
    /// </summary>
    public class NextPageEntity
    {
        public string NextPageLink { get; set; }
    }

    /// <summary>
    /// A notification status to send to the server.
    /// </summary>
    public class NotificationStatusUpdate
    {
        public int _id { get; set; }
        public int NotificationId { get; set; }
        public EnumHelper.NotificationStatus Status { get; set; }
    }

    /// <summary>
    /// The server's answer for one notification status sent: Id is the server id, Status true
    /// when it was stored. _id is the local key, filled in by the client.
    /// </summary>
    public class NotificationStatusUpdateResponse
    {
        public int Id { get; set; }
        public bool Status { get; set; }
        public int _id { get; set; }
    }
}
