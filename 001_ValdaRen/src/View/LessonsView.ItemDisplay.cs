/*
 * Fills the lesson screen's content area for a selected course item and handles the page's
 * lifecycle. ShowDataView chooses between a locked message, a lesson or a quiz. For a lesson,
 * LoadLesson either opens an external link directly or, after fetching a secure token, hands off
 * to SetWebViewSource, which sets up the document viewer or the HTML video player. The shared
 * fields webview, ExternalWebView and isExternalWebView are replaced or set along that path, and
 * the two Refresh helpers swap the new view into its stack layout. The overrides and handlers
 * below subscribe and unsubscribe view-model events, save the last lesson, react to orientation,
 * log page visits, route to login or the certificate popup, and set toolbar items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

using ValdaRen.View.ContentViews;
using ValdaRen.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    public partial class LessonsView : BaseContentView, ITrackEventListener, IViewUpdateListener
    {
        void ShowDataView(CourseItem selectedObject, bool autoPlay)
        {
            // A new viewer is built on every call and stored in ExternalWebView, so every branch
            // below places this fresh instance into the layout through RefreshExternalVideoView.
            ExternalWebView = new PDFViewer { VerticalOptions = LayoutOptions.FillAndExpand };
            // Exam quizzes are the only items that get past the lock check: a locked exam still
            // falls through to the lesson or quiz branch.
            var isExamQuiz = false;
            if (selectedObject.QuizData != null)
            {
                isExamQuiz = selectedObject.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Exam);
            }
            if (selectedObject.IsLockedItem && !isExamQuiz)
            {
                // For a locked item every content area, the download controls, comments and
                // progress are hidden, and only the locked-item message is shown.
                ExternalWebViewStackLayout.IsVisible = false;
                RefreshExternalVideoView(ExternalWebView);
                lessonsViewModel.ViewLessonVisible = false;
                QuizStack.IsVisible = false;
                downloadStack.IsVisible = false;
                DownloadsFrame.IsVisible = false;
                lessonsViewModel.IsLoading = false;
                commentStack.IsVisible = false;
                lessonsViewModel.ShowProgress = false;
                lessonsViewModel.LockedItemErrorMessage = true;
                WebViewStackLayout.IsVisible = false;
                // When the platform reports that accessibility is on, focus moves to the locked
                // text so the message is read first.
                if (Xamarin.Forms.DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
                {
                    UtilityHelper.SetAccessibilityFocusToControl(LockedText);
                }
            }
            else
            {
                // Only the Lesson item type takes this branch. Every other item type is treated as
                // a quiz in the else branch.
                if (selectedObject.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))

                {
                    ExternalWebViewStackLayout.IsVisible = true;
                    RefreshExternalVideoView(ExternalWebView);
                    QuizStack.IsVisible = false;
                    downloadStack.IsVisible = true;
                    DownloadsFrame.IsVisible = true;
                    lessonsViewModel.IsLoading = false;
                    commentStack.IsVisible = true;
                    lessonsViewModel.LockedItemErrorMessage = false;
                    // The progress bar reflects a download that is already running. LoadLesson
                    // repeats this check for its own non-external path.
                    if (selectedObject.LessonData.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading))
                    {
                        lessonsViewModel.ShowProgress = true;
                        lessonsViewModel.DownloadStatusText = AppResource.Downloading;
                    }
                    else
                    {
                        lessonsViewModel.ShowProgress = false;
                    }
                    LoadLesson(selectedObject, autoPlay);
                }
                else
                {
                    WebViewStackLayout.IsVisible = false;
                    ExternalWebViewStackLayout.IsVisible = false;
                    lessonsViewModel.LockedItemErrorMessage = false;
                    // A blank web view replaces the previous one so that a lesson's player does
                    // not stay in the layout while the quiz is shown.
                    webview = new JSEnabledWebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                    RefreshAMPMediaView(webview);
                    RefreshExternalVideoView(ExternalWebView);
                    QuizStack.IsVisible = true;
                    downloadStack.IsVisible = false;
                    commentStack.IsVisible = false;
                    LoadQuiz(selectedObject);
                }
            }
        }

        void SetLayout(CourseItem courseItem)
        {
            LessonTitle.Text = courseItem.Title;
        }

        /// <summary>
        /// Does nothing when the item or its LessonData is null. Exceptions are passed to
        /// ExceptionHandler, not rethrown, so the caller never sees a failure.
        /// </summary>
        public async void LoadLesson(CourseItem courseItem, bool autoPlay)
        {
            Lesson lesson;
            try
            {
                if (courseItem?.LessonData != null)
                {
                    // The item's Id, thumbnail and completion are copied onto the LessonData
                    // object itself, so the item's own lesson instance is changed. isCompleted is
                    // true only at exactly 100, so 99.5 counts as not completed.
                    lesson = courseItem.LessonData;
                    lesson.Id = courseItem.Id;
                    lesson.ThumbUrl = courseItem.ThumbUrl;
                    lessonsViewModel.CourseItem = courseItem;
                    lesson.isCompleted = courseItem.CompletionPercentage == 100;
                    SetLayout(courseItem);
                    lessonsViewModel.UpdateLayout(courseItem);


                    // The extension is the text after the last dot of the raw URL. For example,
                    // "a/b.pdf" gives "pdf". With no dot, LastIndexOf returns -1, so the whole URL
                    // is used.
                    var ext = lesson.LessonContentUrl.Substring(lesson.LessonContentUrl.LastIndexOf(".") + 1);
                    var isExternal = !string.IsNullOrEmpty(lesson.FileType) && lesson.FileType == StringConstants.ExternalLink;
                    // An external link whose extension is not a recognized file format is opened
                    // directly in ExternalWebView, with no secure token and no player setup.
                    if (isExternal && !UtilityHelper.CheckFileFormat(ext))
                    {
                        lessonsViewModel.ComputeMaximizeButtonVisibility();
                        downloadStack.IsVisible = false;
                        ExternalWebViewStackLayout.IsVisible = true;
                        webview.IsVisible = false;
                        ExternalWebView.IsVisible = true;
                        ExternalWebView.Source = lesson.LessonContentUrl;
                        RefreshExternalVideoView(ExternalWebView);
                        QuizStack.IsVisible = false;
                        // Opening an external link counts as completing it: the status is written
                        // as soon as the page is assigned, and the method waits for that
                        // background task to finish.
                        await Task.Run(async () =>
                        {
                            await lessonsViewModel.UpdateLessonCompletedStatus(lesson.Id, true);
                        });

                        if (Xamarin.Forms.DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
                        {
                            UtilityHelper.SetAccessibilityFocusToControl(ExternalWebView);
                        }
                    }
                    else
                    {
                        // Downloads are offered only for non-external lessons. An external link
                        // that does have a file extension still reaches this branch, but without
                        // the download controls.
                        downloadStack.IsVisible = !isExternal;
                        if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading))
                        {
                            lessonsViewModel.ShowProgress = true;
                            lessonsViewModel.DownloadStatusText = AppResource.Downloading;
                        }
                        else
                        {
                            lessonsViewModel.ShowProgress = false;
                        }
                        ExternalWebViewStackLayout.IsVisible = false;
                        WebViewStackLayout.IsVisible = true;


                        //get secure token for video only for lesson type video
                        string secureToken = null;
                        // A token is requested only when online and only for content whose
                        // extension is not a recognized file format. Offline, the token stays null
                        // and the player is still set up.
                        if (CrossConnectivity.Current.IsConnected && !UtilityHelper.CheckFileFormat(ext))
                        {
                            secureToken = await lessonsViewModel.GetVideoSecureToken(CourseId);
                            if (string.IsNullOrWhiteSpace(secureToken))
                            {
                                // An empty token ends the method before a new web view is created.
                                // The previous web view stays in the layout.
                                return;
                            }
                        }

                        // The new web view starts hidden. SetWebViewSource makes it visible only
                        // on the video path, and RefreshAMPMediaView then puts it into
                        // WebViewStackLayout.
                        webview = new JSEnabledWebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                        webview.IsVisible = false;
                        lessonsViewModel.ComputeMaximizeButtonVisibility();
                        await SetWebViewSource(lesson, autoPlay, secureToken);
                        RefreshAMPMediaView(webview);
                        // When the layout has more than two children, the third child is removed
                        // and put back at the same index. The order stays the same, but the layout
                        // handles that child as newly added.
                        if (this.DownloadbtnLayout?.Children?.Count > 2)
                        {
                            var secondItemToInsertAgain = this.DownloadbtnLayout.Children[2];
                            this.DownloadbtnLayout.Children.RemoveAt(2);
                            this.DownloadbtnLayout.Children.Insert(2, secondItemToInsertAgain);
                        }
                    }

                    if (Xamarin.Forms.DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
                    {
                        Xamarin.Forms.View accessibilityFocusView;
                        // isExternalWebView, as last set by SetWebViewSource, decides whether
                        // accessibility focus goes to the player web view or to the document
                        // viewer.
                        if (!isExternalWebView)
                        {
                            accessibilityFocusView = webview;
                        }
                        else
                        {
                            accessibilityFocusView = ExternalWebView;
                        }
                        UtilityHelper.SetAccessibilityFocusToControl(accessibilityFocusView);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(@"Error on LessonsView.LoadLesson ", ex);
            }
        }

        /// <summary>
        /// Only the first child is removed and the new view is appended. With one child this is a
        /// plain replacement. With children [A, B] the result would be [B, new].
        /// </summary>
        void RefreshAMPMediaView(JSEnabledWebView jsEnabledWebView)
        {
            // The null checks let this run safely before the layout exists. In that case nothing
            // is added.
            if (WebViewStackLayout != null && WebViewStackLayout.Children != null)
            {
                if (WebViewStackLayout.Children.Count > 0)
                {
                    WebViewStackLayout.Children.RemoveAt(0);
                }

                WebViewStackLayout.Children.Add(jsEnabledWebView);
            }
        }

        /// <summary>
        /// Works the same way as RefreshAMPMediaView, but for the document or external-link viewer
        /// in ExternalWebViewStackLayout.
        /// </summary>
        void RefreshExternalVideoView(WebView externalWebView)
        {
            if (ExternalWebViewStackLayout != null && ExternalWebViewStackLayout.Children != null)
            {
                if (ExternalWebViewStackLayout.Children.Count > 0)
                {
                    ExternalWebViewStackLayout.Children.RemoveAt(0);
                }

                ExternalWebViewStackLayout.Children.Add(externalWebView);
            }
        }


        async Task SetWebViewSource(Lesson lesson, bool autoPlay, string secureToken)
        {
            try
            {
                // initialWebViewSource starts as the remote URL. The branches below may switch it
                // to the local path or set it to null.
                var initialWebViewSource = lesson.LessonContentUrl;
                // Unlike LoadLesson, the extension here is taken from the file name that
                // UtilityHelper.GetFilename extracts, not from the raw URL.
                var filename = UtilityHelper.GetFilename(initialWebViewSource);
                var ext = filename.Substring(filename.LastIndexOf(".") + 1);

                webview.lessonID = lesson.Id;

                //Pdf or web view lessons shown here.
                if (UtilityHelper.CheckFileFormat(ext))
                {
                    lessonsViewModel.ComputeMaximizeButtonVisibility();

                    //If ePub file type
                    if (UtilityHelper.GetFileTypeForLesson(ext) == EnumHelper.FileType.epub)
                    {
                        // An ePub can be viewed when online or when it is stored locally. The
                        // viewer source is then set to null and the separate view-lesson control
                        // is shown instead.
                        if (CrossConnectivity.Current.IsConnected || lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                        {
                            ExternalWebViewStackLayout.IsVisible = false;
                            ExternalWebView.IsVisible = false;
                            lessonsViewModel.ViewLessonVisible = true;
                            initialWebViewSource = null;
                        }
                        else
                        {
                            lessonsViewModel.InLineErrorMessageVisible = true;
                            lessonsViewModel.ViewLessonVisible = false;
                            ExternalWebViewStackLayout.IsVisible = false;
                            ExternalWebView.IsVisible = false;
                        }
                        // ePub content never uses the external viewer, so accessibility focus in
                        // LoadLesson goes to the web view.
                        isExternalWebView = false;
                    }
                    //if PDF file type
                    else
                    {
                        // Non-ePub documents default to the external viewer. The branches below
                        // undo that for local files other than pdf or html, and for remote files
                        // while offline.
                        lessonsViewModel.ViewLessonVisible = false;
                        ExternalWebViewStackLayout.IsVisible = true;
                        ExternalWebViewStackLayout.IsVisible = true;
                        isExternalWebView = true;
                        // For a downloaded lesson, only pdf and html files are loaded from
                        // LocalPath. Any other local file type is sent to the view-lesson control
                        // with no source.
                        if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                        {
                            //If pdf passed is online/local path file, then handle it to open.
                            //If other file passed, then navigat without passing source.
                            if (UtilityHelper.GetFileTypeForLesson(ext) == EnumHelper.FileType.pdf || UtilityHelper.GetFileTypeForLesson(ext) == EnumHelper.FileType.html)
                            {
                                initialWebViewSource = lesson.LocalPath;
                            }
                            else
                            {
                                ExternalWebViewStackLayout.IsVisible = false;
                                ExternalWebView.IsVisible = false;
                                lessonsViewModel.ViewLessonVisible = true;
                                initialWebViewSource = null;
                                isExternalWebView = false;
                            }
                        }
                        else
                        {
                            // A remote document while offline shows the inline error. When online,
                            // the remote URL stays as the source.
                            if (!CrossConnectivity.Current.IsConnected)
                            {
                                lessonsViewModel.InLineErrorMessageVisible = true;
                                ExternalWebViewStackLayout.IsVisible = false;
                                ExternalWebView.IsVisible = false;
                                isExternalWebView = false;
                            }
                        }
                    }

                    // In the offline error case, and in the ePub and other-local cases where it
                    // was set to null, this assigns a null source.
                    ExternalWebView.Source = initialWebViewSource;
                    RefreshExternalVideoView(ExternalWebView);
                    //Update lesson completion status if connected to network or lesson is local
                    if (CrossConnectivity.Current.IsConnected || lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                    {
                        await Task.Run(async () =>
                        {
                            await lessonsViewModel.UpdateLessonCompletedStatus(lesson.Id, true);
                        });
                    }
                }
                //Video Lession shown here.
                else
                {
                    // Video path: the player web view is shown, and the document-related messages
                    // and controls are turned off.
                    isExternalWebView = false;
                    webview.IsVisible = true;
                    lessonsViewModel.ViewLessonVisible = false;
                    lessonsViewModel.InLineErrorMessageVisible = false;
                    lessonsViewModel.ComputeMaximizeButtonVisibility();
                    webview.heightOfVideo = "100%";
                    webview.widthOfVideo = "100%";

                    // The player HTML template holds the literal tokens {0} to {4}. Each is
                    // replaced with a localized error or button string.
                    string AMPHtmlData = AzureMediaPlayer.AMPHtmlString.Replace("{0}", AppResource.VideoQuizError).Replace("{1}", AppResource.Oops);
                    AMPHtmlData = AMPHtmlData.Replace("{2}", AppResource.VideoLoadingError);
                    AMPHtmlData = AMPHtmlData.Replace("{3}", AppResource.VideoNetworkError);
                    AMPHtmlData = AMPHtmlData.Replace("{4}", AppResource.RetryBtnString);
                    webview.protectionType = StringConstants.VideoLessonProtectionType;
                    webview.Source = AMPHtmlData;
                    webview.AutoPlay = autoPlay;
                    webview.posterUri = lesson.ThumbUrl;
                    webview.LessonCompleteStatus = lesson.isCompleted;
                    // Audio lessons use a fixed poster image in place of the lesson thumbnail.
                    if (lesson.FileType == "Audio")
                    {
                        webview.posterUri = StringConstants.AudioPoster;
                    }
                    webview.IsVerticalVideo = IsVerticalVideo(lesson.LessonDownloadUrl);
                    string urlnew = initialWebViewSource;
                    try
                    {
                        // Player setup errors from the platform service are logged here, so the
                        // rest of the player configuration still runs.
                        Xamarin.Forms.DependencyService.Get<IOpenUrl>().InitiateVideoViewMgr(AMPHtmlData);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(@"Error on LessonsView.setWebViewSource ", ex);
                    }

                    urlnew = initialWebViewSource;
                    // A downloaded video plays from its local file as a URI. The extension is
                    // taken again from that URI, so the MIME type matches the local file.
                    if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                    {
                        // LocalPath must be an absolute path or URI. A relative string makes the
                        // Uri constructor throw, which the outer catch handles.
                        Uri uri = new Uri(lesson.LocalPath);
                        urlnew = uri.AbsoluteUri;
                        ext = urlnew.Substring(urlnew.LastIndexOf(".") + 1);
                        webview.playURL = uri.AbsoluteUri;

                        // Each double quote becomes a backslash and a quote, so the text-track
                        // JSON can be placed inside a double-quoted string in the player HTML.
                        webview.VideoTextTracks = lesson.TextTracksLocal?.Replace("\"", "\\\"");
                    }
                    else
                    {
                        webview.playURL = initialWebViewSource;
                        if (lesson.VideoTextTracks != null)
                        {
                            // Only the "textTracks" property is passed on. If that property is
                            // missing, the indexer returns null and ToString throws, which the
                            // outer catch handles.
                            webview.VideoTextTracks = JObject.Parse(lesson.VideoTextTracks)["textTracks"].ToString().Replace("\"", "\\\"");
                        }
                    }

                    // Any URL that contains the DASH format marker anywhere is given the DASH MIME
                    // type, whatever its extension.
                    if (urlnew.IndexOf(StringConstants.mpegDashFileFormat) > -1)
                    {
                        webview.typeOfVideo = "application/dash+xml"; //for MPEG-DASH supported player type is DASH
                    }
                    else
                    {
                        // mkv and mov are reported as webm. For example, "clip.mov" gives
                        // "video/webm", while "clip.mp4" gives "video/mp4".
                        if (ext == "mkv" || ext == "mov")
                        {
                            ext = "webm";
                        }
                        webview.typeOfVideo = "video/" + ext;
                    }

                    webview.secureToken = secureToken;

                    // The callbacks capture this lesson. Analytics are tagged with its name, and
                    // player progress updates its completion status.
                    webview.RegisterAction(data =>
                    {
                        lessonsViewModel.TrackVideoAnalytics(data, lesson.Name);
                    });

                    webview.RegisterVideoAction(async args =>
                    {
                        await lessonsViewModel.UpdateLessonCompletedStatus(lesson.Id, args);
                    });

                    // The token refresh callback reads the webview field when it runs, so the new
                    // token goes to whichever web view that field holds at that moment.
                    webview.RegisterVideoSecureTokenAction(async () =>
                    {
                        webview.secureToken = await lessonsViewModel.GetVideoSecureToken(CourseId);
                    });
                }
                // IsLoading is cleared only when no exception occurred. After a failure it keeps
                // its previous value.
                lessonsViewModel.IsLoading = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(@"Error on LessonsView.setWebViewSource ", ex);
            }
        }

        void OnTap(Xamarin.Forms.View arg1, object arg2)
        {
            // OnDisappearing is called directly before the page is popped, so the last-lesson save
            // and unsubscribing happen even before the pop finishes.
            OnDisappearing();
            Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            // Resets the analytics page name to the course page and registers this view as the
            // listener for visit tracking.
            pageEventName = StringConstants.CoursePageViewEvent;
            SetTrackEventListener(this);

            base.OnAppearing();
            isNaviagtedtoForumsView = false;
            // Course information is requested only on the first appearance. Later appearances just
            // clear the loading state.
            if (firstApiCall)
            {
                firstApiCall = false;
                lessonsViewModel.GetCourseInfo();
            }
            else
            {
                lessonsViewModel.IsLoading = false;
            }
            // Paired with UnSubscribeEvents in OnDisappearing, so subscriptions are made again
            // each time the view appears.
            lessonsViewModel.SubscribeEvents();
        }

        protected override void OnDisappearing()
        {
            // Sends the message that ends fullscreen playback so the layout can rotate freely
            // again.
            MessagingCenter.Send<string>("exitfullscreen", "allowLandScapePortrait");
            pageEventName = StringConstants.CoursePageViewEvent;
            base.OnDisappearing();
            // The bounds check skips saving when lastLessonIndex is -1 or past the list, and
            // saving is skipped entirely for the downloads view.
            if (!isDownloadsView && lastLessonIndex >= 0 && lastLessonIndex < lessonsViewModel.CombinedItems.Count)
            {
                lessonsViewModel.UpdateLastLessonStatus(lessonsViewModel.CombinedItems[lastLessonIndex].Id);
            }

            lessonsViewModel.UnSubscribeEvents();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the view was removed from its container. The view-model handlers
            // and the quiz button handler are detached at that point.
            if (Parent == null)
            {
                lessonsViewModel.OnViewDisappear();
                lessonsViewModel.IsLessonAvailableUpdate -= UpdateLessonAvailableStatus;
                lessonsViewModel.lessonViewDataListener -= OnLessonsLoaded;
                lessonsViewModel.ShowLoginViewOnTokenFailure -= ShowLoginView;
                StartQuizBtn.Clicked -= StartQuizBtn_Clicked;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // While the forums view is open, this override does nothing, not even the base call,
            // so no size or layout changes are applied.
            if (!this.isNaviagtedtoForumsView)
            {
                base.OnSizeAllocated(width, height); //must be called
                if (lessonsViewModel != null)
                {
                    // The view model always receives the current size. The orientation logic runs
                    // only when the size differs from the last stored width and height.
                    lessonsViewModel.DeviceWidth = width;
                    lessonsViewModel.DeviceHeight = height;
                    if (width != this.width || height != this.height)
                    {
                        this.width = width;
                        this.height = height;
                        // Width greater than height counts as landscape. For example, 800x400 is
                        // landscape, while a square area takes the portrait branch.
                        if (width > height) //Landscape
                        {
                            if (Device.Idiom == TargetIdiom.Phone)
                            {
                                lessonsViewModel.NoInternetImageHeight = 100;
                                // On phones the navigation bar is hidden in landscape and shown
                                // again in portrait. Tablets keep it and use a taller no-internet
                                // image.
                                NavigationPage.SetHasNavigationBar(this, false);
                            }
                            else
                            {
                                lessonsViewModel.NoInternetImageHeight = 200;
                            }
                            lessonsViewModel.IsLandscapeMode = true;
                            lessonsViewModel.ComputeMaximizeButtonVisibility();
                            lessonsViewModel.SetHorizontalLayoutParams();
                        }
                        else
                        {
                            lessonsViewModel.IsLandscapeMode = false;
                            if (Device.Idiom == TargetIdiom.Phone)
                            {
                                lessonsViewModel.NoInternetImageHeight = 100;
                                NavigationPage.SetHasNavigationBar(this, true);
                            }
                            else
                            {
                                lessonsViewModel.NoInternetImageHeight = 200;
                            }
                            lessonsViewModel.ComputeMaximizeButtonVisibility();
                            lessonsViewModel.SetLayoutParams();
                            // Starting and ending a refresh right away makes the list view lay out
                            // again after returning to portrait.
                            listView.BeginRefresh();
                            listView.EndRefresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A duration of 0 marks a new visit, which logs NumOfVisit 1. Any other duration logs 0
        /// visits with the time spent. For example, 5000 ms gives NumOfVisit 0 and
        /// PageVisitTimeSpent 5000.
        /// </summary>
        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            Dictionary<string, object> pageVisitEventProperties = new Dictionary<string, object>
            {
                { StringConstants.CourseIdProperty, this.CourseId }
            };
            // The course page itself is logged with item id 0. Other page names use the current
            // courseItemId.
            if (pageEventName.Equals(StringConstants.CoursePageViewEvent))
            {
                pageVisitEventProperties.Add(StringConstants.CourseItemIdProperty, 0);
            }
            else
            {
                pageVisitEventProperties.Add(StringConstants.CourseItemIdProperty, courseItemId);
            }
            if (pageVisitDurationInMilliseconds == 0)
            {
                pageVisitEventProperties.Add(StringConstants.NumOfVisit, 1);
            }
            else
            {
                pageVisitEventProperties.Add(StringConstants.NumOfVisit, 0);
            }
            pageVisitEventProperties.Add(StringConstants.PageViewEventProperty, pageEventName);
            pageVisitEventProperties.Add(StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds);
            pageVisitEventProperties.Add(StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat));
            AnalyticsTrackLogger.LogPageViewData(pageVisitEventProperties);
        }

        /// <summary>
        /// Registers this view for the view-update callback and for the auth token, then shows
        /// WelcomeView modally. After login, NavigateViewHandling reloads the course.
        /// </summary>
        public async void ShowLoginView(object sender, bool showLoginView)
        {

            SetViewUpdateListener(this);
           
            SubscribeForAuthToken();

            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        /// <summary>
        /// The token argument is not used: the course content is fetched again from the service.
        /// </summary>
        void IViewUpdateListener.NavigateViewHandling(string token)
        {

            this.lessonsViewModel.GetCourseContentFromService();
        }


        public async void ShowCertificate_clicked(object sender, EventArgs e)
        {
            try
            {
                // Only an upper bound is checked against CombinedItems before the selected lesson
                // is read.
                if (SelectedItemIndex < lessonsViewModel.CombinedItems.Count())
                {
                    var lesson = lessonsViewModel.CombinedItems[SelectedItemIndex].LessonData;
                    if (lesson != null)
                    {
                        if (!string.IsNullOrEmpty(lesson.LessonContentUrl))
                        {
                            var filename = UtilityHelper.GetFilename(lesson.LessonContentUrl);
                            var ext = filename.Substring(filename.LastIndexOf(".") + 1);
                            // Only content that is not a recognized file format is paused, because
                            // only that content plays in the video player.
                            if (!UtilityHelper.CheckFileFormat(ext))
                            {
                                DependencyService.Get<IOpenUrl>().PauseVideo();
                            }
                        }
                    }
                }
                // The popup is shown whether or not a lesson was selected or paused.
                await Navigation.PushPopupAsync(new CertificateView(this.lessonsViewModel.CourseCompleted, this.lessonsViewModel.CourseObj));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(@"Error on LessonsView.ShowCertificate_clicked ", ex);
            }
        }

        public void OnLessonTitleTapped(object sender, EventArgs e)
        {
            // Tapping the title changes its line break mode only while the lessons list is shown.
            if (this.lessonsViewModel.ShowLessonsList)
            {
                LessonTitle.LineBreakMode = UtilityHelper.SwitchLineBreakMode(LessonTitle);
            }
        }

        /// <summary>
        /// Both toolbar items are built on each call, and the toolbar is cleared first. Any state
        /// other than the two handled values leaves the toolbar empty.
        /// </summary>
        public void ComputeDownloadCourseToolbarItem(EnumHelper.CourseToolBarItemEnum state)
        {
            ToolbarItem downloadCourseToolbarItem = new ToolbarItem
            {
                Text = LocResources.AppResource.DownloadCourse,
                Order = ToolbarItemOrder.Secondary,
                Command = this.lessonsViewModel.DownloadCourseCommand
            };

            ToolbarItem downloadCompleteToolbarItem = new ToolbarItem
            {
                Icon = "downloaded_course_toolbaritem.png",
                Order = ToolbarItemOrder.Primary,
            };

            this.ToolbarItems.Clear();

            if (state == EnumHelper.CourseToolBarItemEnum.DownloadCourseToolbarItem)
            {
                this.ToolbarItems.Add(downloadCourseToolbarItem);
            }
            else if (state == EnumHelper.CourseToolBarItemEnum.DownloadCompleteToolbarItem)
            {
                this.ToolbarItems.Add(downloadCompleteToolbarItem);
            }
        }

        /// <summary>
        /// Returns false when the URL is empty, does not contain "_430", or cannot be parsed. Parse
        /// errors are logged and also give false.
        /// </summary>
        public bool IsVerticalVideo(string videoDownloadUrl)
        {
            var isVertical = false;

            try
            {
                if (!String.IsNullOrWhiteSpace(videoDownloadUrl) && videoDownloadUrl.Contains("_430"))
                {
                    // The pattern captures two numbers joined by "x" that come just before "_430".
                    // For example, "v_1080x1920_430.mp4" gives 1080 and 1920.
                    var regex = new Regex(@"(\d+)x(\d+)(?=_430)");
                    var match = regex.Match(videoDownloadUrl.ToLower());

                    // A successful match has three groups: the whole match and two captures. A
                    // failed match has fewer successful groups, so its empty values would be
                    // converted.
                    if (match != null && match.Groups?.Count >= 3)
                    {
                        var height = ConversionHelper.ConvertValue<double>(match.Groups[1].Value);
                        var width = ConversionHelper.ConvertValue<double>(match.Groups[2].Value);
                        // The result is true when the first number is smaller than the second. For
                        // example, 1080 and 1920 give true, and 1920 and 1080 give false.
                        isVertical = (height < width);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(@"Error on LessonsView.IsVerticalVideo() ", ex);
            }
            return isVertical;
        }
    }
}
