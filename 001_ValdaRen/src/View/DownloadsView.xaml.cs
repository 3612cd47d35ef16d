/*
 * Shows the user's downloaded courses. The constructor creates a DownloadsViewModel with this
 * view's Navigation and binds the view to it. Each OnAppearing asks the view model to reload the
 * downloaded courses, and OnViewDisappear is called once the view loses its parent. Tapping a row
 * only clears the selection, and TrackPageVisit sends a lesson page-view record to analytics.
 */
using System;
using ValdaRen.Helpers;
using ValdaRen.ViewModel;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.View
{
    public partial class DownloadsView : BaseContentView
    {
        DownloadsViewModel downloadsVM
        {
            get;
            set;
        }
        int CourseServerId;
        int CourseItemId;

        public DownloadsView()
        {
            InitializeComponent();
            downloadsVM = new DownloadsViewModel(Navigation);
            BindingContext = downloadsVM;
            // Resetting SelectedItem on every tap keeps the tapped row from staying highlighted.
            listView.ItemTapped += (sender, e) =>
               {
                   ((ListView)sender).SelectedItem = null;
               };
        }
        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            // Each call records exactly one visit with the given duration, which defaults to 0 ms,
            // and today's date formatted by PageAnalyticsCurrentDateFormat.
            AnalyticsTrackLogger.LogPageViewData(new System.Collections.Generic.Dictionary<string, object>
            {
                { StringConstants.CourseIdProperty, CourseServerId},
                {StringConstants.CourseItemIdProperty, CourseItemId },
                {StringConstants.NumOfVisit,1},
                { StringConstants.PageViewEventProperty,StringConstants.LessonPageViewEvent },
                { StringConstants.PageVisitTimeSpent,pageVisitDurationInMilliseconds },
                { StringConstants.PageVisitDateStamp,UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat)}
            });
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            //Check the ParentSet as null, on popping page using Back button android
            if (Parent == null)
            {
                downloadsVM.OnViewDisappear();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If loading fails, the exception goes to ExceptionHandler instead of escaping
            // OnAppearing.
            try
            {
                downloadsVM?.GetAllDownloadedCourses();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in DownloadsView.OnAppearing", ex);
            }
        }

    }
}
