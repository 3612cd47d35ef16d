/// <summary>
/// Plain data holder for one notification's course, lesson, thread and sender details.
/// </summary>
public class NotificationDetails
{
    public int CourseId { get; set; }
    public int LessonId { get; set; }
    public string ThreadId { get; set; }
    public string Username { get; set; }
    public string ProfilePicture { get; set; }
    public string CourseName { get; set; }
}
