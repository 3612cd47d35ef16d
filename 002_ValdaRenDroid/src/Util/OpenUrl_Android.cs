/*
 * Android implementation of IOpenUrl, registered with the Xamarin.Forms dependency service. It
 * finds where lesson files live on the device, downloads them with WebClient while reporting
 * progress to a listener and a notification, and unpacks zip lessons to find their entry page. It
 * opens files in another app through a FileProvider URI, and it manages the images stored for
 * proctored exams. Files go either to the app data folder (GetPrivateStorageFolderPath) or to a
 * dot-prefixed folder on shared external storage (GetPublicStorageFolderPath), and both pass the
 * name through GetFormattedFileName. DownloadFile checks storage permission and then calls
 * DownloadFileToLocalStorage. That method's WebClient event handlers share the client, builder,
 * notificationManager and listener fields and several captured locals, with the static Locker
 * serializing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Webkit;
using ValdaRen.Droid.Helpers;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Model;
using Xamarin.Forms;
using Environment = System.Environment;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.OpenUrl_Android))]
namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Resolved via the dependency service, so shared code reaches device storage, downloads and
    /// notifications through IOpenUrl without touching Android types.
    /// </summary>
    internal class OpenUrl_Android : IOpenUrl
    {
        /// <summary>
        /// Set only by downloads in DownloadWithNotification mode; while either field is null,
        /// every Update*Notification helper does nothing.
        /// </summary>
        NotificationManagerCompat notificationManager;
        NotificationCompat.Builder builder;

        /// <summary>
        /// Read by the progress handler each time it fires rather than captured once, so replacing
        /// it redirects the progress of a running download.
        /// </summary>
        private ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener;

        /// <summary>
        /// Each download overwrites this field, so CancelDownloadingTask and the logout check in
        /// the progress handler act on the most recently started client.
        /// </summary>
        private WebClient client;

        /// <summary>
        /// Captured when the instance is created, so it stays whatever MainActivity.Instance was at
        /// that moment.
        /// </summary>
        private readonly Context context = MainActivity.Instance;

        /// <summary>
        /// Used both to create the channel and to build notifications; the two must match or
        /// notifications on API 26+ have no channel to post to.
        /// </summary>
        private readonly string channelId = "lessons_notification";

        private readonly object permissionMonitor = new object();

        /// <summary>
        /// Static, so all instances share one lock across the completion handler, the progress
        /// handler and the notification helpers; the helpers lock again while the handlers already
        /// hold it, which C# monitors allow on the same thread.
        /// </summary>
        private static readonly object Locker = new object();

        #region View URL

        /// <summary>
        /// Is file exists.
        /// </summary>
        /// <returns>Path of the file if it exists, otherwise null.</returns>
        /// <param name="fileName">Name of the file.</param>
        public string IsFileExists(string fileName)
        {
            // Checks the app data folder only, and uses the same name formatting as the download
            // so that a URL-encoded name matches the decoded name on disk; building the path also
            // creates the folder if missing.
            string path = GetPrivateStorageFolderPath(fileName);
            if (File.Exists(path))
            {
                return path;
            }

            return null;
        }

        public Task DeleteLocalFile(string lessonUrl)
        {
            var fileName = lessonUrl.Substring(lessonUrl.LastIndexOf("/") + 1);
            //remove query string params by splitting fileName upon "?"
            if (fileName.IndexOf("?") > -1)
            {
                fileName = fileName.Substring(0, fileName.IndexOf("?"));
            }

            // A page ending in html or htm is treated as part of a folder, such as the one
            // UnzipFileAsync fills, so the whole parent folder of the given path is removed
            // instead of one file.
            if (fileName.ToLower().EndsWith("html") || fileName.ToLower().EndsWith("htm"))
            {
                string folderPath = lessonUrl.Substring(0, lessonUrl.LastIndexOf("/"));
                DeleteLocalFolder(folderPath);
                // All deletion work is done synchronously before this point; the returned task
                // only lets callers await the method.
                return Task.Run(() => { });
            }

            // When DownloadFileToLocalStorage passes the path of a downloaded zip, the last
            // segment maps back to the same file in the root of the app data folder.
            string path = GetPrivateStorageFolderPath(fileName);

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return Task.Run(() => { });
            }
            catch (System.IO.IOException)
            {
                throw new System.IO.IOException();
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        public void DeleteLocalFolder(string folderPath)
        {
            try
            {
                if (System.IO.Directory.Exists(folderPath))
                {
                    // The recursive flag removes every file and subfolder, not only an empty
                    // folder.
                    System.IO.Directory.Delete(folderPath, true);
                }
            }
            catch
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Deletes the temp files.
        /// </summary>
        public void DeleteTempFiles()
        {
            // Fire and forget: the task is not returned, so callers cannot wait for it, and an
            // exception thrown inside it never reaches them.
            Task.Run(() =>
            {
                try
                {
                    // An empty name makes the path helper return the shared folder itself; this
                    // removes the "_lesson" copies left by ViewFile and IsFileTypeSupported, plus
                    // any downloads stored there.
                    foreach (string file in System.IO.Directory.GetFiles(GetPublicStorageFolderPath(string.Empty)))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception)
                {
                    throw new Exception();
                }
            });
        }

        public string GetPrivateStorageFolderPath(string name, string extraFolder = "")
        {
            // Takes the text after the last dot, e.g. "My%20Notes.pdf" gives "pdf"; a name without
            // a dot yields the whole name, and an empty name yields an empty string.
            string fileExtension = name.Substring(name.LastIndexOf(".") + 1);
            if (fileExtension != null)
            {
                name = GetFormattedFileName(name, fileExtension);
            }

            // Root for private files; everything written here sits under one app subfolder so it
            // can be found again by name.
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // DownloadFileToLocalStorage passes "htmlfolder" plus the lesson id as extraFolder, so
            // each HTML lesson gets its own subfolder.
            var root = string.IsNullOrEmpty(extraFolder)
                ? Path.Combine(documentsPath, "SkillZen")
                : Path.Combine(documentsPath, "SkillZen", extraFolder);
            // Creating the folder is a side effect of every call, including calls that only look a
            // file up.
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);

            return Path.Combine(root, name);
        }

        /// <summary>
        /// Replacing the special characters in the name of the PDF for file name only
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetPdfFileNameWithValidCharacters(string fileName)
        {
            // Removes every run of characters outside the allowed letters, digits, space and few
            // punctuation marks, e.g. "Intro: Part #1.pdf" becomes "Intro Part 1.pdf".
            return Regex.Replace(fileName, "[^a-zA-Z 0-9-_@$^.()]+", "");
        }

        public string GetPublicStorageFolderPath(string name)
        {
            string fileExtension = name.Substring(name.LastIndexOf(".") + 1);
            if (fileExtension != null)
            {
                name = GetFormattedFileName(name, fileExtension);
            }
            // Top of shared external storage, with a dot-prefixed app folder; writing here is why
            // DownloadFile asks for WRITE_EXTERNAL_STORAGE first.
            string path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(string.Empty).Path, ".SkillZen");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Path.Combine(path, name);
        }

        private string GetFormattedFileName(string name, string fileType)
        {
            // URL-decoding also turns "+" into a space, e.g. "a+b%20c.pdf" becomes "a b c.pdf", so
            // names from URLs and names on disk compare equal.
            name = WebUtility.UrlDecode(name);
            // Only names whose extension GetFileTypeForLesson maps to pdf have characters
            // stripped; other types keep the decoded name as is.
            if (UtilityHelper.GetFileTypeForLesson(fileType) == EnumHelper.FileType.pdf)
            {
                return GetPdfFileNameWithValidCharacters(name);
            }

            return name;
        }

        /**
        * Downloading file in Service class
        * @param url url of file
        * @param name of file to be saved
        */
        public async Task<StringConstants.DownloadResultData> DownloadFile(string url, string name, int id,
            string lessonName, EnumHelper.LessonMode lessonMode,
            ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener)
        {
            // On API 23+ with the permission refused, this freshly built result comes back with
            // nothing set here, neither status nor path.
            var downloadResultData = new StringConstants.DownloadResultData();
            try
            {
                var writeExternalStoragePermission = "android.permission.WRITE_EXTERNAL_STORAGE";
                // Runtime permissions exist only from API 23; on older versions the permission is
                // granted at install, so the download starts at once.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    if (context.CheckSelfPermission(writeExternalStoragePermission) == Permission.Granted)
                    {
                        downloadResultData = await DownloadFileToLocalStorage(url, name, id, lessonName, lessonMode, ViewDownloadProgressListener);
                    }
                    else
                    {
                        // Asks the user for storage access through the permissions plugin; only a
                        // granted answer lets the download start.
                        var isPermissionGranted = await PermissionsUtil.CheckPermissionAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        if (isPermissionGranted)
                        {
                            downloadResultData = await DownloadFileToLocalStorage(url, name, id, lessonName, lessonMode, ViewDownloadProgressListener);
                        }
                    }
                }
                else
                {
                    downloadResultData = await DownloadFileToLocalStorage(url, name, id, lessonName, lessonMode, ViewDownloadProgressListener);
                }
            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner download's own catch, such as a null name
                // while building paths or a failing permission request; all of them become
                // Data_Fetch_Error.
                AppCenterSDK_Android.Instance.TrackCustomException(ex);

                downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
            }

            return downloadResultData;
        }

        /// <summary>
        /// opening the file using dialog enabling the user to select required application
        /// </summary>
        /// <returns>success.</returns>
        /// <param name="filePath">Path of the file.</param>
        public async Task<bool> ViewFile(string filePath, string fileType)
        {
            try
            {
                // The file is handed on as what it is: a downloaded zip is kept unpacked, as its index page.
                fileType = Path.HasExtension(filePath) ? Path.GetExtension(filePath).Substring(1) : fileType;
                // Shared external folder that holds the copy another app is given to open.
                string documentsPath = GetPublicStorageFolderPath(string.Empty);
                string localFilepath = filePath;
                // Array.IndexOf compares exact strings, so unless filePath is literally a file
                // directly in the shared folder it is copied there as "<AppTitle>_lesson.<type>";
                // that fixed name means each new view replaces the previous copy.
                if (!(Array.IndexOf(System.IO.Directory.GetFiles(documentsPath), filePath) >= 0))
                { //creating new file in local storage
                    byte[] fileBytes = ReadAllBytes(filePath);
                    localFilepath = documentsPath + "/" + DeploymentConstants.AppTitle + "_lesson." + fileType;
                    // File.Delete does not throw when the file is absent, so the first view needs
                    // no existence check.
                    File.Delete(localFilepath);
                    File.WriteAllBytes(localFilepath, fileBytes);
                }

                // The authority "<package>.fileprovider" must match the FileProvider declared for
                // the app; GetUriForFile throws for a mismatch or for a file outside its
                // configured paths, and the catch below turns that into false.
                var packageName = context.PackageManager.GetPackageInfo(context.PackageName,
                    0).PackageName;
                var auth = $"{packageName}.fileprovider";
                var temppdf = new Java.IO.File(localFilepath);
                var path = FileProvider.GetUriForFile(context, auth, temppdf);

                Intent intent = new Intent(Intent.ActionView);
                // Without this grant the receiving app could not read the content URI.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                // Unknown extensions fall back to a made-up type, e.g. "xyz" becomes
                // "application/xyz", so that a handler registered for it can still match.
                intent.SetDataAndType(path, MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileType) ?? $"application/{fileType.ToLower()}");

                var activity = MainActivity.Instance;
                // The chooser is started only when at least one activity can handle the intent;
                // otherwise the caller gets false and nothing is launched.
                if (activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count() > 0)
                {
                    // The result comes back to MainActivity with request code ReqCode_ViewLessonActivity.
                    activity.StartActivityForResult(Intent.CreateChooser(intent, AppResource.ChooseAnApplicationText), DroidConstants.ReqCode_ViewLessonActivity);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(e);

                return false;
            }
        }


        public void InitiateVideoViewMgr(string source)
        {
            // Passes the source to WebViewMgr.GetInstance; PauseVideo later calls GetInstance with
            // an empty source and works on the web view it returns.
            WebViewMgr.GetInstance(MainActivity.Instance, source);
        }

        public void PauseVideo()
        {
            var wv = WebViewMgr.GetInstance(MainActivity.Instance, string.Empty);
            // Runs JavaScript in the loaded page, so that page must define a global pausePlayer
            // function.
            wv.LoadUrl("javascript:pausePlayer()");
        }

        #endregion View URL

        #region Download

        /// <summary>
        /// Creates the notification channel.
        /// </summary>
        public void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26; on older versions the channel id given
            // to the builder is ignored.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            var channelName = context.GetString(Resource.String.channel_name);
            var channelDescription = context.GetString(Resource.String.channel_description);
            // Safe to run before every download: Android keeps an existing channel with the same
            // id and only updates its name and description.
            var channel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
            { Description = channelDescription };

            var notificationManager = (NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }


        /// <summary>
        /// Downloads the file to local storage.
        /// </summary>
        /// <returns>The file to local storage.</returns>
        /// <param name="urlAddress">URL address.</param>
        /// <param name="name">Name.</param>
        /// <param name="id">Identifier.</param>
        /// <param name="lessonName">Lesson name.</param>
        /// <param name="lessonMode"></param>
        /// <param name="ViewDownloadProgressListener"></param>
        private async Task<StringConstants.DownloadResultData> DownloadFileToLocalStorage(string urlAddress, string name, int id,
            string lessonName, EnumHelper.LessonMode lessonMode,
            ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener)
        {
            // Starts as success; later branches lower the status when something fails.
            var downloadResultData = new StringConstants.DownloadResultData
            {
                statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success
            };
            // Default target is the shared external folder; notification mode replaces it with a
            // private path below.
            var documentsPath = GetPublicStorageFolderPath(name);

            // Stored in the field so the progress handler and UpdateDownloadProgressListener work
            // on the same listener.
            this.ViewDownloadProgressListener = ViewDownloadProgressListener;

            if (lessonMode == EnumHelper.LessonMode.DownloadWithNotification)
            {
                CreateNotificationChannel();

                // Both fields are overwritten by each notification-mode download, and the handlers
                // and helpers below use whatever they hold when they run.
                notificationManager = NotificationManagerCompat.From(context);

                //This section of code will show the download progress in notification center of android phones
                builder = new NotificationCompat.Builder(this.context, channelId);

                builder.SetAutoCancel(true);
                builder.SetSmallIcon(Resource.Drawable.ic_notification);

                //Sets the appropriate folder name in which the html file will be saved
                string fileType = name.Substring(name.LastIndexOf(".") + 1);
                // Example: name "page.html" with id 42 goes to subfolder "htmlfolder42"; any other
                // type goes straight into the app folder.
                string extraFolderName = !string.IsNullOrEmpty(fileType) && 
                                         (fileType.ToLower() == "html" || fileType.ToLower() == "htm") ? "htmlfolder" + id.ToString() : string.Empty;
                // So notification-mode downloads land in private storage, and other modes in the
                // shared folder.
                documentsPath = GetPrivateStorageFolderPath(name, extraFolderName);

            }

            //For cases in which the api call for download lessons to phone return empty name
            if (string.IsNullOrEmpty(name))
            {
                // Checked only after the paths are built; an empty name got through them because
                // it yields an empty extension and the folder path itself.
                downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                return downloadResultData;
            }

            //Validate url before use
            var uri = DroidConstants.ValidateCreateUri(urlAddress);
            // ValidateCreateUri returns null for an address it will not accept; the download is
            // then not started.
            if (uri == null)
            {
                downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                return downloadResultData;
            }

            // Captured by both handlers and read after the await: completedDownload decides the
            // outcome, downloadStarted makes the first progress event post the initial
            // notification, and progress holds the last percentage shown.
            var completedDownload = false;
            var downloadStarted = true;
            var progress = 0;

            // If there is no path or the file already exists, just return the data result
            if (documentsPath == null || System.IO.File.Exists(documentsPath))
            {
                // An existing file counts as already downloaded and is returned with success
                // status, without fetching it again.
                downloadResultData.documentPath = documentsPath;
                return downloadResultData;
            }

            try
            {
                // Stored in the field so CancelDownloadingTask and the logout check can cancel
                // this transfer.
                client = new WebClient();
                client.DownloadFileCompleted += (sender, e) =>
                {
                    try
                    {
                        lock (Locker)
                        {
                            // Example: id 7 and lesson "Intro" give tag "7Intro"; tag plus id
                            // identify this download's notification in every helper.
                            var tagName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", id, lessonName);

                            //if error, revert back to the NotDownloaded status
                            if (e.Cancelled || e.Error != null)
                            {
                                // Cancelled or failed transfer: a lesson already marked Local is
                                // left as it is, and anything else is treated as failed.
                                var lesson = SyncManager.GetLessonDetails(id);
                                if (lesson != null && lesson.FirstOrDefault().isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                                {
                                    // A cancel that leaves a complete file for a lesson already
                                    // stored locally still counts as finished, so the done
                                    // notification replaces the progress one.
                                    if (e.Cancelled && System.IO.File.Exists(documentsPath))
                                    {
                                        completedDownload = true;
                                        UpdateProgressCompletedNotification(tagName, id, lessonName);
                                    }
                                }
                                else
                                {
                                    // Failure for a lesson not stored locally: the notification
                                    // switches to the failed message, and a snackbar is sent only
                                    // for real errors, not for user cancellations.
                                    completedDownload = false;

                                    if (lessonMode == EnumHelper.LessonMode.DownloadWithNotification)
                                    {
                                        UpdateDownloadFailedNotification(tagName, id, lessonName);

                                        //Show snackbar to inform user about course download failure
                                        if (!e.Cancelled)
                                        {
                                            MessagingCenter.Send("ShowErrorSnackBar", "AddCourseForDownload");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Success: the code after the await reads this flag to decide
                                // between keeping or unzipping the file and deleting it.
                                completedDownload = true;
                                downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;
                            }

                            //Update the progressbar in case cancel doesn't complete the progress for DownloadWithNotification only
                            if (progress == StringConstants.NotificationProgress && lessonMode == EnumHelper.LessonMode.DownloadWithNotification)
                            {
                                // Progress already reached the maximum, so the bar is swapped for
                                // the done message even if no later progress event sees
                                // completedDownload set.
                                UpdateProgressCompletedNotification(tagName, id, lessonName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Runs on the WebClient's event thread, so exceptions are only reported
                        // here and never reach the awaiting code.
                        AppCenterSDK_Android.Instance.TrackCustomException(ex);
                    }

                };

                client.DownloadProgressChanged += (sender, e) =>
                {
                    // Progress events double as a login check; after logout the next event cancels
                    // the transfer instead of updating anything.
                    if (Settings.IsLoggedIn)
                    {
                        lock (Locker)
                        {
                            if (lessonMode == EnumHelper.LessonMode.DownloadWithNotification)
                            {
                                var responseHeaders = ((WebClient)sender).ResponseHeaders;
                                // Without a Content-Length header no percentage can be computed,
                                // so progress keeps its last value and the listener is not called.
                                if (responseHeaders.AllKeys.Contains("Content-Length"))
                                {
                                    double total = ConversionHelper.ConvertValue<double>(responseHeaders.Get("Content-Length"));
                                    var received = e.BytesReceived;
                                    // received is a long and total a double, so the division is
                                    // fractional: 500000 of 2000000 bytes gives 0.25 * 100 = 25; a
                                    // zero length gives 0 instead of dividing by zero.
                                    var temp = total == 0F ? 0 : Convert.ToInt32((received / total) * 100, CultureInfo.InvariantCulture);
                                    // Keeps the reported percentage from moving backwards.
                                    if (temp < progress) { return; }

                                    progress = temp;

                                    ViewerEventArgs viewerEventArgs = new ViewerEventArgs
                                    {
                                        Id = id,
                                        Progress = progress
                                    };

                                    this.ViewDownloadProgressListener?.Invoke(this, viewerEventArgs);
                                }

                                var tagName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", id, lessonName);

                                // The first event below the maximum posts the bare notification
                                // and resets progress to 0, so the following update shows 0%.
                                if (downloadStarted && progress < StringConstants.NotificationProgress)
                                {
                                    downloadStarted = false;
                                    progress = 0;
                                    notificationManager.Notify(tagName, id, builder.Build());
                                }

                                // Reposted on every event; SetOnlyAlertOnce in UpdateNotification
                                // stops each repost from alerting again.
                                UpdateNotification(tagName, id, progress, lessonName);

                                // Only when completion was already recorded and the bar is full
                                // does this event switch to the done message.
                                if (completedDownload)
                                {
                                    if (progress == StringConstants.NotificationProgress)
                                    {
                                        UpdateProgressCompletedNotification(tagName, id, lessonName);
                                    }
                                }
                            }
                        }
                    }
                    else if (client != null)
                    {
                        //Cancel the downloading anymore if user is logged out while downloading in progress
                        client.CancelAsync();
                    }
                };

                //Downloads the file in the background
                await client.DownloadFileTaskAsync(uri, documentsPath);

                // Relies on the completion handler having set completedDownload by the time the
                // awaited transfer finishes.
                if (!completedDownload)
                {
                    // The transfer may have written part of a file before it ended without being
                    // marked complete; that file is removed so the existence check at the top
                    // cannot treat it as downloaded.
                    if (System.IO.File.Exists(documentsPath))//Scenario may be that the client started downloading the file but it takes forever and we cancel the lesson download
                    {
                        System.IO.File.Delete(documentsPath);//We delete the file in this case
                    }

                    downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                    documentsPath = null;
                }
                else
                {
                    //Zip is handled separately to retrieve the index.html from the zip file
                    if (documentsPath.ToLower().EndsWith(".zip"))
                    {
                        // Example: lesson "Intro" with id 7 unpacks to folder "Intro7" in the app
                        // data folder, separate from the zip itself.
                        var unzipFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SkillZen", lessonName + id.ToString());
                        if (!Directory.Exists(unzipFolderPath))
                            Directory.CreateDirectory(unzipFolderPath);

                        // Returns the path of the page to open inside the unpacked folder, or an
                        // empty string on failure.
                        var unzipFolderPathResult = await UnzipFileAsync(documentsPath, unzipFolderPath);

                        if (!string.IsNullOrEmpty(unzipFolderPathResult))
                        {
                            // Once extraction succeeds the zip is removed, and the caller receives
                            // the page path instead of the archive path.
                            await DeleteLocalFile(documentsPath);
                            documentsPath = unzipFolderPathResult;
                        }
                        else
                        {
                            // Lands in the catch below with completedDownload already true, so the
                            // zip is kept and its path returned along with Data_Fetch_Error.
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection and name-resolution failures are reported as missing connectivity,
                // distinct from other fetch errors.
                if (ex is WebException exception && (exception.Status == WebExceptionStatus.ConnectFailure || exception.Status == WebExceptionStatus.NameResolutionFailure))
                {
                    downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;
                }
                else if (ex is WebException exception2 && exception2.Status == WebExceptionStatus.RequestCanceled)
                {
                    // A WebException with status RequestCanceled gets its own code, so callers can
                    // tell a cancellation from a failure.
                    downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Request_Cancelled_Error;
                }
                else
                {
                    downloadResultData.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                }

                // A partly written file is removed only when the transfer was not marked complete.
                if (System.IO.File.Exists(documentsPath) && !completedDownload)
                {
                    System.IO.File.Delete(documentsPath);
                }

                documentsPath = !completedDownload ? null : documentsPath;
            }

            // A null path here means no usable file exists for the caller.
            downloadResultData.documentPath = documentsPath;
            return downloadResultData;
        }

        /// <summary>
        /// Unzips the ".Zip file and retrieves the index.html to show the files in the zip"
        /// </summary>
        /// <returns>The file async.</returns>
        /// <param name="zipFilePath">Zip file path.</param>
        /// <param name="unzipFolderPath">Unzip folder path.</param>
        private async Task<string> UnzipFileAsync(string zipFilePath, string unzipFolderPath)
        {
            try
            {
                // Counts every entry extracted inside the target folder, directory entries
                // included; 1 means the archive held a single entry.
                int fileCountInZip = 0;
                string indexFileName = string.Empty;
                ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                var fileStreamIn = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);
                var zipInStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fileStreamIn);
                // The first entry is remembered for the single-entry case, where that entry is
                // returned as the page to open.
                var currentEntry = entry = zipInStream.GetNextEntry();
                // Ends with a separator so the prefix test below cannot match a sibling such as
                // "Intro7x" when the root is "Intro7".
                var extractionRoot = Path.GetFullPath(unzipFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                // Extraction stops at the first entry that cannot be decompressed, and any entries
                // after it are left out.
                while (entry != null && entry.CanDecompress)
                {
                    var fileName = Path.GetFullPath(unzipFolderPath + "/" + entry.Name);
                    // Entries that resolve outside the target folder, such as "../x.html", are
                    // skipped and not counted.
                    if (!fileName.StartsWith(extractionRoot, StringComparison.Ordinal))
                    {
                        entry = zipInStream.GetNextEntry();
                        continue;
                    }

                    fileCountInZip++;
                    if (string.IsNullOrEmpty(indexFileName))
                    {
                        // The first entry whose lower-cased name contains one of these names wins,
                        // wherever it sits, e.g. "site/index.html"; containment also matches names
                        // such as "myindex.html".
                        if (entry.Name.ToLower().Contains("index.html") || entry.Name.ToLower().Contains("index.htm") ||
                            entry.Name.ToLower().Contains("home.html") || entry.Name.ToLower().Contains("home.htm"))
                        {
                            indexFileName = entry.Name;
                        }
                    }

                    // Parent folders must exist before the file is written, since entries can sit
                    // in folders that have no entry of their own.
                    var directoryName = System.IO.Path.GetDirectoryName(fileName);
                    if (!System.IO.Directory.Exists(directoryName))
                    {
                        System.IO.Directory.CreateDirectory(directoryName);
                    }

                    if (entry.IsFile)
                    {
                        // FileMode.Create overwrites a file left by an earlier extraction into the
                        // same folder.
                        var fileStreamOut = new FileStream(fileName, FileMode.Create, FileAccess.Write);

                        var buffer = new byte[4096];
                        int size;
                        do
                        {
                            // The zip stream returns only the current entry's data and signals its
                            // end by returning 0, which ends the copy loop.
                            size = await zipInStream.ReadAsync(buffer, 0, buffer.Length);
                            await fileStreamOut.WriteAsync(buffer, 0, size);
                        } while (size > 0);

                        fileStreamOut.Close();
                    }

                    entry = zipInStream.GetNextEntry();
                }

                zipInStream.Close();
                fileStreamIn.Close();

                // Example: a single entry "lesson.html" gives "<folder>/lesson.html", and several
                // entries with "site/index.html" give "<folder>/site/index.html"; if no page name
                // matched, the folder path itself is returned.
                unzipFolderPath = System.IO.Path.Combine(unzipFolderPath, fileCountInZip == 1 ? currentEntry.Name : indexFileName);

                return unzipFolderPath;
            }
            catch (Exception ex)
            {
                // An empty string tells DownloadFileToLocalStorage that extraction failed.
                AppCenterSDK_Android.Instance.TrackCustomException(ex);

                return string.Empty;
            }
        }

        /// <summary>
        /// Updates the notification.
        /// </summary>
        /// <param name="uniqueId">Unique identifier.</param>
        /// <param name="id">Lesson identifier.</param>
        /// <param name="progress">Progress.</param>
        /// <param name="lessonName">Lesson name.</param>
        private void UpdateNotification(string uniqueId, int id, int progress, string lessonName)
        {
            // Called while the handlers already hold Locker; C# locks can be taken again on the
            // same thread, so this does not block.
            lock (Locker)
            {
                // Does nothing outside notification mode, because only that mode sets these
                // fields.
                if (builder != null && notificationManager != null)
                {
                    //For Setting the logo on the journal page on Click
                    var resultIntent = new Intent(context, typeof(MainActivity));
                    resultIntent.AddFlags(ActivityFlags.ClearTop);
                    resultIntent.PutExtra(StringConstants.NotificationProgressTag, progress);

                    // The lesson id serves as the request code, so each lesson keeps its own
                    // pending intent; UpdateCurrent replaces the progress extra on every update.
                    var stackBuilderPresentIntent = PendingIntent.GetActivity(context, id, resultIntent, PendingIntentFlags.UpdateCurrent);
                    builder.SetContentTitle(lessonName);
                    builder.SetSmallIcon(Resource.Drawable.ic_notification);
                    builder.SetColor(ContextCompat.GetColor(context, Resource.Color.app_title));
                    builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Icon));
                    builder.SetContentText($"{StringConstants.NotificationDownloadingMsg} : {progress}%");
                    // The maximum is NotificationProgress, the value that the handlers also treat
                    // as complete.
                    builder.SetProgress(StringConstants.NotificationProgress, progress, false); // Displays the progress bar for notification
                    builder.SetContentIntent(stackBuilderPresentIntent);
                    builder.SetOnlyAlertOnce(true);

                    //id - An identifier for this notification unique within your application.
                    notificationManager.Notify(uniqueId, id, builder.Build());
                }
            }
        }

        private void UpdateProgressCompletedNotification(string uniqueId, int id, string lessonName)
        {
            lock (Locker)
            {
                if (builder != null && notificationManager != null)
                {
                    //Cancel the progress notification and replace it with a normal notification
                    notificationManager.Cancel(uniqueId, id);

                    builder.SetContentTitle(lessonName);
                    builder.SetSmallIcon(Resource.Drawable.ic_notification);
                    builder.SetColor(ContextCompat.GetColor(context, Resource.Color.app_title));
                    builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Icon));
                    builder.SetContentText(StringConstants.NotificationDownloadDoneMsg);
                    // A maximum of 0 removes the bar that UpdateNotification showed.
                    builder.SetProgress(0, 0, false); //Clears the progressbar from notification

                    notificationManager.Notify(uniqueId, id, builder.Build());
                }
            }
        }

        private void UpdateDownloadFailedNotification(string uniqueId, int id, string lessonName)
        {
            lock (Locker)
            {
                if (builder != null && notificationManager != null)
                {
                    // Same replace-and-repost pattern as the completed notification; the builder
                    // keeps the content intent set during progress updates.
                    notificationManager.Cancel(uniqueId, id);

                    builder.SetContentTitle(lessonName);
                    builder.SetSmallIcon(Resource.Drawable.ic_notification);
                    builder.SetColor(ContextCompat.GetColor(context, Resource.Color.app_title));
                    builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Icon));
                    builder.SetContentText(StringConstants.NotificationDownloadFailedMsg);
                    builder.SetProgress(0, 0, false); //Clears the progressbar from notification

                    notificationManager.Notify(uniqueId, id, builder.Build());
                }
            }
        }
        #endregion Download

        #region Exam Take With Proctor
        /// <summary>
        /// Same name formatting as the other path helpers, but the files go to a fixed "camerapics"
        /// subfolder; an empty name returns the folder itself.
        /// </summary>
        public string GetPrivateStorageFolderPathForCamera(string name)
        {
            string fileExtension = name.Substring(name.LastIndexOf(".") + 1);
            if (fileExtension != null)
            {
                name = GetFormattedFileName(name, fileExtension);
            }

            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var root = Path.Combine(documentsPath, "SkillZen", "camerapics");
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);

            return Path.Combine(root, name);
        }

        /// <summary>
        /// Reads each stored image fully into memory, so the returned streams stay valid after the
        /// files are deleted; the caller owns and disposes them.
        /// </summary>
        public List<Stream> ReadUserExamTakeImagesFromLocal()
        {
            var imageBytes = new List<Stream>();
            try
            {
                // Order follows Directory.GetFiles, which does not promise any sorting.
                foreach (string file in System.IO.Directory.GetFiles(GetPrivateStorageFolderPathForCamera(string.Empty)))
                {
                    imageBytes.Add(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file)));
                }

                return imageBytes;
            }
            catch (System.IO.IOException)
            {
                throw new System.IO.IOException();
            }
            catch (Exception)
            {
                throw new Exception();
            }
        }

        public void DeleteTempFilesForCameraImages()
        {
            // Fire and forget, like DeleteTempFiles: callers cannot await the deletion, and its
            // exceptions never reach them.
            Task.Run(() =>
            {
                try
                {
                    foreach (string file in System.IO.Directory.GetFiles(GetPrivateStorageFolderPathForCamera(string.Empty)))
                    {
                        File.Delete(file);
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new System.IO.IOException();
                }
                catch (Exception)
                {
                    throw new Exception();
                }
            });
        }
        #endregion Exam Take With Proctor

        /// <summary>
        /// Lets a page that opens later take over progress reports of a download already running,
        /// because the progress handler reads the field on every event.
        /// </summary>
        public void UpdateDownloadProgressListener(ClientConstants.LessonDownloadProgressListener ViewDownloadProgressListener)
        {
            this.ViewDownloadProgressListener = ViewDownloadProgressListener;
        }

        /// <summary>
        /// Sizes the buffer from the file length and reads it in one call; the int cast limits this
        /// to files under 2 GB.
        /// </summary>
        public byte[] ReadAllBytes(string fileName)
        {
            byte[] buffer = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
            }
            return buffer;
        }

        /// <summary>
        /// Copies the file to the shared folder exactly as ViewFile does, then only checks whether
        /// some app can open it, without launching anything.
        /// </summary>
        public bool IsFileTypeSupported(string filePath, string fileType)
        {
            try
            {
                string documentsPath = GetPublicStorageFolderPath(string.Empty);
                string localFilepath = filePath;

                if (!(Array.IndexOf(System.IO.Directory.GetFiles(documentsPath), filePath) >= 0))
                { //creating new file in local storage
                    byte[] fileBytes = ReadAllBytes(filePath);
                    localFilepath = documentsPath + "/" + DeploymentConstants.AppTitle + "_lesson." + fileType;
                    File.Delete(localFilepath);
                    File.WriteAllBytes(localFilepath, fileBytes);
                }

                var packageName = context.PackageManager.GetPackageInfo(context.PackageName,
                    0).PackageName;
                var auth = $"{packageName}.fileprovider";
                var temppdf = new Java.IO.File(localFilepath);
                var path = FileProvider.GetUriForFile(context, auth, temppdf);

                Intent intent = new Intent(Intent.ActionView);
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                // No fallback type here: an extension the MIME map does not know leaves the type
                // null, and the lookup is made with that.
                intent.SetDataAndType(path, MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileType));
                
                if (MainActivity.Instance.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count() > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            // Any exception, or no matching activity, reports the type as unsupported.
            return false;
        }

        public void CancelDownloadingTask()
        {
            if (client != null)
            {
                // Cancels only the client from the latest download; the completion handler then
                // runs with Cancelled set.
                client.CancelAsync();
            }
        }
    }
}
