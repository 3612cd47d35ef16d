/*
 * Opens, downloads and deletes lesson files on the device, and reads and writes lesson records
 * through the database layer, one shared instance reached through Instance. Most work runs on
 * Task.Run, and results come back through events rather than return values. The play, download and
 * delete events are cleared after they are raised, so a caller must subscribe again before each
 * call. Shared state is a set of lesson ids marked as downloading, which callers fill with
 * AddToDownloadingCache and the download and open paths empty, plus the login object used for
 * token retries. When UtilityHelper.CheckRefreshBlobUrl accepts a lesson's content URL, the code
 * fetches fresh URLs from the service before downloading, and a background task updates the stored
 * URLs of the rest of the course.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.Model.T;
using ValdaRen.LocResources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace ValdaRen.Manager.ClientManager
{
    /// <summary>
    /// Lifetime is controlled through the Lazy field below and the private constructor, so every
    /// caller of Instance shares the same event subscriptions, downloading set and login object.
    /// </summary>
    class ClientLessonManager : IClientLessonManager
    {
        /// <summary>
        /// Status string sent to the service for each module whose completion reaches 100 percent
        /// in PushLessonStatus.
        /// </summary>
        private static string lessonCompleted = "completed";

        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor uses thread-safe ExecutionAndPublication
        /// mode, so the instance is built once on first access even if several threads read
        /// Instance together.
        /// </summary>
        private static readonly Lazy<ClientLessonManager> CLessonManager = new Lazy<ClientLessonManager>(() =>
        { return new ClientLessonManager(); });

        public static ClientLessonManager Instance
        {
            get
            {
                return CLessonManager.Value;
            }
        }

        /// <summary>
        /// Ids of lessons currently marked as downloading. AddToDownloadingCache adds them.
        /// DownloadLesson removes the id when it ends, on both success and failure, and so does the
        /// database-backed OpenLesson. A HashSet ignores duplicate adds, so one Remove clears an id
        /// however often it was added.
        /// </summary>
        private readonly HashSet<int> lessonsDownloadingCache = new HashSet<int>();
        /// <summary>
        /// Holds the value passed to SetLoginObjectType, which UpdateCourseModuleStatus hands to
        /// ErrorHelper.HandleServiceError when a service call fails. It stays null until that
        /// setter is called.
        /// </summary>
        private IClientLoginManager loginObject;

        /// <summary>
        /// Private so that instances can only come from the Lazy factory above.
        /// </summary>
        private ClientLessonManager()
        {
        }

        /// <summary>
        /// Declared but never raised by the code shown here.
        /// </summary>
        public event ClientConstants.LessonResponseListener ViewLessonListener;

        /// <summary>
        /// Event is fired after Getting the Secondary Content of a Lesson
        /// </summary>
        public event ClientConstants.LessonSecondaryContentResponseListener ViewSecondaryContentListener;

        /// <summary>
        /// Event is fired after Getting the Downloaded Lessons
        /// </summary>
        public event ClientConstants.DownloadLessonsResponseListener ViewDownloadLessonsListener;

        /// <summary>
        /// Event is fired on open op Lesson
        /// </summary>
        public event ClientConstants.LessonPlayListener ViewPlayListener;

        /// <summary>
        /// Raised once per DownloadLesson run and then set to null, so the subscriber must attach
        /// again before the next download.
        /// </summary>
        public event ClientConstants.LessonDownloadListener ViewDownloadListener;

        /// <summary>
        /// Passed through to IOpenUrl.DownloadFile in every download call, so progress for lesson
        /// files and text tracks reaches the same subscribers. Unlike the other events it is never
        /// cleared here.
        /// </summary>
        public event ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener;

        public event ClientConstants.LessonDeleteListener ViewDeleteDownloadedLessonListener;


        /// <summary>
        /// Single exit for reporting delete results. It raises the event and then clears it, so
        /// each subscription receives at most one result.
        /// </summary>
        private void UpdateDeletedLessonView(EnumHelper.Status status, string errorText)
        {
            ViewEventArgs<string> _eventViewArgs = new ViewEventArgs<string>()
            {
                Status = status,
                ErrorText = errorText
            };

            ViewDeleteDownloadedLessonListener?.Invoke(this, _eventViewArgs);
            // Clearing after invoking makes the subscription one-shot. A second call in the same
            // delete run finds the event null and raises nothing.
            ViewDeleteDownloadedLessonListener = null;
        }


        /// <summary>
        /// Adds the lesson to cache
        /// </summary>
        /// <param name="lessonId">Lesson identifier.</param>
        public void AddToDownloadingCache(int lessonId)
        {
            // HashSet.Add does nothing when the id is already present, so repeated calls for the
            // same lesson leave a single entry.
            lessonsDownloadingCache.Add(lessonId);
        }

        /// <summary>
        /// Deletes the downloaded lesson
        /// </summary>
        public void DeleteDownloadedLesson(Lesson lesson)
        {
            // Runs in the background and returns at once. The result arrives only through
            // ViewDeleteDownloadedLessonListener, and only when a file deletion is attempted.
            Task.Run(async () =>
            {
                string localFilePath = null;
                IOpenUrl iOpenUrlService = DependencyService.Get<IOpenUrl>();

                //Delete TextTracks, if any
                if (!string.IsNullOrEmpty(lesson.TextTracksLocal))
                {
                    // TextTracksLocal holds the JSON list written by DownloadLesson, where each
                    // Src was replaced by the URI of the downloaded track file, so these deletes
                    // target local files.
                    List<TextTrack> textTracks = JsonConvert.DeserializeObject<List<TextTrack>>(lesson.TextTracksLocal);
                    foreach (TextTrack textTrack in textTracks)
                    {
                        try
                        {
                            // Each track is deleted on its own. A failure raises the failure event
                            // and clears the listener, yet the loop goes on with the next track
                            // and the main file deletion still runs.
                            await iOpenUrlService.DeleteLocalFile(textTrack.Src);
                        }
                        catch (Exception e)
                        {
                            UpdateDeletedLessonView(EnumHelper.Status.Failure, AppResource.DeleteDownloadLessonErrorMessage);
                        }
                    }
                }

                // LocalPath is preferred over LessonDownloadUrl. When both are empty the task
                // returns without touching the database and without raising any event.
                if (!string.IsNullOrEmpty(lesson.LocalPath))
                {
                    localFilePath = lesson.LocalPath;
                }
                else if (!string.IsNullOrEmpty(lesson.LessonDownloadUrl))
                {
                    localFilePath = lesson.LessonDownloadUrl;
                }
                else
                {
                    return;
                }

                // The file is deleted before the database record is changed. If DeleteLocalFile
                // throws, the record is left as it was and only the failure event is raised.
                try
                {
                    await iOpenUrlService.DeleteLocalFile(localFilePath);

                    //Set Local Path is NULL
                    DBAbstractionLayer.Instance().GetDefaultDB().DeleteDownloadedLesson(lesson);
                    UpdateDeletedLessonView(EnumHelper.Status.Success, string.Empty);
                }
                catch (Exception e)
                {
                    UpdateDeletedLessonView(EnumHelper.Status.Failure, AppResource.DeleteDownloadLessonErrorMessage);
                }
            });
        }

        /// <summary>
        /// Deletes the local file.
        /// </summary>
        /// <param name="localFilePath">Local file path.</param>
        public void DeleteLocalFile(string localFilePath)
        {
        }


        /// <summary>
        /// Downloads the lesson
        /// </summary>
        /// <param name="lesson">Lesson.</param>
        public bool DownloadLesson(Lesson lesson, int courseId, string lessonName)
        {
            // The download URL is read before the work is queued. An empty URL skips all work,
            // raises no event and makes the method return false.
            string lessonUrl = lesson.LessonDownloadUrl;
            bool success = true;
            // Stays Data_Fetch_Success when the file is already on the device, because only a real
            // download or the offline branch overwrites it.
            int downloadResultStatusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;

            if (!string.IsNullOrEmpty(lessonUrl))
            {
                List<TextTrack> localVideoTextTracks = new List<TextTrack>();

                // Status, local path and text tracks are written to lessonLocal, and that object
                // is what SetLessonDetails saves.
                Lesson lessonLocal = lesson;

                // Fire-and-forget. The true returned below only means the work was queued; the
                // outcome comes through ViewDownloadListener.
                Task.Run(async () =>
                {
                    try
                    {
                        string formattedLessonUrl = FormatUrl(lessonUrl);

                        string fileName = formattedLessonUrl.Substring(formattedLessonUrl.LastIndexOf("/") + 1);
                        if (fileName.IndexOf("?") > -1)
                        {
                            fileName = fileName.Substring(0, fileName.IndexOf("?"));
                        }

                        // IsFileExists is given only the bare file name. A non-null path means the
                        // lesson is already stored, so the download, the URL refresh and the text
                        // track handling are all skipped.
                        string localFilePath = DependencyService.Get<IOpenUrl>().IsFileExists(fileName);
                        string downloadResultString = string.Empty;
                        if (localFilePath == null)
                        {
                            // The connectivity check is made only when the file is missing.
                            // Without a connection the result path becomes null and the status
                            // becomes No_Internet_Connectivity, which marks the lesson as Online
                            // below.
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                // fileName keeps the name taken from the URL before the refresh
                                // and is not recomputed, while formattedLessonUrl is rebuilt from
                                // the renewed download URL.
                                if (UtilityHelper.CheckRefreshBlobUrl(lesson.LessonContentUrl))
                                {
                                    var refreshedUrl = await GetValidBlobUrl(lesson.LessonContentUrl, lesson.Id);
                                    // The download link is renewed too: it is the content link or another
                                    // file of the lesson.
                                    lesson.LessonDownloadUrl = lessonUrl == lesson.LessonContentUrl ? refreshedUrl : await GetValidBlobUrl(lessonUrl, lesson.Id);
                                    // The content URL is overwritten only after the old value has
                                    // been compared with lessonUrl on the line above.
                                    lesson.LessonContentUrl = refreshedUrl;
                                    formattedLessonUrl = FormatUrl(lesson.LessonDownloadUrl);
                                    // The course id goes to UpdateAllCoursesLessonUrl, which looks
                                    // it up as a course primary key and refreshes the stored URLs
                                    // of that course's other lessons in the background.
                                    UpdateAllCoursesLessonUrl(courseId);
                                }
                                //If lesson has text tracks, download them first
                                if (lessonLocal.VideoTextTracks != null)
                                {
                                    // VideoTextTracks is parsed as a JSON object whose
                                    // "textTracks" property holds the track array. A missing
                                    // property makes the indexer return null, and the call on it
                                    // throws into the outer catch.
                                    List<TextTrack> textTracks = JsonConvert.DeserializeObject<List<TextTrack>>(
                                                                             JObject.Parse(lesson.VideoTextTracks)["textTracks"].ToString());
                                    foreach (TextTrack textTrack in textTracks)
                                    {
                                        // The name is the part after the last slash. Only names
                                        // that carry a query string are cut at "?" and have a new
                                        // Guid inserted before their first dot, for example
                                        // "en.vtt?t=1" becomes "en<guid>.vtt", so two tracks
                                        // sharing a name get different local files.
                                        string textTrackFileName = textTrack.Src.Substring(textTrack.Src.LastIndexOf("/") + 1);
                                        if (textTrackFileName.IndexOf("?") > -1)
                                        {
                                            textTrackFileName = textTrackFileName.Substring(0, textTrackFileName.IndexOf("?"));
                                            // Insert needs a dot in the name. Without one, IndexOf
                                            // returns -1, Insert throws
                                            // ArgumentOutOfRangeException, and the outer catch
                                            // reports Data_Fetch_Error.
                                            textTrackFileName = textTrackFileName.Insert(textTrackFileName.IndexOf("."), Guid.NewGuid().ToString());
                                        }

                                        // Tracks are downloaded one after another and before the
                                        // main file, each in DownloadWithNotification mode under
                                        // the lesson's id and name.
                                        StringConstants.DownloadResultData textTrackDownloadResultData = await DependencyService.Get<IOpenUrl>().DownloadFile(
                                                                                                            textTrack.Src,
                                                                                                            textTrackFileName,
                                                                                                            lesson.Id,
                                                                                                            lessonName,
                                                                                                            EnumHelper.LessonMode.DownloadWithNotification,
                                                                                                            ViewDownloadProgressListener
                                                                                                        );
                                        // The track's Src is replaced with the absolute file URI
                                        // of the downloaded path, which is what
                                        // DeleteDownloadedLesson later deletes. A null
                                        // documentPath makes the Uri constructor throw into the
                                        // outer catch.
                                        textTrack.Src = new Uri(textTrackDownloadResultData.documentPath).AbsoluteUri;
                                        localVideoTextTracks.Add(textTrack);
                                    }
                                }

                                // The main file is saved under the fileName worked out above, so a
                                // later IsFileExists(fileName) in this method or in OpenLesson can
                                // find it.
                                StringConstants.DownloadResultData downloadResult = await DependencyService.Get<IOpenUrl>().DownloadFile(
                                                                                            formattedLessonUrl,
                                                                                            fileName,
                                                                                            lesson.Id,
                                                                                            lessonName,
                                                                                            EnumHelper.LessonMode.DownloadWithNotification,
                                                                                            ViewDownloadProgressListener
                                                                                        );
                                // documentPath decides the branch below: a non-null path marks the
                                // lesson Local and any null marks it Online.
                                downloadResultString = downloadResult.documentPath;
                                downloadResultStatusCode = downloadResult.statusCode;
                            }
                            else
                            {
                                downloadResultString = null;
                                downloadResultStatusCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;
                            }
                        }
                        else
                        {
                            // With an existing file, no tracks are downloaded, so
                            // localVideoTextTracks stays empty and TextTracksLocal is saved as
                            // "[]".
                            downloadResultString = localFilePath;
                        }

                        //remove from hashset containing ids of lessons being downloaded
                        RemoveFromDownloadingCache(lessonLocal.Id);
                        // Both branches save the lesson before the event is raised, so a
                        // subscriber that reads the database already sees the new status.
                        if (downloadResultString != null)
                        {
                            lessonLocal.LocalPath = downloadResultString;
                            // isLocal is stored as an int converted from the LessonStatus enum
                            // value.
                            lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local);
                            lessonLocal.TextTracksLocal = JsonConvert.SerializeObject(localVideoTextTracks);

                            List<Lesson> localResult = new List<Lesson>() { lessonLocal };

                            SetLessonDetails(localResult, lessonLocal.Id);

                        }
                        else
                        {
                            // LocalPath is left unchanged here. Only the status is reset to
                            // Online.
                            lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);

                            List<Lesson> localResult = new List<Lesson>() { lessonLocal };

                            SetLessonDetails(localResult, lessonLocal.Id);
                        }

                        //just get the filetype
                        string fileType = fileName.Substring(fileName.LastIndexOf(".") + 1);

                        // FileType is the text after the last dot of fileName, for example "mp4"
                        // from "Intro%20Video.mp4". A name without a dot gives LastIndexOf -1, so
                        // the whole name becomes the type.
                        ViewerEventArgs viewerArgs = new ViewerEventArgs()
                        {
                            FileType = fileType,
                            LocalFilePath = downloadResultString,
                            Id = lessonLocal.Id,
                            StatusCode = downloadResultStatusCode,
                            TextTracksLocalFilepath = JsonConvert.SerializeObject(localVideoTextTracks)
                        };

                        // Raised on the background thread that ran the download, not on the UI
                        // thread.
                        ViewDownloadListener?.Invoke(this, viewerArgs);
                        ViewDownloadListener = null;
                    }
                    catch (Exception e)
                    {
                        //remove from hashset containing ids of lessons being downloaded
                        RemoveFromDownloadingCache(lessonLocal.Id);

                        // Any exception, including database errors thrown from SetLessonDetails in
                        // the try block, ends here. The lesson is reset to Online and saved. If
                        // that save throws in turn, no event is raised.
                        lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                        List<Lesson> localResult = new List<Lesson>() { lessonLocal };

                        SetLessonDetails(localResult, lessonLocal.Id);

                        // The failure event carries neither Id nor FileType, only a null path and
                        // Data_Fetch_Error.
                        ViewerEventArgs viewerArgs = new ViewerEventArgs()
                        {
                            LocalFilePath = null,
                            StatusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error
                        };

                        ViewDownloadListener?.Invoke(this, viewerArgs);
                        ViewDownloadListener = null;
                    }
                });
            }
            else
            {
                success = false;
            }

            // true whenever the URL was non-empty, whatever the download's later outcome.
            return success;
        }

        /// <summary>
        /// Gets the all downloaded lessons
        /// </summary>
        public void GetAllDownloadedLessons()
        {
            // Raises ViewDownloadLessonsListener only for a non-empty list or a DBManagerError. An
            // empty or null list raises nothing, and other exception types end the task silently.
            Task.Run(() =>
            {
                List<Model.Lesson> lessonList = null;
                try
                {
                    lessonList = DBAbstractionLayer.Instance().GetDefaultDB().GetAllDownloadedLessons();

                    if (lessonList != null && lessonList.Count > 0)
                    {
                        UpdateDownloadsView(lessonList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError err)
                {
                    // lessonList is still null when the database call itself threw, and
                    // UpdateDownloadsView then sends a null Result.
                    UpdateDownloadsView(lessonList, EnumHelper.Status.Failure, err.getErrorText());
                }
            });
        }

        /// <summary>
        /// Gets the lesson details
        /// </summary>
        /// <returns>The lesson details.</returns>
        public List<Lesson> GetLessonDetails(int id)
        {
            // The database's list is returned as it is, possibly empty. Callers such as OpenLesson
            // and UpdateAllCoursesLessonUrl take element 0 and must handle an empty list.
            List<Lesson> lessons = null;
            try
            {
                lessons = DBAbstractionLayer.Instance().GetDefaultDB().GetLessonDetails(id);
            }
            catch (DBManagerError)
            {
                // Rethrows the DBManagerError unchanged, so callers receive the database error
                // type directly.
                throw;
            }

            return lessons;
        }

        /// <summary>
        /// Gets the secondary content of lesson.
        /// </summary>
        /// <param name="lessonId">Secondary content's lesson identifier.</param>
        public void GetSecondaryContentOfLesson(int lessonId)
        {
            // Like GetAllDownloadedLessons, success is reported only for a non-empty list, and the
            // event here is not cleared after raising.
            Task.Run(() =>
            {
                // Starts as an empty list so that the catch below can build its
                // ObservableCollection even when the database call threw before assigning.
                List<SecondaryContent> secondaryContentList = new List<SecondaryContent>();

                try
                {
                    secondaryContentList = DBAbstractionLayer.Instance().GetDefaultDB().GetSecondaryContentOfLesson(lessonId);

                    if (secondaryContentList != null && secondaryContentList.Count > 0)
                    {
                        UpdateLessonDetailsView(secondaryContentList, EnumHelper.Status.Success, string.Empty);
                    }
                }
                catch (DBManagerError err)
                {
                    UpdateLessonDetailsView(secondaryContentList, EnumHelper.Status.Failure, err.getErrorText());
                }
            });
        }

        /// <summary>
        /// Is the lesson with id == lessonId downloading.
        /// </summary>
        /// <returns><c>true</c> if this instance is lesson downloading the specified lessonId; otherwise, <c>false</c>.</returns>
        /// <param name="lessonId">Lesson identifier.</param>
        public bool IsLessonDownloading(int lessonId)
        {
            // true only between AddToDownloadingCache and the RemoveFromDownloadingCache made when
            // a download or database-backed open ends.
            return lessonsDownloadingCache.Contains(lessonId);
        }

        /// <summary>
        /// Opens the lesson
        /// </summary>
        /// <param name="lessonUrl">Lesson URL.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public bool OpenLesson(int lessonId, string lessonUrl, string lessonName)
        {
            // This overload works only from the given URL. It neither reads nor writes the lesson
            // record and never touches the downloading set.
            bool success = true;
            int downloadResultCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;

            if (!string.IsNullOrEmpty(lessonUrl))
            {


                Task.Run(async () =>
                {
                    // The same name is used to look for an existing file and, if none exists, to
                    // save the downloaded file, so a second open of the same URL finds it.
                    string fileName = UtilityHelper.GetFilename(lessonUrl);

                    string localFilePath = DependencyService.Get<IOpenUrl>().IsFileExists(fileName);
                    string downloadedFilePath = string.Empty;
                    if (localFilePath == null)
                    {

                        // Without a connection and without a local copy, the event still fires,
                        // with a null path and No_Internet_Connectivity.
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            StringConstants.DownloadResultData downloadResult = await DependencyService.Get<IOpenUrl>().DownloadFile(
                                                                                        lessonUrl,
                                                                                        fileName,
                                                                                        lessonId,
                                                                                        lessonName,
                                                                                        EnumHelper.LessonMode.ViewLesson,
                                                                                        ViewDownloadProgressListener
                                                                                    );
                            downloadedFilePath = downloadResult.documentPath;
                            downloadResultCode = downloadResult.statusCode;
                        }
                        else
                        {
                            downloadedFilePath = null;
                            downloadResultCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;
                        }
                    }
                    else
                    {
                        downloadedFilePath = localFilePath;
                    }

                    //just get the filetype
                    string fileType = fileName.Substring(fileName.LastIndexOf(".") + 1);

                    ViewerEventArgs viewerArgs = new ViewerEventArgs()
                    {
                        ServerUrl = lessonUrl,
                        FileType = fileType,
                        LocalFilePath = downloadedFilePath,
                        Id = lessonId,
                        StatusCode = downloadResultCode
                    };

                    // ServerUrl carries the original URL so the subscriber can use it when
                    // LocalPath is null. The listener is then cleared, making it one-shot.
                    ViewPlayListener?.Invoke(this, viewerArgs);
                    ViewPlayListener = null;
                });
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Opens the lesson
        /// </summary>
        /// <returns>The lesson.</returns>
        /// <param name="lessonUrl">Lesson URL.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public async Task<bool> OpenLesson(int lessonId, string lessonUrl, string lessonName, int courseDBPrimaryKey)
        {
            // This overload reads the lesson from the database and uses its stored
            // LessonContentUrl. lessonUrl is only checked for being non-empty.
            bool success = true;
            int downloadResultCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;

            if (!string.IsNullOrEmpty(lessonUrl))
            {
                Lesson lessonLocal = null;

                try
                {
                    // ElementAt(0) throws on an empty result, which leaves lessonLocal null and
                    // lands in the catch, where Data_Fetch_Error is reported and false is
                    // returned.
                    lessonLocal = GetLessonDetails(lessonId).ElementAt(0);
                    // Id is set from the argument because the rest of the method uses
                    // lessonLocal.Id for the refresh, the downloading set and the event.
                    lessonLocal.Id = lessonId;

                    string fileName = UtilityHelper.GetFilename(lessonLocal.LessonContentUrl);

                    // A downloaded zip is kept unpacked: its file is the lesson's stored path, not the zip's name.
                    string localFilePath = DependencyService.Get<IOpenUrl>().IsFileExists(fileName)
                        ?? (lessonLocal.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local) && System.IO.File.Exists(lessonLocal.LocalPath) ? lessonLocal.LocalPath : null);
                    // isLocal becomes true only when an existing file is found, and it reaches the
                    // subscriber as ViewerEventArgs.IsLocal.
                    string downloadedFilePath = string.Empty;
                    bool isLocal = false;

                    if (localFilePath == null)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // The refreshed URL changes only the in-memory lesson used for this
                            // open. Saving refreshed URLs is left to UpdateAllCoursesLessonUrl.
                            if (UtilityHelper.CheckRefreshBlobUrl(lessonLocal.LessonContentUrl))
                            {
                                var refreshedUrl = await GetValidBlobUrl(lessonLocal.LessonContentUrl, lessonLocal.Id);
                                lessonLocal.LessonContentUrl = refreshedUrl;
                                UpdateAllCoursesLessonUrl(courseDBPrimaryKey);
                            }

                            // Only epub lessons are downloaded to open them. Other types get a
                            // null path with a success code, so the subscriber has only ServerUrl
                            // to work with.
                            if (UtilityHelper.GetFileTypeForLesson(lessonLocal.FileType) == EnumHelper.FileType.epub)
                            {
                                StringConstants.DownloadResultData downloadResult = await DependencyService.Get<IOpenUrl>().DownloadFile(
                                                                                            lessonLocal.LessonContentUrl,
                                                                                            fileName,
                                                                                            lessonId,
                                                                                            lessonName,
                                                                                            EnumHelper.LessonMode.ViewLesson,
                                                                                            ViewDownloadProgressListener
                                                                                        );
                                downloadedFilePath = downloadResult.documentPath;
                                downloadResultCode = downloadResult.statusCode;
                            }
                            else
                            {
                                downloadedFilePath = null;
                                downloadResultCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;
                            }
                        }
                        else
                        {
                            // Offline with no usable local file: the lesson is saved as Online,
                            // the event still fires with No_Internet_Connectivity, and the method
                            // returns false.
                            downloadedFilePath = null;
                            downloadResultCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;

                            success = false;

                            lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                            List<Lesson> localResult = new List<Lesson>() { lessonLocal };

                            SetLessonDetails(localResult, lessonLocal.Id);
                        }
                    }
                    else
                    {
                        downloadedFilePath = localFilePath;
                        isLocal = true;
                    }

                    //remove from hashset containing ids of lessons being downloaded
                    RemoveFromDownloadingCache(lessonLocal.Id);

                    // fileType comes from the name in the content URL even when the file found is
                    // the stored LocalPath.
                    string fileType = fileName.Substring(fileName.LastIndexOf(".") + 1);

                    ViewerEventArgs viewerArgs = new ViewerEventArgs()
                    {
                        ServerUrl = lessonLocal.LessonContentUrl,
                        FileType = fileType,
                        LocalFilePath = downloadedFilePath,
                        Id = lessonLocal.Id,
                        StatusCode = downloadResultCode,
                        IsLocal = isLocal
                    };

                    // Raised before the method returns, on whatever thread ran the awaited calls,
                    // and cleared right after, so it is one-shot.
                    ViewPlayListener?.Invoke(this, viewerArgs);
                    ViewPlayListener = null;
                }
                catch (Exception e)
                {
                    //remove from hashset containing ids of lessons being downloaded
                    if (lessonLocal != null)
                    {
                        // Only a lesson left in the Downloading state is reset to Online. Local
                        // and Online lessons keep their status when opening fails.
                        RemoveFromDownloadingCache(lessonLocal.Id);

                        if (lessonLocal.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading))
                        {
                            lessonLocal.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                            List<Lesson> localResult = new List<Lesson>() { lessonLocal };

                            SetLessonDetails(localResult, lessonLocal.Id);
                        }
                    }

                    ViewerEventArgs viewerArgs = new ViewerEventArgs()
                    {
                        LocalFilePath = null,
                        StatusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error
                    };

                    ViewPlayListener?.Invoke(this, viewerArgs);
                    ViewPlayListener = null;

                    // Returns false directly, while success has already been reported only through
                    // the values set above.
                    return false;
                }

            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Removes the lesson from downloading cache
        /// </summary>
        /// <param name="lessonId">Lesson identifier.</param>
        public void RemoveFromDownloadingCache(int lessonId)
        {
            // HashSet.Remove returns false and changes nothing when the id is absent, so calling
            // it for a lesson never added is harmless.
            lessonsDownloadingCache.Remove(lessonId);
        }

        /// <summary>
        /// Sets the lesson complete.
        /// </summary>
        public void SetLessonComplete()
        {
        }

        /// <summary>
        /// Sets the lesson details
        /// </summary>
        /// <param name="lesson">Lesson.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public void SetLessonDetails(Lesson lesson, int lessonId)
        {
            try
            {
                // Single-lesson form, used by UpdateAllCoursesLessonUrl. The catch only rethrows,
                // so DBManagerError reaches the caller unchanged.
                DBAbstractionLayer.Instance().GetDefaultDB().SetLessonDetails(lesson, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the lesson details
        /// </summary>
        /// <param name="lessonList">Lesson list.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public void SetLessonDetails(List<Lesson> lessonList, int lessonId)
        {
            try
            {
                // List form, used by the download and open paths, which always pass a one-element
                // list holding the lesson to save.
                DBAbstractionLayer.Instance().GetDefaultDB().SetLessonDetails(lessonList, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the secondary content details.
        /// </summary>
        /// <param name="secondaryContentList">Secondary content list.</param>
        /// <param name="lessonId">Lesson identifier.</param>
        public void SetSecondaryContentDetails(List<SecondaryContent> secondaryContentList, int lessonId)
        {
            try
            {
                // Database errors propagate to the caller unchanged.
                DBAbstractionLayer.Instance().GetDefaultDB().SetSecondaryContentDetails(secondaryContentList, lessonId);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public async Task<string> GetValidBlobUrl(string lessonBlobUrl, int lessonId)
        {
            string response = string.Empty;
            try
            {
                // Asks the service for a fresh URL for the given blob URL and lesson. Any
                // exception, including ServiceManagerError, propagates to the caller.
                response = await ServiceAbstractionLayer.Instance().GetDefaultService().GetValidBlobUrl(lessonBlobUrl, lessonId);
            }
            catch (Exception)
            {
                throw;
            }

            return response;
        }

        public async Task<EnumHelper.Status> PushLessonStatus(List<CourseItem> lessonList)
        {
            try
            {
                // Only items whose CompletionPercentage is exactly 100 are sent, each with status
                // "completed". For example items at 100, 40 and 100 give a list of two modules.
                // With no completed item an empty list is still sent.
                ModulesList prepModuleList = new ModulesList()
                {
                    courseModuleStatus = new List<CourseModule>()
                };
                foreach (CourseItem item in lessonList)
                {
                    if (item.CompletionPercentage == 100)
                    {
                        CourseModule courseModule = new CourseModule()
                        {
                            id = item.Id,
                            status = lessonCompleted
                        };
                        prepModuleList.courseModuleStatus.Add(courseModule);
                    }

                }

                // Goes through the retry wrapper, so a ServiceManagerError arrives here only after
                // the token handling in ErrorHelper has failed.
                CourseModuleResponseList moduleResponse = await UpdateCourseModuleStatus(prepModuleList);
                if (moduleResponse != null)
                {
                    List<CourseModuleResponse> courseStatusResult = moduleResponse.courseModuleResponseList;
                    if (courseStatusResult != null)
                    {
                        // Sync state is cleared only for the ids the service returned, as Lesson
                        // items, so any module missing from the response stays marked for a later
                        // push.
                        DBAbstractionLayer.Instance().GetDefaultDB().ClearSyncState(courseStatusResult.Select(c => c.id).ToList(), EnumHelper.CourseItemType.Lesson);
                        return EnumHelper.Status.Success;
                    }
                    else
                    {
                        return EnumHelper.Status.Failure;
                    }

                }
                else
                {
                    return EnumHelper.Status.Failure;
                }
            }
            catch (ServiceManagerError sfe)
            {
                // Every exception type maps to Failure, so callers see only the status and never
                // an exception.
                return EnumHelper.Status.Failure;
            }
            catch (DBManagerError err)
            {
                return EnumHelper.Status.Failure;
            }
            catch (Exception ex)
            {
                return EnumHelper.Status.Failure;
            }
        }

        public void SetLoginObjectType(IClientLoginManager loginObject)
        {
            // Must be called before PushLessonStatus for HandleServiceError to receive a login
            // object. Until then it receives null.
            this.loginObject = loginObject;
        }

        public string GetLessonName(int lessonId)
        {
            // No catch here: database exceptions go straight to the caller.
            return DBAbstractionLayer.Instance().GetDefaultDB().GetLessonName(lessonId);
        }


        #region web_response_methods

        /// <summary>
        /// Updates the downloaded lessons view.
        /// </summary>
        /// <param name="lessonList">Lesson list.</param>
        /// <param name="status">Status.</param>
        /// <param name="errorText">Error text.</param>
        internal void UpdateDownloadsView(List<Lesson> lessonList, EnumHelper.Status status, string errorText)
        {
            // Result stays null when no list is given, which happens when the database call threw.
            ViewEventArgs<Lesson> _eventViewArgs = new ViewEventArgs<Lesson>()
            {
                Result = null
            };

            if (lessonList != null)
            {
                _eventViewArgs.Result = new System.Collections.ObjectModel.ObservableCollection<Lesson>(lessonList);
            }

            // ParentId is always 0 for the downloads list.
            _eventViewArgs.ParentId = 0;
            _eventViewArgs.Status = status;
            _eventViewArgs.ErrorText = errorText;

            // This listener is not cleared after raising, unlike the play, download and delete
            // listeners.
            ViewDownloadLessonsListener?.Invoke(this, _eventViewArgs);
        }

        /// <summary>
        /// Updates the lesson details view.
        /// </summary>
        /// <param name="secondaryContentList">Secondary content list.</param>
        /// <param name="status">Status.</param>
        /// <param name="errorText">Error text.</param>
        internal void UpdateLessonDetailsView(List<SecondaryContent> secondaryContentList, EnumHelper.Status status, string errorText)
        {
            // The constructor copies the list into a new ObservableCollection. A null list would
            // throw, which the empty initial list in GetSecondaryContentOfLesson avoids.
            ViewEventArgs<SecondaryContent> _eventViewArgs = new ViewEventArgs<SecondaryContent>()
            {
                Result = new System.Collections.ObjectModel.ObservableCollection<SecondaryContent>(secondaryContentList),
                Status = status,
                ErrorText = errorText
            };
            ViewSecondaryContentListener?.Invoke(this, _eventViewArgs);
        }

        #endregion web_response_methods

        private string FormatUrl(string lessonUrl)
        {
            // Only spaces and apostrophes are escaped. For example "My Lesson's.pdf" becomes
            // "My%20Lesson%27s.pdf", and any other character is left as it is.
            return lessonUrl.Replace(" ", "%20").Replace("'", "%27");
        }

        private void UpdateAllCoursesLessonUrl(int courseDBPrimaryKey)
        {
            // Fire-and-forget, so callers go on at once with their own refreshed URL.
            // DBManagerError and ServiceManagerError are swallowed, and other exceptions end the
            // task with no report.
            Task.Run(async () =>
            {
                try
                {
                    // The argument is a course primary key in the database, and the course's Id is
                    // what the service is asked for.
                    Course course = DBAbstractionLayer.Instance().GetDefaultDB().GetCourseDetailsByPrimaryKey(courseDBPrimaryKey);
                    List<Lesson> lessons = await ServiceAbstractionLayer.Instance().GetDefaultService().GetAllLessonValidBlobUrl(course.Id);

                    if (lessons != null && lessons.Count > 0)
                    {
                        foreach (Lesson lesson in lessons)
                        {
                            // Service lessons that have no stored record are skipped.
                            List<Lesson> lessonList = GetLessonDetails(lesson.Id);
                            if (lessonList.Count > 0)
                            {
                                Lesson lesson1 = lessonList.ElementAt(0);
                                lesson1.LessonDownloadUrl = lesson.LessonDownloadUrl;
                                // Both stored URLs are set to the fresh download URL from the
                                // service, so after this the content and download links of each
                                // updated lesson are equal.
                                lesson1.LessonContentUrl = lesson.LessonDownloadUrl;

                                SetLessonDetails(lesson1, lesson.Id);
                            }

                        }
                    }
                }
                catch (DBManagerError err)
                {
                    //do nothing
                }
                catch (ServiceManagerError err)
                {
                    //do nothing
                }
            });
        }

        private async Task<CourseModuleResponseList> UpdateCourseModuleStatus(ModulesList prepModuleList)
        {
            // isTokenRefreshed ends the loop once a call succeeds. A failed retry leaves through
            // throw, not through this flag.
            bool isTokenRefreshed = false;
            int retryCount = 0;
            CourseModuleResponseList response = null;

            do
            {
                try
                {
                    response = await ServiceAbstractionLayer.Instance().GetDefaultService().UpdateCourseModuleStatus(prepModuleList);
                    isTokenRefreshed = true;
                }
                catch (ServiceManagerError sme)
                {
                    // retryCount starts at 0 and rises by one per failure, so HandleServiceError
                    // can tell how many attempts have already failed. The loop runs again only
                    // while it returns Success.
                    var successful = await ErrorHelper.HandleServiceError(loginObject, sme, retryCount);
                    retryCount++;
                    if (successful != EnumHelper.Status.Success)
                    {
                        // Exit! User has to go to login screen
                        isTokenRefreshed = true;
                        // A bare throw rethrows the same ServiceManagerError, which
                        // PushLessonStatus catches and turns into Failure.
                        throw;
                    }
                }
            } while (!isTokenRefreshed);

            // Holds the result of the last successful call, or null only if the service itself
            // returned null.
            return response;
        }
    }
}
