namespace ValdaRen.Model
{
    /// <summary>
    /// Page visits of one course item on one day, kept until sent.
    /// </summary>
    public class PageViewAnalyticsData
    {
        public int CourseId { get; set; }
        public int CourseItemId { get; set; }
        public int PageVisits { get; set; }
        public string CurrentDate { get; set; }

        /// <summary>
        /// Time spent on the page, in milliseconds.
        /// </summary>
        public int TimeSpent { get; set; }
        public string CourseItemType { get; set; }
    }
}
