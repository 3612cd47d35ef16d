/*
 * Shows a lesson's PDF from a local file path and reports page-view analytics for the lesson's
 * course. The constructor keeps only the course server id, then sets the title and viewer source.
 * On appearing, the page registers itself as its own track-event listener, so TrackPageVisit sends
 * that id with the visit duration to the analytics logger. On disappearing, temporary files are
 * deleted through the platform's IOpenUrl service.
 */
using System.Collections.Generic;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LessonPDFViewer : BaseContentView, ITrackEventListener
    {
        #region Private Fields  
        /// <summary>  
        /// Course Server ID.  
        /// </summary>  
        private int CourseServerId;
        #endregion

        #region Constructor  
        public LessonPDFViewer(Lesson lesson, string pdfFilePath)
        {
            InitializeComponent();
            // Only the id is kept from the lesson, because TrackPageVisit needs nothing else.
            CourseServerId = lesson.ServerCourseId;
            Title = lesson.Title;
            pdfViewer.Source = pdfFilePath;
        }
        #endregion

        protected override void OnAppearing()
        {
            SetTrackEventListener(this);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The service is looked up again on every disappearance rather than cached.
            DependencyService.Get<IOpenUrl>().DeleteTempFiles();
        }

        #region ITrackEventListener implementation
        /// <summary>
        /// Logs the page visit data for the course.
        /// </summary>
        /// <param name="pageVisitDurationInMilliseconds">Page visit duration in milliseconds.</param>
        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            // Item id and visit count are always 0 here; a call without an argument logs a
            // duration of 0 ms.
            var properties = new Dictionary<string, object>
                {
                    { StringConstants.CourseIdProperty, CourseServerId },
                    { StringConstants.CourseItemIdProperty, 0 },
                    { StringConstants.NumOfVisit, 0 },
                    { StringConstants.PageViewEventProperty, StringConstants.CoursePageViewEvent },
                    { StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds },
                    { StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat) }
                };
            AnalyticsTrackLogger.LogPageViewData(properties);
        }
        #endregion
    }
}
