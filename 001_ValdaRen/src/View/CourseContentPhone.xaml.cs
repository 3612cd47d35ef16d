/*
 * A phone page for one course: it replaces the first child of its XAML layout with a lesson
 * details view, built from the course and its lessons converted into menu items. On phones it
 * hides the navigation bar in landscape and shows it in portrait. It registers itself as the track
 * event listener when it appears, and its TrackPageVisit logs a course page-view event keyed by
 * the stored server course id.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CourseContentPhone : BaseContentView, ITrackEventListener
	{
        /// <summary>
        /// Stored from the course item but not read anywhere in this class.
        /// </summary>
        private int courseItemId;
        private int courseServerId;

        public CourseContentPhone (CourseItem courseItem, ObservableCollection<CourseItem> lessonsData)
		{
			InitializeComponent ();
            Title = courseItem.Title;
            this.courseItemId = courseItem.Id;
            this.courseServerId = courseItem.ServerCourseId;

            // Throws if the XAML layout has no children, so the layout must define at least one
            // placeholder.
            CourseContentLayout.Children.RemoveAt(0);
            var menuItems = ConvertToMasterDetailMenuItmes(lessonsData);

            CourseContentLayout.Children.Add(new LessonDetailsView(courseItem, null, menuItems));

        }

        private ObservableCollection<MasterDetailMenuItem> ConvertToMasterDetailMenuItmes(ObservableCollection<CourseItem> lessonsData)
        {
            var menuItems = new ObservableCollection<MasterDetailMenuItem>();

            // ToList iterates over a copy, so the loop does not run over lessonsData itself while
            // building the menu.
            foreach (var lesson in lessonsData.ToList())
                menuItems.Add(new MasterDetailMenuItem { Id = lesson.Id, CourseMenuItem = lesson, CompletionPercentage = lesson.CompletionPercentage, Title = lesson.Title, ItemType = lesson.ItemType, TargetType = typeof(LessonDetailsView) });

            return menuItems;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A square size counts as portrait, so 400x400 shows the bar and 800x400 hides it.
            if (width > height)
            {
                if (StringConstants.IsPhone)
                {
                    NavigationPage.SetHasNavigationBar(this, false);
                }
            }
            else
            {
                if (StringConstants.IsPhone)
                {
                    NavigationPage.SetHasNavigationBar(this, true);
                }
            }
        }

        protected override void OnAppearing()
        {
            // The listener is set before base.OnAppearing runs.
            SetTrackEventListener(this);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            var analyticsEvents = new Dictionary<string, object>();

            analyticsEvents.Add(StringConstants.CourseIdProperty, courseServerId);
            // The item id is always sent as 0; courseItemId is not included.
            analyticsEvents.Add(StringConstants.CourseItemIdProperty, 0);
            // A zero duration records one visit, while a duration such as 5000 records 0 visits
            // with 5000 as time spent.
            if (pageVisitDurationInMilliseconds == 0)
            {
                analyticsEvents.Add(StringConstants.NumOfVisit, 1);
            }
            else
            {
                analyticsEvents.Add(StringConstants.NumOfVisit, 0);
            }
            analyticsEvents.Add(StringConstants.PageViewEventProperty, StringConstants.CoursePageViewEvent);
            analyticsEvents.Add(StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds);
            analyticsEvents.Add(StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat));

            AnalyticsTrackLogger.LogPageViewData(analyticsEvents);
        }

    }
}
