/*
 * Names the preference keys for a stored download url, file name and course id.
 */
namespace ValdaRen.Model.Enums
{
    public enum SharedPreferenceKey
    {
        DownloadUrlPreferenceKey,
        FileNamePreferenceKey,
        CourseIdPreferenceKey
    }
}
