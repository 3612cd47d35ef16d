/*
 * Holds the Android project's shared keys, request codes, folder names, asset URL templates and
 * photo settings. It also has small helpers that turn a string into a well-formed Uri and that
 * check whether the device has a connected network.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using ValdaRen.Helpers;
using Org.Apache.Http.Conn;
using System;
using Uri = System.Uri;

namespace ValdaRen.Droid.Helpers
{
    public static class DroidConstants
    {
        public static readonly int JobSchedulerJobId = 1200;
        public static readonly string JobSchedulerValueKey = "jobscheduler_value";
        public static readonly string JobSchedulerResultKey = "offlinesync_result";
        public static readonly string JobSchedulerActionKey = "offline_job_action";

        public const string Key_PermissionStatus = "permissionstatus";
        public const string BoardReceiver_PermissionStatus = "com.microsoft.skillzen.permissionstatus";
        public const int ReqCode_PermissionStatus = 100;
        public const string PrivateFolderName = "SkillZen";
        public const string PublicFolderName = ".SkillZen";
        public const int ReqCode_ViewLessonActivity = 10;

        public const string PdfJsFilePath = "file:///android_asset/pdfjs/web/viewer.html?file={0}";
        public const string OfficeFilesPath = "file:///android_asset/pdfjs/web/docViewer.html?file={0}";
        /// <summary>
        /// {0} takes the app's package id in both store links.
        /// </summary>
        public const string PlaystoreUrl = "https://play.google.com/store/apps/details?id={0}&hl=en";
        public const string PlayStoreMarketLink = "market://details?id={0}";

        public const double PhotoSizePercent = 0.25;
        public const int CompressionQuality = 25;

        public const string ChromePackageName = "com.android.chrome";

        public static Uri ValidateCreateUri(string urlAddress)
        {
            if (string.IsNullOrEmpty(urlAddress))
            {
                return null;
            }

            Uri url;
            // On a parse failure url is left null, and ValidateUri then rejects it.
            Uri.TryCreate(urlAddress, UriKind.RelativeOrAbsolute, out url);

            if (!ValidateUri(url))
            {
                return null;
            }

            return url;
        }

        public static bool ValidateUri(Uri URL)
        {
            if (URL == null)
            {
                return false;
            }

            return URL.IsWellFormedOriginalString();
        }
        public static bool IsNetworkAvailable(Context context)
        {
            // ActiveNetworkInfo is null when no network is active; otherwise the connection state
            // decides the result.
            var networkInfo = ((ConnectivityManager)context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
            return networkInfo != null && networkInfo.IsConnected;
        }
    }
}
