/*
 * Shows one course item's lesson in this view: a video played by an HTML player page in a custom
 * webview, a document opened through a PDF button, or an external link shown in a web view. The
 * parameterized constructor merges the CourseItem's data into the Lesson, makes a
 * LessonDetailsViewModel the binding context and picks a layout from the lesson's file type. For
 * video, setWebViewSource gives the webview the player page, play URL, MIME type, token and
 * callbacks. The host calls OnViewAppearing and then OnViewDisAppearing so page-visit analytics
 * get a start time before a duration is measured.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.ViewModel;
using ValdaRen.View.ContentViews;
using ValdaRen.Model;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LessonDetailsView : ContentView
    {
        #region properties
        /// <summary>
        /// Base height for the document button, which gets height + 20 = 220 in setWebViewSource;
        /// OnSizeAllocated's parameter of the same name hides this field inside that method.
        /// </summary>
        double height = 200;
        HtmlWebViewSource htmlSource;
        LessonDetailsViewModel lessonDetailsViewModel;
        Lesson lesson;
        Course selectedCourse;
        CourseItem selectedCourseItem;
        /// <summary>
        /// Taken from combineData.Id when the constructor gets no lesson but a course item with
        /// lesson data.
        /// </summary>
        int CurrentServerCourseItemId;

        /// <summary>
        /// Set by OnViewAppearing and read by OnViewDisAppearing to work out how long the view was
        /// shown.
        /// </summary>
        DateTime pageVisitStartTime;
        /// <summary>
        /// Course id sent with every page-view event; it stays null unless the constructor was
        /// given a course item with lesson data and no lesson.
        /// </summary>
        private object courseId;
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless form: nothing is bound, so the content layout is hidden.
        /// </summary>
        public LessonDetailsView()
        {
            InitializeComponent();
            this.parentLayout.IsVisible = false;
        }

        /// <summary>
        /// Builds the view from a course item and/or a lesson. Whenever a lesson ends up set,
        /// combineData must not be null, because its Title, ThumbUrl, ServerCourseId and Id are
        /// copied onto the lesson. autoPlay is passed on to the video webview.
        /// </summary>
        public LessonDetailsView(CourseItem combineData = null, Lesson lesson = null, ObservableCollection<MasterDetailMenuItem> lessonItemsList = null, Course course = null, bool autoPlay = true)
        {
            InitializeComponent();
            parentLayout.IsVisible = true;
            Lesson lessonData = lesson;

            // Without an explicit lesson, the lesson comes from the course item. An item with no
            // lesson data hides the whole layout and leaves the view model unset.
            if (lesson == null)
            {
                if (combineData != null && combineData.LessonData != null)
                {
                    CurrentServerCourseItemId = combineData.Id;
                    courseId = combineData.ServerCourseId;

                    // Lesson items copy the item's Id, CourseId and ThumbUrl onto the shared
                    // LessonData object, so it changes in place rather than as a copy.
                    if (combineData.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))
                    {
                        lessonData = combineData.LessonData;
                        lessonData.Id = combineData.Id;
                        lessonData.CourseId = combineData.CourseId;
                        lessonData.ThumbUrl = combineData.ThumbUrl;
                    }
                    else if(combineData.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Quiz))
                    {
                        combineData.QuizData.Id = combineData.Id;
                        if(lessonData != null) lessonData.CourseId = combineData.CourseId;
                    }
                }
                else
                {
                    parentLayout.IsVisible = false;
                }
            }

            // Only a lesson gets a view model, title, content area and PDF handler; a quiz item or
            // empty item skips all of it.
            if (lessonData != null)
            {
                this.lesson = lessonData;
                this.lesson.Title = combineData.Title;
                this.lesson.ThumbUrl = combineData.ThumbUrl;
                this.lesson.ServerCourseId = combineData.ServerCourseId;
                this.lesson.Id = combineData.Id;

                this.selectedCourse = course;
                this.selectedCourseItem = combineData;

                // The view model gets the lesson, the menu list, the course and the item; its
                // TabletView flag and layout parameters control the tap handler, the webview
                // sizing and full screen below.
                lessonDetailsViewModel = new LessonDetailsViewModel(this.lesson, lessonItemsList, this.selectedCourse, combineData);
                this.BindingContext = lessonDetailsViewModel;

                // The view model raises IsShowPdf with the document URL; ShowPdfView opens the
                // viewer for it.
                lessonDetailsViewModel.IsShowPdf += ShowPdfView;

                // setLayout must run after this.lesson is final, since it shows the title copied
                // from combineData.
                setLayout(this.lesson);

                //if lesson file  type is externallink
                if (!string.IsNullOrEmpty(this.lesson.FileType) && this.lesson.FileType == StringConstants.ExternalLink)
                {
                    // An external link hides the download area, the video StackLayout and the PDF
                    // button, and loads the link URL into ExternalWebView.
                    this.DownloadSectionStack.IsVisible = false;
                    this.ExternalWebViewStackLayout.IsVisible = true;
                    this.ExternalWebView.Source = this.lesson.LessonContentUrl;
                    this.StackLayout.IsVisible = false;
                    this.pdfBtn.IsVisible = false;

                    // updating lesson status to complete
                    Task.Run(() =>
                    {
                        lessonDetailsViewModel.UpdateLessonCompletedStatus(this.lesson.Id);
                    });
                }
                else
                {
                    this.DownloadSectionStack.IsVisible = true;
                    this.ExternalWebViewStackLayout.IsVisible = false;
                    // Any other file type goes to setWebViewSource, which picks a document button
                    // or the video player from the extension.
                    setWebViewSource(this.lesson, autoPlay);
                }

            }
            // The discussion tap reads this.lesson and lessonDetailsViewModel only when a lesson
            // is set; items without a lesson open the forum as a full page.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => {
                if (this.lesson != null)
                {
                    // The extension is what follows the last '.', so "intro.mp4" gives "mp4". A
                    // name with no '.' yields the whole name, because LastIndexOf returns -1 and
                    // the Substring starts at 0. A format that checkFileFormat does not accept is
                    // treated as video, and playback is paused before the forum opens.
                    var completeFileName = UtilityHelper.GetFilename(this.lesson.LessonContentUrl);
                    var fileFormat = completeFileName.Substring(completeFileName.LastIndexOf(".") + 1);
                    if (!checkFileFormat(fileFormat))
                    {
                        DependencyService.Get<IOpenUrl>().PauseVideo();
                    }
                }

                // Tablets show the forum as a popup over this view; any other case, including no
                // view model, pushes ForumsView as a page.
                if (lessonDetailsViewModel != null && lessonDetailsViewModel.TabletView)
                {
                    this.Navigation.PushPopupAsync(new ForumTabletPopup(combineData));
                }
                else
                {
                    this.Navigation.PushAsync(new ForumsView(combineData,null));
                }
            };
            CommentImage.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Gives the webview a new video token from the course; a null course changes nothing.
        /// </summary>
        public void refreshCourseVideoToken(Course course)
        {
            if (course != null)
            {
                webview.secureToken = course.VideoLessonToken;
            }
        }

        /// <summary>
        /// Takes the first URL from the event result, so an empty result throws at ElementAt(0).
        /// The download loader is cleared only after the push of the PDF viewer has finished.
        /// </summary>
        async void ShowPdfView(object sender, ViewEventArgs<string> eventArgs)
        {
            string lessonPdfUrl = eventArgs.Result.ElementAt(0);
            await Navigation.PushAsync(new LessonPDFViewer(lesson, lessonPdfUrl));
            lessonDetailsViewModel.IsDownloadingLoader = false;
        }
        #endregion

        #region method
        /// <summary>
        /// Records the start time and logs a visit with duration 0, which TrackPageVisit counts as
        /// one visit.
        /// </summary>
        internal void OnViewAppearing()
        {
            this.pageVisitStartTime = DateTime.UtcNow;
            this.TrackPageVisit();
        }

        /// <summary>
        /// Logs the time since OnViewAppearing; for example, 4.5 s later this sends 4500 ms with a
        /// visit count of 0. Without a prior OnViewAppearing, the start time is DateTime's default
        /// and the duration is huge.
        /// </summary>
        internal void OnViewDisAppearing()
        {
            double pageVisitDurationInMilliseconds = DateTime.UtcNow.Subtract(this.pageVisitStartTime).TotalMilliseconds;
            this.TrackPageVisit(pageVisitDurationInMilliseconds);
        }

        /// <summary>
        /// Builds one analytics record and passes it to AnalyticsTrackLogger. A duration of 0 marks
        /// an arrival (visit count 1); any other value reports time spent (visit count 0). The
        /// course item id is always sent as 0, and the course id may be null.
        /// </summary>
        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            Dictionary<string, object> dictPageViewData = new Dictionary<string, object>();
            dictPageViewData.Add(StringConstants.CourseIdProperty, courseId);
            dictPageViewData.Add(StringConstants.CourseItemIdProperty, 0);
            if (pageVisitDurationInMilliseconds == 0)
            {
                dictPageViewData.Add(StringConstants.NumOfVisit, 1);
            }
            else
            {
                dictPageViewData.Add(StringConstants.NumOfVisit, 0);
            }
            dictPageViewData.Add(StringConstants.PageViewEventProperty, StringConstants.CoursePageViewEvent);
            dictPageViewData.Add(StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds); // Time Spent On a Page
            dictPageViewData.Add(StringConstants.PageVisitDateStamp, (UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat))); // On Which Day Page is Accessed

            AnalyticsTrackLogger.LogPageViewData(dictPageViewData);
        }

        private void setLayout(Lesson lesson)
        {
            lessonNameLabel.Text = lesson.Title;
        }

        /// <summary>
        /// Chooses between the document button and the video player from the content URL's
        /// extension. For video it also sets the player page, play URL, MIME type, protection,
        /// poster, token and the three callbacks the webview invokes.
        /// </summary>
        private void setWebViewSource(Lesson lesson, bool autoFlag)
        {
            htmlSource = new HtmlWebViewSource();

            string fileUrl = lesson.LessonContentUrl;
            string completeFileName = UtilityHelper.GetFilename(fileUrl);
            var fileFormat = completeFileName.Substring(completeFileName.LastIndexOf(".") + 1);

            webview.lessonID = lesson.Id;

            // A document format hides the webview and turns off autoplay so nothing plays behind
            // the PDF button. The button is sized from the height field.
            if (checkFileFormat(fileFormat))
            {
                this.webview.IsVisible = false;
                webview.AutoPlay = false;
                pdfBtn.HeightRequest = height + 20;
            }
            else
            {
                this.pdfBtn.IsVisible = false;
                StackLayout.IsVisible = true;
                this.webview.IsVisible = true;

                // Both branches set the same 100% size, so the player fills the webview on tablet
                // and phone alike.
                if (lessonDetailsViewModel != null && lessonDetailsViewModel.TabletView)
                {
                    webview.heightOfVideo = "100%";
                    webview.widthOfVideo = "100%";
                }
                else
                {
                    webview.heightOfVideo = "100%";
                    webview.widthOfVideo = "100%";
                }
                // The player page starts with a poster image. Its script function ampSetPlayerSrc
                // swaps the poster for the media player, adds protection info only when a token is
                // given, seeks once to the saved progress on the first play, and reports pause,
                // ended and error (with current seconds) through invokeCSharpAction. An error or a
                // failed setup shows the retry block, and Retry sends "replay". The placeholders
                // are filled with Replace rather than string.Format because the CSS and script
                // braces would make string.Format throw.
                string altHtmlString = @"
<html>
<head>
    <meta charset=""utf-8"">
    <meta name=""viewport"" id=""viewport"" content=""width=device-width,initial-scale=1.0"" />
    <link href=""https://amp.azure.net/libs/amp/latest/skins/amp-default/azuremediaplayer.min.css"" rel=""stylesheet"">
    <script src=""https://amp.azure.net/libs/amp/latest/azuremediaplayer.min.js""></script>
    <script src=""file:///android_asset/amp-appInsights.js"" type=""text/javascript""></script>
    <script src=""file:///android_asset/jquery-2.1.4.min.js"" type=""text/javascript""></script>
    <script src=""file:///android_asset/AMPPlayer.js"" type=""text/javascript""></script> 
    <script src=""ms-appx-web:///Assets/AMPPlayer.js"" type=""text/javascript""></script>
    <script src=""ms-appx-web:///Assets/amp-appInsights.js"" type=""text/javascript""></script>
    <script src=""ms-appx-web:///Assets/jquery-2.1.4.min.js"" type=""text/javascript""></script>
    <!-- Add a wrapper div to get video to occupy full window and not leave a margin -->
    <style type=""text/css"">
        html, body {
            height: 100%;
            width:  100%;
            margin: 0;
        }
        # wrapper {
            min-height: 100%;
            min-width:  100%; 
        }        
        #RetryBtn {            
            height: 35px;  
            font-size: 14px;
            font-weight: 400;
            border-radius: 4px;
            background-color: #FFB900;
            box-shadow: 0 2px 4px 0 0;        
            color: white;
            border:none;
        }  
        #errorblockMessage {            
            vertical-align:middle;
            text-align: center;
        }       
        #errorblock{
            vertical-align:middle;
            text-align: center;
        }
    </style>

</head>
<body style=""background-color:#000000"">
<div style=""display:block"">
    <div id=""posterblock"" style=""visibility:visible;padding:0px;"">  
       <img id=""posterblock"" src=""file:///android_asset/Fallback_Image.png"" style=""width: 100%;"">
    </div> 
    <div id=""playerblock"" style=""visibility:hidden;"">  
       <video id=""azuremediaplayer"" class=""azuremediaplayer amp-default-skin amp-big-play-centered"" tabindex=""0"" style=""background-color:black""></video>
    </div>
    <div id=""rinplyblock"" style = ""text-align:center;color:#FFFFFF;margin-top:50px;visibility:hidden;"">
       <p>""{0}""</p>
    </div>
    <div id=""errorblock"" style=""visibility:hidden;color:#FFFFFF;background-color:#A9A9A9; width:100%"">      
      <div id=""errorblockMessage"" style =""text-align:center;"">
		<div style=""display:inline-block;"">
                <p style=""float:left;margin-left:20px;margin-top:40px;font-size:70px;font-weight:500;"">:(</p>
				<p style =""text-align:center;margin-top:40px;margin-left:45px;padding-left:30px;"">
                    <span style=""font-weight:400;"">{1}</span>
                    <br/>{2}<br/>{3}</p><br>
				<button id=""RetryBtn"" style=""white-space:nowrap"" onclick=""replay()"">{4}</button>    
        </div>
      </div>
    </div>
    <script> 
       
        function ampSetPlayerSrc(playURL,typeOfVideo,height,poster,protectionType,token,videoProgress) { 

            var elem00 = document.getElementById(""posterblock"");
            elem00.style.visibility = ""hidden"";
            elem00.style.display = ""none""; 
            var elem01 = document.getElementById(""playerblock"");
            elem01.style.visibility = ""visible"";
            elem01.style.display = ""inline""; 
            var elem02 = document.getElementById(""rinplyblock"");
            elem02.style.visibility = ""hidden""; 
            elem02.style.display = ""none"";   
            var elem03 = document.getElementById(""errorblock"");
            elem03.style.visibility = ""hidden"";
            elem03.style.display = ""none"";
        try {
            var myPlayer = globalAMPPlayer.getInstance(height,poster);   
            if(typeof globalAppInsights != 'undefined')
            {
                globalAppInsights.init(videoProgress);
            }         
            if (myPlayer) { 
                if (token) {   
                    myPlayer.src([{ src: playURL, 
                                type: typeOfVideo,
                                protectionInfo: [{
                                    type: protectionType,
		                            authenticationToken: token
		                        }]
                            },]);
                } else {
                    myPlayer.src([{ src: playURL, type: typeOfVideo }]);                
                }                
                myPlayer.addEventListener(amp.eventName.play, startTime);

                function startTime(){
                myPlayer.currentTime(parseInt(videoProgress));
                myPlayer.removeEventListener(amp.eventName.play, startTime);
                }

                myPlayer.addEventListener(amp.eventName.pause, _ampEventHandler);
                myPlayer.addEventListener(amp.eventName.ended, _ampEventHandler);    
                myPlayer.addEventListener(amp.eventName.error, _ampEventHandler);                  
            }
            }
            catch{
                showErrorBlock();
            }
        }

        function replayAMPVideo(playURL,typeOfVideo,height,poster,protectionType,token,videoProgress) { 
            var myPlayer = globalAMPPlayer.getInstance("""","""");                
            myPlayer.dispose();   
            document.getElementById(""playerblock"").style.visibility = ""hidden"";
            document.getElementById(""playerblock"").style.display = ""none""; 
            document.getElementById(""playerblock"").innerHTML = """";
            document.getElementById(""playerblock"").innerHTML += gettextchild.getvideochild();
            ampSetPlayerSrc(playURL,typeOfVideo,height,poster,protectionType,token,videoProgress);        
        }        

        function _ampEventHandler(evt) { 
            var myPlayer = globalAMPPlayer.getInstance("""","""");        
            var videoProgressDuration = Math.round(myPlayer.currentTime());

             if (""pause"" == evt.type) {
                   invokeCSharpAction(evt.type, videoProgressDuration);
             }
             if (""ended"" == evt.type) {
                   invokeCSharpAction(evt.type, videoProgressDuration);
             }
             if (amp.eventName.error == evt.type) {                   
                   showErrorBlock();
                   invokeCSharpAction(evt.type, videoProgressDuration);
             }
        }       
        function pausePlayer() {
            var myPlayer = globalAMPPlayer.getInstance("""","""");
            myPlayer.pause();
        }
        function replay() {
            invokeCSharpAction(""replay"");
        }
        function Dispose() {     
            var myPlayer = globalAMPPlayer.getInstance("""","""");                
            myPlayer.dispose();
            document.getElementById(""playerblock"").style.visibility = ""hidden"";
            document.getElementById(""playerblock"").style.display = ""none"";    
            document.getElementById(""playerblock"").innerHTML += """";
            document.getElementById(""playerblock"").innerHTML += gettextchild.getvideochild();
        }
        function showRinBlock() {
            var elem00 = document.getElementById(""posterblock"");
            elem00.style.visibility = ""hidden"";
            elem00.style.display = ""none""; 
            document.getElementById(""playerblock"").innerHTML += """";
            var elem01 = document.getElementById(""playerblock"");
            elem01.style.visibility = ""hidden"";
            elem01.style.display = ""none"";  
            var elem02 = document.getElementById(""rinplyblock"");
            elem02.style.visibility = ""visible"";
            elem02.style.display = ""inline"";    
            var elem03 = document.getElementById(""errorblock"");
            elem03.style.visibility = ""hidden"";
            elem03.style.display = ""none"";           
        }
        function showErrorBlock() {
            var elem00 = document.getElementById(""posterblock"");
            elem00.style.visibility = ""hidden"";
            elem00.style.display = ""none""; 
            document.getElementById(""playerblock"").innerHTML = """";            
            var elem01 = document.getElementById(""playerblock"");
            elem01.style.visibility = ""hidden"";
            elem01.style.display = ""none"";  
            var elem02 = document.getElementById(""rinplyblock"");
            elem02.style.visibility = ""hidden"";
            elem02.style.display = ""none"";
            var elem03 = document.getElementById(""errorblock"");
            elem03.style.visibility = ""visible"";
            elem03.style.display = ""inline-block""; 
        }        
    </script>

</body>
</html>".Replace("{0}", LocResources.AppResource.VideoQuizError)
            .Replace("{1}", LocResources.AppResource.Oops)
            .Replace("{2}", LocResources.AppResource.VideoLoadingError)
            .Replace("{3}", LocResources.AppResource.VideoNetworkError)
            .Replace("{4}", LocResources.AppResource.RetryBtnString);
            // Handing the page to the platform video manager may fail. The failure is only logged,
            // so the webview below still gets its source.
            try
            {
                DependencyService.Get<IOpenUrl>().InitiateVideoViewMgr(altHtmlString);
            }
            catch (Exception excp)
            {
                ExceptionHandler.HandleException("Error on LessonDetailsView.setWebViewSource ", excp);
            }

            webview.Source = altHtmlString;
            webview.AutoPlay = autoFlag;
            webview.protectionType = StringConstants.VideoLessonProtectionType;
            webview.posterUri = lesson.ThumbUrl;

            // A downloaded lesson plays from its LocalPath turned into a file URI, and the
            // extension is taken again from that URI. The typeOfVideo choice below therefore uses
            // the local path.
            if (lesson.isLocal == ConversionHelper.ConvertValue<int>(EnumHelper.LessonStatus.Local))
            {
                Uri localFileUrl = new Uri(lesson.LocalPath);
                fileUrl = localFileUrl.AbsoluteUri;
                fileFormat = fileUrl.Substring(fileUrl.LastIndexOf(".") + 1);
                webview.playURL = localFileUrl.AbsoluteUri;
            }
            else
            {
                webview.playURL = fileUrl;
            }

            // DASH content is found by a marker anywhere in the URL and gets the DASH manifest
            // type. Otherwise the extension becomes the MIME subtype, so "mp4" gives "video/mp4",
            // while mkv and mov are both declared as "video/webm".
            if (fileUrl.IndexOf(StringConstants.mpegDashFileFormat) > -1)
            {
                webview.typeOfVideo = "application/dash+xml";
            }
            else
            {
                if (fileFormat == "mkv" || fileFormat == "mov")
                {
                    fileFormat = "webm";
                }

                webview.typeOfVideo = "video/" + fileFormat;
            }

            if (selectedCourse != null)
            {
                webview.secureToken = selectedCourse.VideoLessonToken;
            }

            // String messages from the player go to TrackVideoAnalytics, which acts only on the
            // full-screen enter and exit messages.
            webview.RegisterAction((data) => TrackVideoAnalytics(data, lesson.Name));
            // Any video-completion callback marks the lesson complete through the view model; its
            // argument is ignored.
            webview.RegisterVideoAction(_ =>
            {
                lessonDetailsViewModel.UpdateLessonCompletedStatus(lesson.Id);
            });

            // When the player asks for a new token, the view model fetches one for the selected
            // course and stores it on the webview.
            webview.RegisterVideoSecureTokenAction(async () =>
            {
                webview.secureToken = await lessonDetailsViewModel.GetVideoSecureToken(selectedCourse);
            });
        }
        }

        /// <summary>
        /// Pops the current page off the navigation stack; both arguments are ignored.
        /// </summary>
        private void onTap(Xamarin.Forms.View arg1, object arg2)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Only the enter and exit full-screen messages have an effect; any other value passes
        /// through with no action.
        /// </summary>
        void TrackVideoAnalytics(string data, string lessonName)
        {
            if (data == StringConstants.VideoFullScreen)
            {
                GoFullScreen(true);
            }
            if (data == StringConstants.VideoExitFullScreen)
            {
                GoFullScreen(false);
            }
        }

        /// <summary>
        /// Matches the extension against EnumHelper.FileType member names with Enum.IsDefined,
        /// which is case-sensitive, so "PDF" matches only if a member is spelled that way. An empty
        /// string is never defined.
        /// </summary>
        private Boolean checkFileFormat(string fileType)
        {
            if (Enum.IsDefined(typeof(EnumHelper.FileType), fileType))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Passes the new size to the view model. A width different from the main page's width
        /// picks the horizontal layout parameters; an equal width picks the vertical ones.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (lessonDetailsViewModel != null)
            {
                lessonDetailsViewModel.deviceWidth = width;
                lessonDetailsViewModel.deviceHeight = height;
                if (width != Application.Current.MainPage.Width)
                {
                    lessonDetailsViewModel.setHorizontalLayoutParams();
                }
                else
                {
                    lessonDetailsViewModel.setVerticalLayoutParams();
                }
            }
        }

        /// <summary>
        /// Works on tablets only; phones keep their layout. Full screen hides TopLayout and
        /// stretches StackLayout over row 0 span 4 and column 0 span 3. Leaving it puts StackLayout
        /// back at row 1 span 2 and column 1 span 2. Padding is reset to LeftTopMargin in both
        /// directions.
        /// </summary>
        void GoFullScreen(bool isFullScreen)
        {
            if (lessonDetailsViewModel.TabletView)
            {
                TopLayout.IsVisible = !isFullScreen;

                Grid.SetRow(StackLayout, isFullScreen ? 0 : 1);
                Grid.SetRowSpan(StackLayout, isFullScreen ? 4 : 2);
                Grid.SetColumn(StackLayout, isFullScreen ? 0 : 1);
                Grid.SetColumnSpan(StackLayout, isFullScreen ? 3 : 2);
                StackLayout.Padding = lessonDetailsViewModel.LeftTopMargin;
            }
        }
        #endregion
    }
}
