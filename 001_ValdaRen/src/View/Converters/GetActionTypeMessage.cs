/*
 * Converts a numeric notification action into the localized phrase shown beside the sender, taking
 * the text from AppResource so it follows the app language.
 */
using System;
using System.Globalization;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class GetActionTypeMessage : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Names what the notification's sender did (an EnumHelper.Action id): posted or replied
        /// in a forum, announced, added a course. Actions with nothing to add give an empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is converted to int and cast to EnumHelper.Action; the cast does not check
            // the number, so an id with no matching member falls through to default.
            switch ((EnumHelper.Action)ConversionHelper.ConvertValue<int>(value))
            {
                case EnumHelper.Action.ForumPost:
                    return AppResource.ForumPost;
                case EnumHelper.Action.ForumReply:
                    return AppResource.ForumReply;
                // Course and group announcements share one phrase.
                case EnumHelper.Action.CourseAnnouncement:
                case EnumHelper.Action.GroupAnnouncement:
                    return AppResource.AnnouncementMessage;
                // Four ways of gaining a course share the AddedToNewCourse text, while an admin
                // adding the user to a course has its own text below.
                case EnumHelper.Action.CourseAdded:
                case EnumHelper.Action.GroupCourseAdded:
                case EnumHelper.Action.CourseEnrollment:
                case EnumHelper.Action.CourseAssignment:
                    return AppResource.AddedToNewCourse;
                case EnumHelper.Action.CourseAdminAdded:
                    return AppResource.AddedToCourseByAdmin;
                case EnumHelper.Action.CourseUpdated:
                    return AppResource.NewUpdateText;
                // Any action not listed, unknown ids included, yields an empty string rather than
                // null, so a bound label simply shows nothing.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
