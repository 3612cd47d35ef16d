using System.Collections.Generic;

namespace ValdaRen.Model.CKBModels
{
    /// <summary>
    /// The server's answer to a content search: the courses and the lessons found.
    /// </summary>
    public class CKBSearchResponse
    {
        public CKBSearchResults CourseSearchResults { get; set; }
        public CKBSearchResults LessonSearchResults { get; set; }
    }

    /// <summary>
    /// The hits of one kind.
    /// </summary>
    public class CKBSearchResults
    {
        public List<CKBSearchResult> Results { get; set; }
    }

    /// <summary>
    /// One hit: a course (CourseId) or a lesson of it.
    /// </summary>
    public class CKBSearchResult
    {
        public string CourseId { get; set; }
        public string CourseItemId { get; set; }
        public string CourseDescription { get; set; }
        public string FileType { get; set; }
        public int LessonId { get; set; }
        public string Title { get; set; }
        public string LessonThumbnailUrl { get; set; }
    }
}
