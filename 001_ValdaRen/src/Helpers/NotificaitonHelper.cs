/*
 * Fills each notification's Details by parsing its DetailsJSON. Course and lesson ids are read as
 * strings and converted to int, and the thread id and course name are kept as strings. The
 * sender's name and picture come from an optional adminDetails object, with a localized name and a
 * bundled image as fallbacks. Any exception while handling one notification is swallowed and the
 * loop moves on to the next.
 */
using System;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Newtonsoft.Json.Linq;

namespace ValdaRen.Helpers
{
    class NotificaitonHelper
    {
        public static void ParseNotificationDetails(ObservableCollectionExtended<Notification> notificationData)
        {
            foreach (var notification in notificationData)
            {
                try
                {
                    // A new Details object is set before parsing, so a notification whose JSON
                    // fails keeps an empty or partly filled object rather than earlier data.
                    notification.Details = new NotificationDetails();

                    var details = JObject.Parse(notification.DetailsJSON);

                    if (details["CourseId"] != null)
                    {
                        var courseId = ConversionHelper.ConvertValue<string>(details["CourseId"]);
                        if (courseId != null)
                        {
                            notification.Details.CourseId = ConversionHelper.ConvertValue<int>(courseId);
                        }
                    }

                    if (details["LessonId"] != null)
                    {
                        var lessonId = ConversionHelper.ConvertValue<string>(details["LessonId"]);
                        if (lessonId != null)
                        {
                            notification.Details.LessonId = ConversionHelper.ConvertValue<int>(lessonId);
                        }
                    }

                    if (details["ThreadId"] != null)
                    {
                        notification.Details.ThreadId = ConversionHelper.ConvertValue<string>(details["ThreadId"]);
                    }

                    if (details["CourseName"] != null)
                    {
                        notification.Details.CourseName = ConversionHelper.ConvertValue<string>(details["CourseName"]);
                    }


                    // The cast throws if adminDetails is present but not an object, and the catch
                    // then leaves Username and ProfilePicture unset.
                    var adminDetails = (JObject)details["adminDetails"];
                    if (adminDetails != null)
                    {
                        string img = ConversionHelper.ConvertValue<string>(adminDetails["adminPicture"]);
                        string name = ConversionHelper.ConvertValue<string>(adminDetails["adminFirstName"]);
                        // Name and picture fall back separately, so a sender with only a name
                        // still gets the fallback image.
                        notification.Details.Username = string.IsNullOrEmpty(name) ? LocResources.AppResource.User : name;
                        notification.Details.ProfilePicture = string.IsNullOrEmpty(img) ? "resource://ValdaRen.Images.user_fallback_circle.svg" : img;
                    }
                    else
                    {
                        notification.Details.Username = LocResources.AppResource.User;
                        notification.Details.ProfilePicture = "resource://ValdaRen.Images.user_fallback_circle.svg";
                    }
                }
                catch (Exception e)
                {
                     //ignore
                }
            }
        }

    }
}
