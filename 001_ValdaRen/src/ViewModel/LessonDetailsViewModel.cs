/*
 * View model for a lesson's details page that drives its download button, opens the lesson's file,
 * marks the lesson completed and lays out the page grid for rotation. Commands and page hooks call
 * the client configuration manager with a listener method. The manager's reply later arrives in
 * DownloadLesson, OpenPdf or OpenSecondaryContent, which switch to the main thread and update the
 * bound properties. The lesson's isLocal value (Local, Downloading or Online) is saved back
 * through SetLessonDetails, and the manager's downloading cache is kept in step with it. The
 * constructor and OnViewAppear read both of these to rebuild the button state. OnViewDisappear and
 * OnViewAppear remove and re-add the download listener as the page hides and shows.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.Model.T;
using ValdaRen.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    class LessonDetailsViewModel : ActivityIndicatorBase, BaseViewModel
    {
        /// <summary>
        /// Raised only by ShowInlinePdfView, and only when a handler is attached. The args carry
        /// one local PDF path in Result.
        /// </summary>
        public event IsShowPdfListener IsShowPdf;
        /// <summary>
        /// Taken once from ClientAbstractionLayer's default client. Every download, open, persist
        /// and listener call in this class goes through it, except Download_clicked, which fetches
        /// the default client again into a local variable.
        /// </summary>
        private IClientConfigurationManager iClientConfigurationManager { get; set; }
        /// <summary>
        /// Set while GetVideoSecureToken is awaiting the manager, so a second call made in that
        /// time skips the request and returns whatever token the course already holds.
        /// </summary>
        bool secureTokenRequestSent = false;

        // For Course Video Lesson
        private Lesson lesson { get; set; }
        /// <summary>
        /// Menu items for the course's lessons. UpdateLessonCompletedStatus finds the item whose Id
        /// equals the lesson id and sets its completion. When this is null or empty, completion is
        /// never sent.
        /// </summary>
        ObservableCollection<MasterDetailMenuItem> courseLessons;
        /// <summary>
        /// Used by updateCourseCompletionPercentage only when selectedCourse is null, to find the
        /// matching course by ServerCourseId in the shared courses list.
        /// </summary>
        CourseItem selectedCourseItem;
        Course selectedCourse;

        /// <summary>
        /// Copied from lesson.CourseId and passed as the course id to the manager's DownloadLesson
        /// and OpenLesson calls.
        /// </summary>
        private int coursePvtId;

        //To handle UI rotation and window resize
        public double deviceWidth;
        /// <summary>
        /// Set by the page. setVerticalLayoutParams and setHorizontalLayoutParams use deviceWidth
        /// minus sidePaneWidth as the width of the media area. All three start at 0, so the layout
        /// call in the constructor works with width 0.
        /// </summary>
        public double deviceHeight;
        public double sidePaneWidth;

        #region Constructor
        /// <summary>
        /// The lesson parameter must not be null, because lesson.CourseId is read at once. The
        /// optional list, course and course item are needed only for completion tracking.
        /// </summary>
        public LessonDetailsViewModel(Lesson lesson, ObservableCollection<MasterDetailMenuItem> lessonItemsList = null, Course course = null, CourseItem courseItem = null)
        {
            IsDownloadingLoader = false;
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            this.lesson = lesson;
            courseLessons = lessonItemsList;
            coursePvtId = lesson.CourseId;
            selectedCourse = course;
            selectedCourseItem = courseItem;
            // Picks the button state from the saved isLocal. Local shows the downloaded icon and
            // disables the button, so the lesson cannot be downloaded twice.
            if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
            {
                _DownloadImgSource = "downloaded.png";
                IsEnabled = false;
            }
            else if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading))
            {
                // A saved Downloading state is trusted only if the manager still has a live
                // download for this id. In that case the page rejoins the download by registering
                // DownloadLesson for its reply.
                if (iClientConfigurationManager.IsLessonDownloading(lesson.Id))
                {
                    _DownloadImgSource = "downloading.gif";
                    IsEnabled = false;
                    IsLoading = true;
                    iClientConfigurationManager.RegisterDownloadListener(new ClientConstants.LessonDownloadListener(DownloadLesson));
                }
                else
                {
                    _DownloadImgSource = StringConstants.IsPhone ? "download.png" : "download.png";
                    IsEnabled = true;
                    // Otherwise the Downloading state has no download behind it. The lesson is
                    // saved as Online again, and any partly downloaded copy is deleted through
                    // DeleteDownloadedLesson.
                    lesson.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                    List<Lesson> lessons = new List<Lesson>();
                    lessons.Add(lesson);
                    iClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
                    DeleteDownloadedLesson(lesson);
                }
            }
            else
            {
                _DownloadImgSource = StringConstants.IsPhone ? "download.png" : "download.png";
                IsEnabled = true;
            }
            LessonName = lesson.Name;

            #region commands
            DownloadCommand = new Command(
               () => {
                   this.Download_clicked();
               });
            OpenPdfCommand = new Command(
               () => {
                   this.OpenPdf_clicked();
               });
            #endregion commands
            IsDataListEmpty = false;
            // Sets up the portrait grid at once. The page can switch to setHorizontalLayoutParams
            // on rotation.
            setVerticalLayoutParams();
        }

        /// <summary>
        /// Marks one lesson completed on the server and updates progress locally. Example: an item
        /// at 40 sends one CourseModule {id, "lesson", "completed"}. A reply whose first module
        /// status is "Success" and whose coursePercentage is 62.5 sets the item to 100 and the
        /// course to 62.5. Items already at 100 send nothing.
        /// </summary>
        public async Task UpdateLessonCompletedStatus(int lessonId)
        {
            if (courseLessons != null && courseLessons.Count > 0)
            {
                var courseItem = courseLessons.FirstOrDefault(p => p.Id == lessonId);
                if (courseItem.CompletionPercentage < 100)
                {
                    var courseModule = new CourseModule
                    {
                        id = lessonId,
                        type = "lesson",
                        status = "completed",
                    };
                    var modulesList = new ModulesList
                    {
                        courseModuleStatus = new List<CourseModule>()
                    };
                    modulesList.courseModuleStatus.Add(courseModule);

                    // Only the first entry of courseModuleResponseList is checked, because exactly
                    // one module is sent.
                    var updateModuleCompletionResponse = await iClientConfigurationManager.UpdateCourseModuleStatus(modulesList);
                    if (updateModuleCompletionResponse != null)
                    {
                        var courseModuleResponse = updateModuleCompletionResponse.courseResponse.courseModuleResponseList.FirstOrDefault();
                        if (courseModuleResponse != null && courseModuleResponse.status == "Success")
                        {
                            courseItem.CompletionPercentage = 100;
                        }
                        // The course percentage is taken from the server reply even when the
                        // module status is not "Success".
                        updateCourseCompletionPercentage(updateModuleCompletionResponse.coursePercentage);
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the course object the page was opened with. Failing that, it writes to the
        /// matching course in CoursesViewModel.CoursesData so the course list shows the new value.
        /// Any exception is passed to ExceptionHandler and not rethrown.
        /// </summary>
        public void updateCourseCompletionPercentage(double completionPercentage)
        {
            try
            {
                if (selectedCourse != null)
                {
                    selectedCourse.CompletionPercentage = completionPercentage;
                }
                else if (selectedCourseItem != null)
                {
                    var course = CoursesViewModelLocator.CoursesViewModel.CoursesData.Where(C => C.Id == selectedCourseItem.ServerCourseId).FirstOrDefault();
                    if (course != null)
                    {
                        course.CompletionPercentage = completionPercentage;
                    }
                }
            }
            catch(Exception exception)
            {
                ExceptionHandler.HandleException("Error in LessonsDetailsViewModel.updateCourseCompletionPercentage", exception);
            }
        }

        /// <summary>
        /// Returns the course's VideoLessonToken, or an empty string when the manager or the course
        /// is null or no token is set. A new token is requested only when
        /// UtilityHelper.IsValidCourseVideoLessonToken returns true for course.TokenValidTime and
        /// no request is already in progress.
        /// </summary>
        public async Task<string> GetVideoSecureToken(Course course)
        {
            string token = string.Empty;
            if (iClientConfigurationManager != null && course != null)
            {
                if (!secureTokenRequestSent && UtilityHelper.IsValidCourseVideoLessonToken(course.TokenValidTime))
                {
                    secureTokenRequestSent = true;
                    await iClientConfigurationManager.GetVideoLessonCourseToken(course);
                    secureTokenRequestSent = false;
                    token = course.VideoLessonToken;
                }
                // This runs whether or not a request was just made, so a token already stored on
                // the course is returned without a new request.
                if (course.VideoLessonToken != null)
                {
                    token = course.VideoLessonToken;
                }
            }

            return token;
        }

        /// <summary>
        /// Shows the loader and asks the manager to open the secondary content, with
        /// OpenSecondaryContent as the reply listener. A false return means no reply will come, so
        /// the loader is cleared, the listener is removed and an alert is shown at once.
        /// </summary>
        public async void openSecondaryContentFile(SecondaryContent secondaryContent)
        {
            ShowSecondaryContentActiveBarIndicator();
            if (!iClientConfigurationManager.OpenLesson(secondaryContent._id, secondaryContent.contentUrl, secondaryContent.lesson.Name, new ClientConstants.LessonPlayListener(OpenSecondaryContent)))
            {
                ResetSecondaryContentActiveBarIndicator();
                // A new delegate for the same method and target compares equal to the one passed
                // in, so this refers to the listener registered just above.
                iClientConfigurationManager.UnregisterLessonPlayerListener(new ClientConstants.LessonPlayListener(OpenSecondaryContent));
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResource.OpenFailed, AppResource.OpenFailedMsg, AppResource.OKTitle);
            }
        }

        #endregion

        #region properties
        string _LessonName;
        public string LessonName
        {
            get
            {
                return _LessonName;
            }
            set
            {
                _LessonName = value;
                RaisePropertyChanged("LessonName");
            }
        }

        public ICommand DownloadCommand { get; set; }

        string _DownloadImgSource;
        public string DownloadImgSource
        {
            get
            {
                return _DownloadImgSource;
            }
            set
            {
                _DownloadImgSource = value;
                RaisePropertyChanged("DownloadImgSource");
            }
        }

        /// <summary>
        /// The value always comes from StringConstants.IsPhone. The setter stores nothing and only
        /// tells bindings to read it again. PhoneView works the same way.
        /// </summary>
        public bool TabletView
        {
            get
            {
                return (!StringConstants.IsPhone);
            }
            set
            {
                RaisePropertyChanged("TabletView");
            }
        }

        public bool PhoneView
        {
            get
            {
                return StringConstants.IsPhone;
            }
            set
            {
                RaisePropertyChanged("PhoneView");
            }
        }

        /// <summary>
        /// Phones get 20 units of top and bottom padding. Other devices get a 50-unit left inset
        /// instead.
        /// </summary>
        public Thickness LeftMargin
        {
            get
            {
                if (StringConstants.IsPhone)
                    return new Thickness(0,20,0,20);
                else
                    return new Thickness(50,0,0,0);
            }
        }
        
        Thickness _leftTopMargin;
        public Thickness LeftTopMargin
        {
            get
            {
                return new Thickness(0,0,0,0);
            }
            set
            {
                _leftTopMargin = value;
            }
        }

        /// <summary>
        /// Loader for opening the lesson file, separate from IsLoading. OpenPdf_clicked turns it
        /// on. OpenPdf turns it off when the reply arrives, and turns it on again while an inline
        /// PDF is handed to the view on Android.
        /// </summary>
        bool _IsDownloadingLoader;
        public bool IsDownloadingLoader
        {
            get
            {
                return _IsDownloadingLoader;
            }
            set
            {
                _IsDownloadingLoader = value;
                RaisePropertyChanged("IsDownloadingLoader");
            }
        }
        public ICommand OpenPdfCommand { get; set; }
        #endregion

        #region methods
        /// <summary>
        /// Puts the view in the busy state. For a lesson that is not yet Local, it also saves the
        /// lesson as Downloading and adds it to the manager's downloading cache. This is the state
        /// the constructor and OnViewAppear later check with IsLessonDownloading.
        /// </summary>
        public void ShowActiveBarIndicator()
        {
            IsLoading = true;
            IsEnabled = false;
            if (lesson.isLocal != ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
            {
                DownloadImgSource = "downloading.gif";
                lesson.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Downloading);
                iClientConfigurationManager.AddToDownloadingCache(lesson.Id);
                List<Lesson> lessons = new List<Lesson>();
                lessons.Add(lesson);
                iClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
            }
        }

        /// <summary>
        /// Undoes ShowActiveBarIndicator. A lesson that is not Local goes back to Online and leaves
        /// the downloading cache. A Local lesson keeps its status, so a reset never removes a
        /// finished download.
        /// </summary>
        public void ResetActiveBarIndicator()
        {
            IsLoading = false;
            IsEnabled = true;
            if (lesson.isLocal != ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
            {
                DownloadImgSource = "download.png";
                lesson.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Online);
                iClientConfigurationManager.RemoveFromDownloadingCache(lesson.Id);
                List<Lesson> lessons = new List<Lesson>();
                lessons.Add(lesson);
                iClientConfigurationManager.SetLessonDetails(lessons, lesson.Id);
            }
        }

        /// <summary>
        /// Used only around secondary content, which changes just the spinner and not the download
        /// button or the lesson status.
        /// </summary>
        public void ShowSecondaryContentActiveBarIndicator()
        {
            IsLoading = true;
        }

        public void ResetSecondaryContentActiveBarIndicator()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Reply listener for a download started by Download_clicked or rejoined in the constructor
        /// or OnViewAppear. The work runs on the main thread because it changes bound properties
        /// and may show an alert.
        /// </summary>
        public void DownloadLesson(object sender, ViewerEventArgs viewerEventArgs)
        {
            Device.BeginInvokeOnMainThread(async () => {
                // An event for another lesson is ignored. DownloadLesson registers itself again
                // and leaves the state unchanged, so only a matching Id updates this view.
                if (viewerEventArgs.Id != lesson.Id)
                {
                    iClientConfigurationManager.RegisterDownloadListener(new ClientConstants.LessonDownloadListener(DownloadLesson));
                    return;
                }
                IsLoading = false;
                // A null LocalFilePath means the download failed. The event's StatusCode is cast
                // to ErrorHelper.StatusCodes to pick the message, and the button is enabled again
                // so the user can retry.
                if (viewerEventArgs.LocalFilePath == null)
                {
                    DownloadImgSource = "download.png";
                    IsEnabled = true;
                    await UtilityHelper.ShowErrorAlert(
                        AppResource.DownloadFailedTitle,
                        ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson, (ErrorHelper.StatusCodes)viewerEventArgs.StatusCode),
                        AppResource.OKTitle,
                        null
                        );
                }
                else
                {
                    // IsEnabled stays false on success, because a downloaded lesson shows a
                    // disabled button.
                    DownloadImgSource = "downloaded.png";
                }
            });
        }

        /// <summary>
        /// ShowActiveBarIndicator runs first, so the lesson is saved as Downloading before the
        /// request starts. A false return from the manager means the request was not started. The
        /// state is then rolled back, the listener removed and a data-fetch error shown.
        /// </summary>
        private async void Download_clicked()
        {
            ShowActiveBarIndicator();
            IClientConfigurationManager iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            if (!iClientConfigurationManager.DownloadLesson(lesson, coursePvtId, lesson.Title, new ClientConstants.LessonDownloadListener(DownloadLesson), null))
            {
                ResetActiveBarIndicator();
                iClientConfigurationManager.UnregisterDownloadListener(new ClientConstants.LessonDownloadListener(DownloadLesson));
                await UtilityHelper.ShowErrorAlert(
                    AppResource.DownloadFailedTitle,
                    ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson, ErrorHelper.StatusCodes.Data_Fetch_Error),
                    AppResource.OKTitle,
                    null
                    );
            }
        }

        // Listens for view_pdf API response for lessons
        public void OpenPdf(object sender, ViewerEventArgs viewerEventArgs)
        {
            // Reply listener for OpenPdf_clicked. It runs on the main thread and handles only the
            // reply for this lesson's id. For a lesson that is not Local, the Downloading state
            // set while opening is reset at the start.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsDownloadingLoader = false;
                if (viewerEventArgs.Id != lesson.Id)
                {
                    return;
                }
                if (lesson.isLocal != ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                {
                    ResetActiveBarIndicator();
                }
                string path = viewerEventArgs.LocalFilePath;
                if (path == null)
                {
                    DownloadImgSource = "download.png";
                    IsEnabled = true;
                    await UtilityHelper.ShowErrorAlert(
                        AppResource.OpenFailed,
                        ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.DownloadLesson, (ErrorHelper.StatusCodes)viewerEventArgs.StatusCode),
                        AppResource.OKTitle,
                        null
                        );
                }
                else
                {
                    // A file fetched only for viewing, with IsLocal false, leaves the lesson
                    // undownloaded, so the download button is offered again.
                    if (!viewerEventArgs.IsLocal)
                    {
                        IsEnabled = true;
                        DownloadImgSource = "download.png";
                    }
                    this.lesson.LocalPath = path;
                    // The extension is the text after the last dot. For "notes.v2.pdf" it is
                    // "pdf". With no dot, LastIndexOf gives -1, so the whole path is used.
                    string extension = path.Substring(path.LastIndexOf(".") + 1);
                    // On Android, PDFs are shown inside the page and other types in an outside
                    // viewer. On UWP every type goes to the outside viewer. On any other platform
                    // nothing is opened.
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            if (extension != null && UtilityHelper.GetFileTypeForLesson(extension) == EnumHelper.FileType.pdf)
                            {
                                IsDownloadingLoader = true;
                                ShowInlinePdfView(lesson.LocalPath, lesson.Id);
                            }
                            else
                            {
                                ShowDefaultView(lesson.LocalPath, viewerEventArgs.FileType, lesson.Id);
                            }
                            break;
                        case "UWP":
                            ShowDefaultView(lesson.LocalPath, viewerEventArgs.FileType, lesson.Id);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Sends the path to the page through IsShowPdf, then marks the lesson completed on a
        /// thread-pool task that is not awaited. Completion is sent only when a handler is
        /// attached.
        /// </summary>
        private void ShowInlinePdfView(string localPath, int lessonId)
        {
            if(IsShowPdf != null)
            {
                ViewEventArgs<string> viewEventArgs = new ViewEventArgs<string>();
                viewEventArgs.Status = EnumHelper.Status.Success;
                viewEventArgs.Result = new ObservableCollection<string>();
                viewEventArgs.Result.Add(localPath);
                IsShowPdf?.Invoke(this, viewEventArgs);
                Task.Run(async () =>
                {
                    await UpdateLessonCompletedStatus(lessonId);
                });
            }
        }

        /// <summary>
        /// Opens the file with the platform's IOpenUrl service. Completion is sent only when
        /// ViewFile returns true. False means no app could open the file, and the user is told so.
        /// </summary>
        private async void ShowDefaultView(string localPath, string fileType, int lessonId)
        {
            if (await DependencyService.Get<IOpenUrl>().ViewFile(localPath, fileType))
            {
                await UpdateLessonCompletedStatus(lessonId);
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResource.ErrorTitle, AppResource.NoAppToOpenFileMsg, AppResource.OKTitle);
            }
        }

        /// <summary>
        /// Reply listener for openSecondaryContentFile. IsLoading is cleared on the calling thread
        /// before the rest moves to the main thread.
        /// </summary>
        public void OpenSecondaryContent(object sender, ViewerEventArgs viewerEventArgs)
        {
            IsLoading = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                string path = viewerEventArgs.LocalFilePath;
                if (path == null)
                {
                    await UtilityHelper.ShowErrorAlert(
                        AppResource.DownloadFailedTitle,
                        AppResource.ServiceFailureError,
                        AppResource.OKTitle,
                        null
                        );
                }
                else
                {
                    // The downloaded file is saved as a Local secondary content record under this
                    // lesson's id. Its name is the last URL segment: "files/guide.pdf" gives
                    // "guide.pdf".
                    SecondaryContent secondaryContent = new SecondaryContent();
                    secondaryContent.localPath = path;
                    secondaryContent.isLocal = ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local);
                    secondaryContent.contentUrl = viewerEventArgs.ServerUrl;
                    secondaryContent.name = viewerEventArgs.ServerUrl.Substring(viewerEventArgs.ServerUrl.LastIndexOf("/") + 1);
                    secondaryContent._id = viewerEventArgs.Id;
                    List<SecondaryContent> secondaryContents = new List<SecondaryContent>();
                    secondaryContents.Add(secondaryContent);
                    iClientConfigurationManager.SetSecondaryContentDetails(secondaryContents, lesson.Id);
                    if (!await DependencyService.Get<IOpenUrl>().ViewFile(path, viewerEventArgs.FileType))
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResource.ErrorTitle, AppResource.NoAppToOpenFileMsg, AppResource.OKTitle);
                    }
                }
            });
        }

        /// <summary>
        /// Opens the lesson's content through the manager. A false return means no reply will come,
        /// so both loaders and the lesson state are rolled back and the listener removed.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        public async void OpenPdf_clicked()
        {
            try
            {
                // Any OpenPdf listener left from an earlier tap is removed before a new one is
                // registered, so a single reply does not run the handler twice.
                iClientConfigurationManager.UnregisterLessonPlayerListener(new ClientConstants.LessonPlayListener(OpenPdf));
                // Clears temporary files from earlier views before a new file is fetched.
                DependencyService.Get<IOpenUrl>().DeleteTempFiles();
                IsDownloadingLoader = true;
                // This also marks a lesson that is not local as Downloading while it is opened;
                // OpenPdf resets that state when the reply for this lesson arrives.
                ShowActiveBarIndicator();
                if (!await iClientConfigurationManager.OpenLesson(lesson.Id, lesson.LessonContentUrl, coursePvtId, lesson.Title, new ClientConstants.LessonPlayListener(OpenPdf)))
                {
                    IsDownloadingLoader = false;
                    ResetActiveBarIndicator();
                    iClientConfigurationManager.UnregisterLessonPlayerListener(new ClientConstants.LessonPlayListener(OpenPdf));
                }
            }
            catch(Exception exception)
            {
                ExceptionHandler.HandleException("Error in LessonDetailsViewModel.OpenPdf_clicked", exception);
            }
        }

        /// <summary>
        /// The download listener is removed while the page is hidden. OnViewAppear adds it back if
        /// the download is still running.
        /// </summary>
        public void OnViewDisappear()
        {
            iClientConfigurationManager.UnregisterDownloadListener(new ClientConstants.LessonDownloadListener(DownloadLesson));
        }

        public void OnViewAppear()
        {
            // A running download rejoins its listener. Otherwise the icon and button are rebuilt
            // from the saved isLocal, because the download may have finished while the page was
            // hidden.
            if (lesson != null)
            {
                if (iClientConfigurationManager.IsLessonDownloading(lesson.Id))
                {
                    iClientConfigurationManager.RegisterDownloadListener(new ClientConstants.LessonDownloadListener(DownloadLesson));
                }
                else
                {
                    if(lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
                    {
                        IsLoading = false;
                        IsEnabled = false;
                        DownloadImgSource = "downloaded.png";
                    }
                    else
                    {
                        IsLoading = false;
                        DownloadImgSource = StringConstants.IsPhone ? "download.png" : "download.png";
                        IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handler type for IsShowPdf. eventArgs.Result holds the local file path to show.
        /// </summary>
        public delegate void IsShowPdfListener(object sender, ViewEventArgs<string> eventArgs);

        /*********************
         * Method which configures LessonDetails View as per device and rotation
         * ******************/
        #region To handle UI rotation
        public int FrameViewRow
        {
            get
            {
                return _frameViewRow;
            }
            set
            {
                _frameViewRow = value;
                RaisePropertyChanged("FrameViewRow");
            }
        }

        /// <summary>
        /// The bound grid rows and heights below are set as one group by setVerticalLayoutParams
        /// and setHorizontalLayoutParams, which swap the rows used by the web view and the frame.
        /// </summary>
        public int WebviewRow
        {
            get
            {
                return _webViewRow;
            }

            set
            {
                _webViewRow = value;
                RaisePropertyChanged("WebviewRow");
            }
        }

        public int WebviewRowSpan
        {
            get
            {
                return _webviewRowSpan;
            }
            set
            {
                _webviewRowSpan = value;
                RaisePropertyChanged("WebviewRowSpan");
            }
        }

        public GridLength HeightRow00
        {
            get
            {
                return _heightRow00;
            }
            set
            {
                _heightRow00 = value;
                RaisePropertyChanged("HeightRow00");
            }
        }
        public GridLength HeightRow01
        {
            get
            {
                return _heightRow01;
            }
            set
            {
                _heightRow01 = value;
                RaisePropertyChanged("HeightRow01");
            }
        }

        public GridLength HeightRow02
        {
            get
            {
                return _heightRow02;
            }
            set
            {
                _heightRow02 = value;
                RaisePropertyChanged("HeightRow02");
            }
        }

        public GridLength HeightRow03
        {
            get
            {
                return _heightRow03;
            }
            set
            {
                _heightRow03 = value;
                RaisePropertyChanged("HeightRow03");
            }
        }

        //To handle UI rotation
        private int _frameViewRow;
        private int _webViewRow;
        private int _webviewRowSpan;
        private GridLength _heightRow00;
        private GridLength _heightRow01;
        private GridLength _heightRow02;
        private GridLength _heightRow03;

        /*
         * Sets the grid view with 2 rows for vertical view
         * */
        public void setVerticalLayoutParams()
        {
            // In portrait, the web view is in row 0 and the frame in row 1, which fills the rest.
            // With a lesson, row 0 gets a fixed height from the media width (deviceWidth minus
            // sidePaneWidth) and the player's width and height segments. Without one, rows 0 and 1
            // split 4:1, so row 0 gets four fifths.
            if (lesson != null)
            {
                var height = UtilityHelper.CalculateHeightAsPerAspectRatio((deviceWidth - sidePaneWidth), StringConstants.AzureMediaPlayerWidthSegment, StringConstants.AzureMediaPlayerHeightSegment);
                HeightRow00 = new GridLength(height);
            }
            else
            {
                //CourseDetailsPage
                HeightRow00 = new GridLength(4, GridUnitType.Star);
            }
            HeightRow01 = new GridLength(1, GridUnitType.Star);
            WebviewRowSpan = 1;
            WebviewRow = 0;
            FrameViewRow = 1;
        }

        /*
         * Sets the grid view with 2 rows for horizontal view
         * */
        public void setHorizontalLayoutParams()
        {
            // In landscape, the frame moves to a fixed 80-unit row 0 and the web view to row 1.
            // Row 1 uses the same aspect-ratio height with a lesson, or 3* without one.
            if (lesson != null)
            {
                var height = UtilityHelper.CalculateHeightAsPerAspectRatio((deviceWidth - sidePaneWidth), StringConstants.AzureMediaPlayerWidthSegment, StringConstants.AzureMediaPlayerHeightSegment);
                HeightRow01 = new GridLength(height);
            }
            else
            {
                //CourseDetailsPage
                HeightRow01 = new GridLength(3, GridUnitType.Star);
            }
            HeightRow00 = new GridLength(80);
            WebviewRow = 1;
            WebviewRowSpan = 1;
            FrameViewRow = 0;
        }
        #endregion

        #region offine lesson delete
        /// <summary>
        /// Asks the manager to remove the lesson's downloaded copy. The constructor calls it when a
        /// saved Downloading state has no live download. The delete callback is moved to the main
        /// thread, and no status changes the view model.
        /// </summary>
        public void DeleteDownloadedLesson(Lesson lesson)
        {
            iClientConfigurationManager.DeleteDownloadedLesson(lesson, new ClientConstants.LessonDeleteListener((sender, eventArgs) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (eventArgs.Status)
                    {
                        default:
                            break;
                    }
                });
            }));
        }
        #endregion

        #endregion
    }
}
