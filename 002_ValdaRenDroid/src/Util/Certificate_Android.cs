/*
 * Downloads a certificate file from a URL into the public Downloads folder and reports its
 * progress through a system notification. DownloadCertificate first makes sure storage permission
 * is held on API 23 and later, then hands off to DownloadCertificateToLocalStorage. That method
 * sets up the notification channel and builder, runs a WebClient download, and returns a
 * DownloadResultData with a status code and the saved path, or a null path on failure. The
 * WebClient handlers share the progress field, the completedDownload flag, and the
 * notificationManager and builder fields with the Update*Notification helpers. Those helpers
 * therefore only work after the builder has been created for the current download.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using Xamarin.Auth;
using static ValdaRen.Helpers.StringConstants;
using Android.Net;
using System.ComponentModel;
using System.Net.Http;
using System.IO;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Webkit;
using Android.Content;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Content.PM;
using Environment = Android.OS.Environment;
using Android.App;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(ValdaRen.Droid.Util.Certificate_Android))]
namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Registered as a Xamarin.Forms dependency, so shared code resolves it through ICertificate or
    /// IFileManager. Every download on an instance goes through the same builder,
    /// notificationManager and progress fields.
    /// </summary>
    class Certificate_Android : ICertificate, IFileManager
    {
        NotificationManagerCompat notificationManager;
        NotificationCompat.Builder builder;
        readonly object permissionMonitor = new object();
        readonly Context context = Android.App.Application.Context;
        /// <summary>
        /// The same id is used to register the channel and to build each notification; on API 26
        /// and later the two must match for the notification to show.
        /// </summary>
        readonly string channelId = "certificate_notification";
        /// <summary>
        /// Last computed download percentage. It is reset to 0 when each download starts and is
        /// read by the completion handler.
        /// </summary>
        int progress = 0;

        #region Download Certificate Methods

        //Method to check file name is exists in folder or not.
        public string IsFileExists(string fileName)
        {
            string path = DownloadFolderPath(fileName);
            // A null result means the file is not yet in the Downloads folder; otherwise the full
            // path is returned.
            if (File.Exists(path))
            {
                return path;
            }
            else
            {
                return null;
            }
        }

        //Method to get the path (Android+iOS)
        public string DownloadFolderPath(string name)
        {
            // The extension is the text after the last dot, e.g. "a.b.zip" gives "zip". With no
            // dot, LastIndexOf returns -1, so the whole name is taken.
            string fileExtension = name.Substring(name.LastIndexOf(".") + 1);
            if (fileExtension != null && UtilityHelper.GetFileTypeForLesson(fileExtension) == EnumHelper.FileType.zip)
            {
                // Only names classified as zip are URL-decoded, e.g. "My%20Course.zip" becomes "My
                // Course.zip"; other names are used as given.
                name = WebUtility.UrlDecode(name);
            }
            // The Downloads directory is created when missing, so the later file write has a
            // target folder.
            string path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return Path.Combine(path, name);
        }

        // To download certificate
        public async Task<DownloadResultData> DownloadCertificate(string url, string name, int courseId)
        {
            DownloadResultData downloadResult = new DownloadResultData();
            try
            {
                // From API 23 (M), writing to shared storage needs a runtime permission; older
                // versions grant it at install, so they download directly.
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    Context appContext = Application.Context;
                    string permission = Android.Manifest.Permission.WriteExternalStorage;
                    if (appContext.CheckSelfPermission(permission) == Android.Content.PM.Permission.Granted)
                    {
                        downloadResult = await DownloadCertificateToLocalStorage(url, name, courseId);
                    }
                    else
                    {
                        // When the permission helper reports no grant, nothing is downloaded and
                        // the freshly created result is returned with default values and a null
                        // path.
                        var ownHandleTask = await PermissionsUtil.CheckPermissionAsync( Plugin.Permissions.Abstractions.Permission.Storage);
                        if (ownHandleTask)
                        {
                            downloadResult = await DownloadCertificateToLocalStorage(url, name, courseId);
                        }
                    }
                }
                else
                {
                    downloadResult = await DownloadCertificateToLocalStorage(url, name, courseId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the caller gets whatever result had been
                // assigned before the failure.
                AppCenterSDK_Android.Instance.TrackCustomException(ex);
            }

            return downloadResult;
        }

        /// <summary>
        /// The certificate download as IFileManager asks for it; the result is not waited for.
        /// </summary>
        void IFileManager.DownloadCertificate(string url, string fileName, int courseId)
        {
            DownloadCertificate(url, fileName, courseId);
        }

        /// <summary>
        /// Called at the start of every download, so the channel exists before the first Notify.
        /// </summary>
        public void CreateNotificationChannel()
        {
            // Notification channels are new in API 26 (and not a part of the
            // support library). There is no need to create a notification
            // channel on older versions of Android.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }
            //To Set Notification contents
            string name = context.GetString(Resource.String.channel_name);
            string description = context.GetString(Resource.String.channel_description);

            //To set Notification Channel
            var channel = new NotificationChannel(channelId, name, NotificationImportance.Default)
            {
                Description = description
            };

            // Register the channel with the system; you can't change the importance
            // or other notification behaviors after this.
            var _notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            _notificationManager.CreateNotificationChannel(channel);
        }

        #region Private Methods
        //To download certificate to Local file storage
        async Task<DownloadResultData> DownloadCertificateToLocalStorage(string urlAddress, string name, int id)
        {
            DownloadResultData downloadResult = new DownloadResultData();
            bool completedDownload = false;

            // An empty name fails with Data_Fetch_Error and a null documentPath before any
            // notification is posted.
            if (string.IsNullOrEmpty(name))
            {
                downloadResult.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                return downloadResult;
            }
            var url = Droid.Helpers.DroidConstants.ValidateCreateUri(urlAddress);
            // A null result from ValidateCreateUri is reported as a fetch error as well.
            if (url is null)
            {
                downloadResult.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                return downloadResult;
            }

            // Local handler that captures completedDownload and downloadResult, so the code after
            // the await sees its outcome. A cancelled or failed transfer shows the failed
            // notification; success sets Data_Fetch_Success.
            void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
            {
                if (e.Cancelled || e.Error != null)
                {
                    completedDownload = false;
                    UpdateDownloadFailedNotification(id);
                }
                else
                {
                    completedDownload = true;
                    downloadResult.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Success;
                }

                // Once progress has reached NotificationProgress, the notification is switched to
                // the done message here.
                if (progress == NotificationProgress)
                {
                    UpdateProgressCompletedNotification(id);
                }

            }

            var downloadPath = DownloadFolderPath(name);
            completedDownload = false;
            // Both values are reset because progress is an instance field that an earlier download
            // may have left at its last value.
            progress = 0;
            if (downloadPath != null)
            {
                CreateNotificationChannel();
                // The manager and builder are kept in fields so the handlers and the Update*
                // helpers post to the same notification id (the course id).
                notificationManager = NotificationManagerCompat.From(context);

                builder = new NotificationCompat.Builder(context, channelId);
                builder.SetAutoCancel(true);
                builder.SetSmallIcon(Resource.Drawable.app_logo_icon);
                // Keeps the many progress updates from alerting the user each time.
                builder.SetOnlyAlertOnce(true);
                notificationManager.Notify(id, builder.Build());

                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFileCompleted += Client_DownloadFileCompleted;
                        client.DownloadProgressChanged += (s, e) =>
                        {
                            WebHeaderCollection hNames = client.ResponseHeaders;
                            if (hNames.AllKeys.Contains("Content-Length"))
                            {
                                // Percent is received bytes divided by Content-Length, times 100,
                                // rounded; e.g. 512 of 2048 bytes gives 25. A zero length gives 0
                                // instead of dividing by zero. Without the header, progress keeps
                                // its previous value.
                                double lenghthKey = ConversionHelper.ConvertValue<double>(hNames.Get("Content-Length"));
                                double bytesIncomingKey = e.BytesReceived;
                                progress = lenghthKey == 0 ? 0 : Convert.ToInt32((bytesIncomingKey / lenghthKey) * 100);
                            }
                            UpdateNotification(id, progress, name);

                            // To update status of progress and completed notification based on network interruption
                            if (completedDownload)
                            {
                                UpdateProgressCompletedNotification(id);
                            }

                        };
                        await client.DownloadFileTaskAsync(url, downloadPath);
                        // If the completion handler did not record success, any partial file is
                        // deleted and the result reports a fetch error with a null path.
                        if (!completedDownload)
                        {
                            if (File.Exists(downloadPath))
                            {
                                File.Delete(downloadPath);
                            }
                            downloadResult.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                            downloadPath = null;
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Connection and DNS failures map to No_Internet_Connectivity; every other
                    // exception, including HTTP error responses, maps to Data_Fetch_Error. The
                    // partial file is removed either way.
                    if ((ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ConnectFailure) ||
                        (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.NameResolutionFailure))
                    {
                        downloadResult.statusCode = (int)ErrorHelper.StatusCodes.No_Internet_Connectivity;
                    }
                    else
                    {
                        downloadResult.statusCode = (int)ErrorHelper.StatusCodes.Data_Fetch_Error;
                    }

                    if (File.Exists(downloadPath))
                    {
                        File.Delete(downloadPath);
                    }
                    downloadPath = null;
                }
            }
            // documentPath holds the saved file on success and is null on every failure path.
            downloadResult.documentPath = downloadPath;

            return downloadResult;
        }

        // To UpdateNotification
        void UpdateNotification(int id, int progress, string certificateName)
        {
            // Rebuilds the tap action on each progress event. The action opens the downloaded file
            // through a FileProvider content URI with read access granted.
            var packageName = context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName;
            // The authority must match a FileProvider declared for the app as
            // "<package>.fileprovider", or GetUriForFile throws.
            var authorities = string.Format("{0}.fileprovider", packageName);

            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            Java.IO.File certificateFile = new Java.IO.File(DownloadFolderPath(certificateName));
            // Fix for - (FileUriExposedException: file:///.../TP.docx exposed beyond app through Intent.getData())
            var contentUri = FileProvider.GetUriForFile(context, authorities, certificateFile);
            // The MIME type comes from the extension after the last dot, e.g. "pdf" maps to
            // "application/pdf".
            string extension = certificateName.Substring(certificateName.LastIndexOf(".") + 1);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetDataAndType(contentUri, MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension));
            // UpdateCurrent replaces the extras of an existing pending intent with request code 0,
            // so tapping opens the latest file.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);
            builder.SetContentTitle(certificateName);
            builder.SetContentText($"{NotificationDownloadingMsg} : {progress}%");
            // Determinate bar whose maximum is NotificationProgress, filled to the current
            // percentage.
            builder.SetProgress(NotificationProgress, progress, false);
            builder.SetContentIntent(pendingIntent);
            notificationManager.Notify(id, builder.Build());
        }

        // To UpdateProgressCompletedNotification
        void UpdateProgressCompletedNotification(int id)
        {
            // To cancel progress notification
            notificationManager.Cancel(id);
            // To set and show download completed notification
            builder.SetContentText(NotificationDownloadDoneMsg);
            // Zero max and progress remove the bar, leaving only the done text under the same id.
            builder.SetProgress(0, 0, false);
            notificationManager.Notify(id, builder.Build());
        }

        /// <summary>
        /// Mirrors the completed notification, but with the failure message; it relies on builder
        /// and notificationManager already being set for this download.
        /// </summary>
        void UpdateDownloadFailedNotification(int id)
        {
            // To cancel progress notification
            notificationManager.Cancel(id);
            // To set and show download failed notification
            builder.SetContentText(NotificationDownloadFailedMsg);
            builder.SetProgress(0, 0, false);
            notificationManager.Notify(id, builder.Build());
        }
        #endregion

        #endregion
    }
}
