using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ValdaRen.Helpers;

namespace ValdaRen.Model
{
    /// <summary>
    /// The content of a lesson course item. Id is the server id of the lesson (the course item's
    /// Id); the local key is _id.
    /// </summary>
    public class Lesson
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Local key (_id) of the course.
        /// </summary>
        [ForeignKey(typeof(Course))]
        public int CourseId { get; set; }

        /// <summary>
        /// Local key (_id) of the course item.
        /// </summary>
        [ForeignKey(typeof(CourseItem))]
        public int CourseItemId { get; set; }
        public int ServerCourseId { get; set; }
        public string ThumbUrl { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The lesson's title; stored as Name.
        /// </summary>
        [Ignore]
        public string Title { get { return Name; } set { Name = value; } }
        public string LessonName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// What is played or opened.
        /// </summary>
        public string LessonContentUrl { get; set; }

        /// <summary>
        /// What a download fetches.
        /// </summary>
        public string LessonDownloadUrl { get; set; }
        public bool isCompleted { get; set; }

        /// <summary>
        /// An EnumHelper.LessonStatus value; a lesson not yet downloaded is Online.
        /// </summary>
        public int isLocal { get; set; } = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
        public string LocalPath { get; set; }
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public int ProgressPercentage { get; set; }
        public long LessonSizeOnDisk { get; set; }
        public bool isExam { get; set; }

        /// <summary>
        /// The server's text tracks: JSON with a textTracks array.
        /// </summary>
        public string VideoTextTracks { get; set; }

        /// <summary>
        /// The downloaded text tracks: a JSON list of TextTrack with local file URIs.
        /// </summary>
        public string TextTracksLocal { get; set; }
        public string FileType { get; set; }
        public string AuxPdfUrl { get; set; }
        public string AuxPptUrl { get; set; }
        public string AuxVideoUrl { get; set; }
        public string AuxWordUrl { get; set; }
        public string AuxZipUrl { get; set; }
        public string TotalDuration { get; set; }
        public string Tags { get; set; }
        public bool IsChild { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SecondaryContent> secondaryContent { get; set; }

        /// <summary>
        /// True when both lessons are equal field by field. The local download state is not
        /// compared.
        /// </summary>
        public bool Compare(Lesson obj)
        {
            if (obj != null)
            {
                if (BytesReceived == obj.BytesReceived &&
                    Id == obj.Id &&
                    LessonContentUrl == obj.LessonContentUrl &&
                    LessonDownloadUrl == obj.LessonDownloadUrl &&
                    LessonName == obj.LessonName &&
                    LessonSizeOnDisk == obj.LessonSizeOnDisk &&
                    Name == obj.Name &&
                    ProgressPercentage == obj.ProgressPercentage &&
                    ServerCourseId == obj.ServerCourseId &&
                    ThumbUrl == obj.ThumbUrl &&
                    TotalBytesToReceive == obj.TotalBytesToReceive &&
                    isCompleted == obj.isCompleted &&
                    isExam == obj.isExam &&
                    FileType == obj.FileType &&
                    VideoTextTracks == obj.VideoTextTracks)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
