/*
 * Downloads, in the background, each lesson of one queued course that passes the filter below,
 * then removes the course from the download queue once no such lesson is left. StartBackgroundTask
 * guards a single pass with a static flag and calls CheckAndDownloadFullCourse. That method asks
 * the client for a course key, loads the course content from the database and awaits
 * DownloadLessonLocally one lesson at a time. Each download works out a file name, then either
 * reuses an existing file or fetches the lesson and its subtitle tracks, refreshing expired blob
 * links first. It then writes the lesson back to the database as Local or Online. Progress and
 * results reach the screens as MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.Manager
{
    /// <summary>
    /// All members are static, so the flag and the helpers are shared by every caller in the app
    /// process.
    /// </summary>
    public class SyncManager
    {
        /// <summary>
        /// True while a pass runs. A call to StartBackgroundTask during that time returns at once
        /// and does not queue another pass.
        /// </summary>
        private static bool _syncInProgress;

        /// <summary>
        /// This method calls only one master method
        /// </summary>
        /// <returns></returns>
        public static async Task StartBackgroundTask()
        {
            if (_syncInProgress)
            {
                return;
            }
            _syncInProgress = true;
            try
            {
                await CheckAndDownloadFullCourse();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException("Error in Sync Manager", e);
            }

            // Reached even after an exception, because the catch above swallows it, so a failed
            // pass does not block later passes.
            _syncInProgress = false;
        }

        /// <summary>
        /// Handles at most one course per call. The client returns one primary key, or -1 when no
        /// course should be downloaded now.
        /// </summary>
        static async Task CheckAndDownloadFullCourse()
        {
            try
            {
                // There is a course
                var client = ClientAbstractionLayer.Instance().GetDefaultClient();
                var courseDBPrimaryKey = client.CheckShouldAllowDownloadCourseFromDB();
                // With -1 the method returns without touching the queue; a null course below ends
                // the pass in the same quiet way.
                if (courseDBPrimaryKey != -1)
                {
                    var course = client.GetCourseDetails(courseDBPrimaryKey);

                    if (course != null)
                    {
                        // Only lessons of type CourseItemType.Lesson that are not external links
                        // and whose isLocal is not LessonStatus.Local are downloaded. The same
                        // filter decides removal from the queue.
                        List<CourseItem> lessonsItemsList = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseContent(course)?.CourseItems
                               ?.Where(x => x != null && x.ItemType == (int)CourseItemType.Lesson && x.LessonData.isLocal != ConversionHelper.ConvertValue<int>(LessonStatus.Local) && x.LessonData.FileType !=
                                   StringConstants.ExternalLink).ToList();

                        // Lessons run one after another. Each await finishes before the next
                        // lesson starts, so this loop never has two lessons downloading at once.
                        foreach (var item in lessonsItemsList)
                        {
                            // When offline, the error snackbar is sent but the loop still tries
                            // the download. That returns No_Internet_Connectivity and breaks,
                            // unless the file already exists on the device.
                            if (!CrossConnectivity.Current.IsConnected)
                            {
                                MessagingCenter.Send("ShowErrorSnackBar", "AddCourseForDownload");
                            }
                            MessagingCenter.Send("ShowSnackBar", "AddCourseForDownload");
                            var lessonData = item.LessonData;
                            // The lesson row takes the course item's Id, which the download, the
                            // progress events and the database update all use.
                            lessonData.Id = item.Id;
                            var downloadingResult = await DownloadLessonLocally(lessonData, item.CourseId, item.Title);
                            // Data_Fetch_Success means the lesson is stored and the screens are
                            // told. Data_Fetch_Error moves on to the next lesson unless the device
                            // went offline. Any other value, including No_Internet_Connectivity
                            // and null, ends this pass.
                            if (downloadingResult?.StatusCode == (int)ErrorHelper.StatusCodes.Data_Fetch_Success)
                            {
                                // The ViewerEventArgs itself is the payload, carrying the local
                                // path, file type and serialized subtitle list.
                                MessagingCenter.Send(downloadingResult, "CourseDownloadCompleted");
                            }
                            else if (downloadingResult?.StatusCode != (int)ErrorHelper.StatusCodes.Data_Fetch_Error)
                            {
                                break;
                            }
                            else if (downloadingResult?.StatusCode == (int)ErrorHelper.StatusCodes.Data_Fetch_Error)
                            {
                                if (!CrossConnectivity.Current.IsConnected)
                                {
                                    MessagingCenter.Send("ShowErrorSnackBar", "AddCourseForDownload");
                                    break;
                                }
                            }
                        }

                        // Runs after the loop whether it finished or broke early; the method
                        // checks for itself whether any lessons remain.
                        RemoveTheCourseFromQueue(course);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException("Error on course downloading: ", e);
            }
        }

        /// <summary>
        /// Queries the course content again with the same filter as the download loop, so lessons
        /// just saved as Local drop out. Example: three lessons all saved as Local give a count of
        /// 0 and the queue entry is removed; if one was saved as Online the course stays queued for
        /// a later pass. Being async void, it is not awaited and finishes after the caller returns.
        /// </summary>
        private static async void RemoveTheCourseFromQueue(Course course)
        {
            try
            {
                var allLessonCount = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseContent(course)?.CourseItems
               ?.Where(x => x.ItemType == (int)CourseItemType.Lesson && x.LessonData.isLocal != ConversionHelper.ConvertValue<int>(LessonStatus.Local) &&
               x.LessonData.FileType != StringConstants.ExternalLink).ToList();
                if (allLessonCount.Count == 0)
                {
                    // Only CourseId and DownloadFullCourse are set on the entry passed for
                    // removal.
                    var courseToDelete = new DownloadQueue
                    {
                        CourseId = course.Id,
                        DownloadFullCourse = true
                    };
                    MessagingCenter.Send("ShowSuccessMsgSnackBar", "AddCourseForDownload");
                    // The success snackbar appears two seconds before the queue entry is actually
                    // removed.
                    await Task.Delay(2000);
                    ClientAbstractionLayer.Instance().GetDefaultClient().RemoveCourseEntryFromDownloadQueue(courseToDelete);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException("Error on course downloading: ", e);
            }
        }

        /// <summary>
        /// Passed to both DownloadFile calls; each progress event is forwarded unchanged under the
        /// CourseProgressLessonWise message.
        /// </summary>
        private static void DownloadProgressListener(object sender, ViewerEventArgs eventArgs)
        {
            MessagingCenter.Send(eventArgs, "CourseProgressLessonWise");
        }

        /// <summary>
        /// Returns null for an empty URL and Data_Fetch_Error when anything throws. Otherwise it
        /// returns an event with the status code, local path, file type and serialized subtitle
        /// list.
        /// </summary>
        private static async Task<ViewerEventArgs> DownloadLessonLocally(Lesson lesson, int courseId, string lessonName)
        {
            string lessonUrl = lesson.LessonDownloadUrl;
            // Starts as success, so the reuse-existing-file branch keeps it; only the download and
            // offline branches overwrite it.
            int statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;
            if (!string.IsNullOrEmpty(lessonUrl))
            {
                Lesson lessonLocal = lesson;
                try
                { 
                //get filename from lesson url
                var formattedLessonUrl = FormatUrl(lessonUrl);
                // The name is taken after FormatUrl, so a space appears as %20. Example: for
                // a/b/c.mp4?x=1 the name is c.mp4?x=1, then the query is cut to give c.mp4.
                var fileName = formattedLessonUrl.Substring(formattedLessonUrl.LastIndexOf("/") + 1);
                if (fileName.IndexOf("?") > -1)
                {
                    fileName = fileName.Substring(0, fileName.IndexOf("?"));
                }

                // The file name alone decides whether a download is needed. The returned path
                // string is used as is, and null means the file is absent.
                var file = DependencyService.Get<IOpenUrl>().IsFileExists(fileName);
                string localPath = string.Empty;
                List<TextTrack> localVideoTextTracks = new List<TextTrack>();

                // decide local path
                    if (file == null)
                    {
                        //File doesnt exists
                        //verify internet
                        if (CrossConnectivity.Current.IsConnected)
                        {
                                //refresh blob url
                                if (UtilityHelper.CheckRefreshBlobUrl(lesson.LessonContentUrl))
                                {
                                    // The expired content link, and the download link with it
                                    // (the same link or another file of the lesson), are
                                    // replaced before the download starts. The stored links for
                                    // the whole course are refreshed in the background.
                                    var validBlobUrl = await GetValidBlobUrl(lesson.LessonContentUrl, lesson.Id);
                                    lesson.LessonDownloadUrl = lessonUrl == lesson.LessonContentUrl ? validBlobUrl : await GetValidBlobUrl(lessonUrl, lesson.Id);
                                    lesson.LessonContentUrl = validBlobUrl;
                                    // The file name was taken from the old link and is not
                                    // recomputed, so the refreshed file is saved under the same
                                    // name.
                                    formattedLessonUrl = FormatUrl(lesson.LessonDownloadUrl);
                                    //Update all course list with updated url
                                    UpdateAllCoursesLessonUrl(courseId);
                                }

                                //Download Subtitles
                                if (lessonLocal.VideoTextTracks != null)
                                {
                                    // The JSON must hold a textTracks array. Bad JSON or a missing
                                    // key throws and sends the lesson down the Data_Fetch_Error
                                    // path.
                                    var result = JObject.Parse(lesson.VideoTextTracks);
                                    var objects = JsonConvert.DeserializeObject<List<TextTrack>>(result["textTracks"].ToString());

                                    foreach (TextTrack textTrack in objects)
                                    {
                                        var trackFileName = textTrack.Src.Substring(textTrack.Src.LastIndexOf("/") + 1);
                                        if (trackFileName.IndexOf("?") > -1)
                                        {
                                            trackFileName = trackFileName.Substring(0, trackFileName.IndexOf("?"));
                                            // Example: sub.vtt?t=1 becomes sub.vtt and then sub
                                            // followed by a new GUID and .vtt. Names without a
                                            // query keep their plain name. A name with no dot
                                            // makes Insert throw, which is caught below as
                                            // Data_Fetch_Error.
                                            trackFileName = trackFileName.Insert(trackFileName.IndexOf("."), Guid.NewGuid().ToString());
                                        }

                                        //Downlaod all subtitles
                                        var trackResult = await DependencyService.Get<IOpenUrl>().DownloadFile(textTrack.Src, trackFileName,
                                            lesson.Id, lessonName, LessonMode.DownloadWithNotification, DownloadProgressListener);
                                        // Src is rewritten to a file URI of the downloaded track,
                                        // and these rewritten tracks are what is saved as
                                        // TextTracksLocal.
                                        textTrack.Src = new Uri(trackResult.documentPath).AbsoluteUri;
                                        localVideoTextTracks.Add(textTrack);
                                    }
                                }

                                // The main file is fetched only after all subtitles, and its
                                // status code, not theirs, becomes the result.
                                var downloadResult = await DependencyService.Get<IOpenUrl>().DownloadFile(formattedLessonUrl,
                                    fileName, lesson.Id, lessonName, LessonMode.DownloadWithNotification, DownloadProgressListener);
                                localPath = downloadResult.documentPath;
                                statusCode = downloadResult.statusCode;
                        }
                        else
                        {
                            localPath = null;
                            // Offline with no local copy: there is no path, the lesson is saved as
                            // Online, and No_Internet_Connectivity is returned.
                            statusCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;
                        }
                    }
                    else
                    {
                        // An existing file is reused with Data_Fetch_Success. No subtitles are
                        // fetched, so the saved track list is empty.
                        localPath = file;
                    }

                    // A null path leads to the lesson being saved as Online. It comes from the
                    // offline branch or from a null documentPath in the download result.
                    if (localPath != null)
                    {
                        lessonLocal.LocalPath = localPath;
                        //change lesson data
                        lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(LessonStatus.Local);
                        lessonLocal.TextTracksLocal = JsonConvert.SerializeObject(localVideoTextTracks);
                        SetLessonDetails(new List<Lesson> { lessonLocal }, lessonLocal.Id);
                    }
                    else
                    {
                        lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(LessonStatus.Online);
                        //change lesson data
                        SetLessonDetails(new List<Lesson> { lessonLocal }, lessonLocal.Id);
                    }

                    // Taken from the original lessonUrl, not the refreshed link: for a/b/c.pdf the
                    // type is pdf.
                    var FileType = lessonUrl.Substring(lessonUrl.LastIndexOf(".") + 1);

                    return new ViewerEventArgs
                    {
                        FileType = FileType,
                        LocalFilePath = localPath,
                        Id = lessonLocal.Id,
                        StatusCode = statusCode,
                        TextTracksLocalFilepath = JsonConvert.SerializeObject(localVideoTextTracks)
                    };

                }
                catch (Exception)
                {
                    // Any failure while fetching or saving marks the lesson Online and returns
                    // Data_Fetch_Error. The caller then moves on to the next lesson while the
                    // device is still connected.
                    lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(LessonStatus.Online);
                    //change lesson data
                    SetLessonDetails(new List<Lesson> { lessonLocal }, lessonLocal.Id);
                    // FileType, Id and the subtitle list stay unset here, so the result carries
                    // only the error status.
                    return new ViewerEventArgs
                    {
                        LocalFilePath = null,
                        StatusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error,
                    };
                }
            }
            else
            {
                // An empty download URL yields null. In the caller, null?.StatusCode is not
                // Data_Fetch_Error, so the whole course loop stops at this lesson.
                return null;
            }

        }

        /// <summary>
        /// Encodes only spaces and apostrophes, so other characters and any existing %20 pass
        /// through. Example: my file's.pdf becomes my%20file%27s.pdf.
        /// </summary>
        private static string FormatUrl(string lessonUrl)
        {
            return lessonUrl
                    .Replace(" ", "%20")
                    .Replace("'", "%27");
        }

        /// <summary>
        /// Asks the service for a fresh link for one lesson. A service failure is rethrown to
        /// DownloadLessonLocally, which turns it into Data_Fetch_Error.
        /// </summary>
        private static async Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId)
        {
            var result = string.Empty;
            try
            {
                result = await ServiceAbstractionLayer.Instance().GetDefaultService().GetValidBlobUrl(lessonBlobUrl, lessonId);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// A DBManagerError passes through unchanged. Thrown from DownloadLessonLocally's catch
        /// block, it escapes to CheckAndDownloadFullCourse, which logs it and ends the pass.
        /// </summary>
        private static void SetLessonDetails(List<Lesson> lessonList, int lessonId)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetLessonDetails(lessonList, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Task.Run is not awaited, so the current download goes on while the course's stored links
        /// are refreshed. The courseId passed in is looked up with GetCourseDetailsByPrimaryKey.
        /// DBManagerError and ServiceManagerError are swallowed; any other exception stays in the
        /// task that nobody observes.
        /// </summary>
        private static void UpdateAllCoursesLessonUrl(int courseDBPrimaryKey)
        {
            Task.Run(async () =>
            {
                try
                {
                    var client = DBAbstractionLayer.Instance().GetDefaultDB();

                    var course = client.GetCourseDetailsByPrimaryKey(courseDBPrimaryKey);
                    var service = ServiceAbstractionLayer.Instance().GetDefaultService();
                    // The service receives course.Id from the loaded row, not the key passed in.
                    var updatedCourse = await service.GetAllLessonValidBlobUrl(course.Id);
                    if (updatedCourse != null && updatedCourse.Count > 0)
                    {
                        foreach (var lessonItem in updatedCourse)
                        {
                            var lessons = GetLessonDetails(lessonItem.Id);
                            // Lessons with no stored row are skipped, and when several rows come
                            // back only the first is updated.
                            if (lessons.Count > 0)
                            {
                                var lesson = lessons.ElementAt(0);
                                lesson.LessonDownloadUrl = lessonItem.LessonDownloadUrl;
                                // Both fields get the download link, so after this refresh the
                                // content URL equals the download URL.
                                lesson.LessonContentUrl = lessonItem.LessonDownloadUrl;
                                SetLessonDetails(lesson, lessonItem.Id);
                            }
                        }
                    }
                }
                catch (DBManagerError)
                {

                }
                catch (ServiceManagerError)
                {

                }
            });
        }

        /// <summary>
        /// Public besides StartBackgroundTask. It returns the lesson rows for an id from the
        /// database and passes DBManagerError through.
        /// </summary>
        public static List<Lesson> GetLessonDetails(int id)
        {
            List<Lesson> result = null;
            try
            {
                result = DBAbstractionLayer.Instance().GetDefaultDB().GetLessonDetails(id);
            }
            catch (DBManagerError)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Single-lesson overload used by the background link refresh. Its errors reach that task's
        /// catch, which ignores DBManagerError.
        /// </summary>
        private static void SetLessonDetails(Lesson lesson, int lessonId)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetLessonDetails(lesson, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }
    }
}
