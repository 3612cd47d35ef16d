// Stands in for the app's backend (part of stubs/Server): the content read from data.json beside the
// program, and the state kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValdaRen.Server
{
    /// <summary>The data file.</summary>
    public sealed class DataFile
    {
        public string DefaultUser { get; set; }
        public double AccessTokenMinutes { get; set; } = 60;
        public int SignedUrlMinutes { get; set; } = 60;
        public int NotificationPageSize { get; set; } = 5;
        public string PrivacyUrl { get; set; }
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<ProfileFieldData> ProfileFields { get; set; } = new List<ProfileFieldData>();
        public List<CategoryData> Categories { get; set; } = new List<CategoryData>();
        public List<ForumPost> ForumPosts { get; set; } = new List<ForumPost>();
        public List<NotificationData> Notifications { get; set; } = new List<NotificationData>();
        public List<JobData> Jobs { get; set; } = new List<JobData>();

        public static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip
        };

        public static DataFile Load(string path)
        {
            return JsonSerializer.Deserialize<DataFile>(File.ReadAllText(path), ReadOptions);
        }
    }

    public sealed class UserData
    {
        public int UserId { get; set; }
        public string Login { get; set; }
        public string UniqueId { get; set; }
        public List<int> Registered { get; set; } = new List<int>();
        public Dictionary<string, JsonNode> Profile { get; set; } = new Dictionary<string, JsonNode>();
    }

    public sealed class ProfileFieldData
    {
        public string Name { get; set; }
        public int MappingId { get; set; }
        public int DisplayOrder { get; set; }
        public string Type { get; set; }
        public bool Editable { get; set; }
        public bool Mandatory { get; set; }
        public List<string> PossibleValues { get; set; }
    }

    public sealed class CategoryData
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string CategoryDescription { get; set; }
        public string CategoryImage { get; set; }
        public List<CourseData> Courses { get; set; } = new List<CourseData>();
    }

    public sealed class CourseData
    {
        public int ProductId { get; set; }
        public string CourseName { get; set; }
        public string CourseDescription { get; set; }
        public string CourseImage { get; set; }
        public bool LearningFlowType { get; set; }
        public string CertificateAvailability { get; set; } = "NotApplicable";
        public List<ItemData> Items { get; set; } = new List<ItemData>();
    }

    /// <summary>A course item: a lesson (File or Url), a quiz (Questions) or the certificate item.</summary>
    public sealed class ItemData
    {
        public string ItemType { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string FileType { get; set; }
        public string File { get; set; }
        /// <summary>The file a download fetches, when not File itself (for example a document's PDF).</summary>
        public string Download { get; set; }
        public string Url { get; set; }
        public string TextTrack { get; set; }
        public string TotalDuration { get; set; }
        public string Tags { get; set; }
        public string QuizType { get; set; }
        public int PassingPercent { get; set; }
        public int NumOfAttempts { get; set; }
        public bool IsCertificationKc { get; set; }
        public string MessageOnQuizEnd { get; set; }
        public List<QuestionData> Questions { get; set; } = new List<QuestionData>();
    }

    public sealed class QuestionData
    {
        public int Id { get; set; }
        public int QuestionTypeId { get; set; } = 1;
        public string QuestionContent { get; set; }
        public List<string> Options { get; set; } = new List<string>();
        /// <summary>Index of the correct option.</summary>
        public int Answer { get; set; }
    }

    public sealed class ForumPost
    {
        public string Id { get; set; }
        public int LessonId { get; set; }
        public int AuthorId { get; set; }
        public TimeSpan Age { get; set; }
        public DateTime DatePosted { get; set; }
        public string PostMessage { get; set; }
        public string ParentPost { get; set; }
    }

    public sealed class NotificationData
    {
        public int NotificationId { get; set; }
        public int Type { get; set; }
        public int Action { get; set; }
        public int CreatedBy { get; set; }
        public TimeSpan Age { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string Message { get; set; }
        public JsonObject Details { get; set; }
        /// <summary>Null: shown to every user; else only to this user.</summary>
        public int? UserId { get; set; }
    }

    public sealed class JobData
    {
        public int Id { get; set; }
        public string JobName { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string Organization_Name { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Salary { get; set; }
        public string SalaryInRs { get; set; }
        public string Period { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Posted { get; set; }
        public int JobPostDays { get; set; }
        public int JobValidDays { get; set; }
        public string JobDescription { get; set; }
    }

    /// <summary>What one user has done: courses, lessons, quizzes, pictures, certificates, notifications, jobs.</summary>
    public sealed class UserState
    {
        public UserData User { get; set; }
        public HashSet<int> Registered { get; } = new HashSet<int>();
        public HashSet<int> CompletedLessons { get; } = new HashSet<int>();
        public Dictionary<int, QuizState> Quizzes { get; } = new Dictionary<int, QuizState>();
        public Dictionary<string, JsonNode> Profile { get; } = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        public string PicturePath { get; set; }
        public int PictureCount { get; set; }
        public Dictionary<int, string> Certificates { get; } = new Dictionary<int, string>();
        public Dictionary<int, int> NotificationStatus { get; } = new Dictionary<int, int>();
        public Dictionary<int, DateTime> JobApplications { get; } = new Dictionary<int, DateTime>();
        public string Language { get; set; }
    }

    public sealed class QuizState
    {
        public int Attempts { get; set; }
        public double BestScore { get; set; }
        public bool Passed { get; set; }
        public Dictionary<int, bool> LastCorrect { get; } = new Dictionary<int, bool>();
        public List<byte[]> ExamImages { get; } = new List<byte[]>();
    }

    public sealed class TokenInfo
    {
        public UserState User { get; set; }
        public DateTime Expires { get; set; }
    }
}
