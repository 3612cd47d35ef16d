/*
 * Shows a notice board of announcements bound to a NoticeBoardViewModel, and adds a toolbar search
 * button that opens a course list. Fetching happens in OnAppearing, either forced by RefreshData
 * or gated by a time check, or on demand through GetNewAnnouncements. As list rows appear, the
 * view asks the view model to update read state and to load more once the last row shows. Tapping
 * a row moves a highlight flag between items and reports the tap to the view model.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Helpers;
using ValdaRen.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using ValdaRen.View.Converters;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoticeBoardView : BaseContentView
    {
        /// <summary>
        /// Position of the highlighted announcement in NoticeBoardAnnouncements; -1 means nothing
        /// is highlighted, so the first tap has no earlier highlight to clear.
        /// </summary>
        private int SelectedItemIndex = -1;

        /// <summary>
        /// When set, the next OnAppearing fetches regardless of timing and then clears the flag, so
        /// the forced fetch happens once.
        /// </summary>
        internal bool RefreshData = false;

        public NoticeBoardView(CourseView courseView)
        {
            InitializeComponent();
            CourseViewObj = courseView;
            NoticeBoardViewModelObj = new ViewModel.NoticeBoardViewModel();
            BindingContext = NoticeBoardViewModelObj;

            var findCoursesItem = new ToolbarItem()
            {
                Icon = "search.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            AutomationProperties.SetIsInAccessibleTree(findCoursesItem, true);
            AutomationProperties.SetHelpText(findCoursesItem, LocResources.AccessibilityResource.FindMoreCoursesHelpText);
            findCoursesItem.Clicked += FindCoursesItem_Activated;
            ToolbarItems.Add(findCoursesItem);

            // Runs for every row that appears; paging fires only when the appearing row is the
            // last one and at least 10 are loaded. Example: with 10 items, row 9 appearing gives
            // 10 - 1 == 9, so more are requested; with 7 items nothing is requested.
            NoticeBoardList.ItemAppearing += (sender, e) =>
            {
                if (NoticeBoardViewModelObj.unReadAnnouncements != null && NoticeBoardViewModelObj.unReadAnnouncements.Count > 0)
                {
                    NoticeBoardViewModelObj.UpdateAnnouncementsReadState();
                }
                var item = e.Item as Model.Notification;

                if (item != null)
                {
                    var lastIndex = NoticeBoardViewModelObj.NoticeBoardAnnouncements.IndexOf(item);

                    if (NoticeBoardViewModelObj.NoticeBoardAnnouncements.Count - 1 == lastIndex)
                    {
                        if(NoticeBoardViewModelObj.NoticeBoardAnnouncements.Count >= 10)
                        {
                            NoticeBoardViewModelObj.ShowMoreAnnouncements();
                        }
                        
                    }
                }
            };
            
        }

        private ViewModel.NoticeBoardViewModel NoticeBoardViewModelObj
        {
            get;
            set;
        }

        private CourseView CourseViewObj
        {
            get;
            set;
        }

        public void GetNewAnnouncements()
        {
            // Lets other code trigger a fetch directly, without the RefreshData flag or the time
            // check in OnAppearing.
            NoticeBoardViewModelObj.GetAnnouncements();
        }

        // Fetch Notice Board Announcements From Server
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // RefreshData forces a fetch. Otherwise a fetch happens only once callTime is set and
            // DiffTime exceeds ApiWaitingDuration.
            if (RefreshData || (callTime != null && DiffTime > StringConstants.ApiWaitingDuration))
            {
                NoticeBoardViewModelObj.GetAnnouncements();
                RefreshData = false;
            }
        }

        public void AnnouncementClicked(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            var selectedItem = e.Item as Model.Notification;
            // The previous item's flag is cleared first, so only one announcement stays
            // highlighted.
            if (SelectedItemIndex != -1)
            {
                NoticeBoardViewModelObj.NoticeBoardAnnouncements[SelectedItemIndex].IsHighlightSelectedItem = false;
            }
            SelectedItemIndex = NoticeBoardViewModelObj.NoticeBoardAnnouncements.IndexOf(selectedItem);
            NoticeBoardViewModelObj.NoticeBoardAnnouncements[SelectedItemIndex].IsHighlightSelectedItem = true;
            NoticeBoardViewModelObj.UpdateActionPerformedState(selectedItem);
        }

        // Navigate To Course List View
        private async void FindCoursesItem_Activated(object sender, EventArgs e)
        {
            // Phones and other idioms get different course views; both receive the same
            // CourseView.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                await Navigation.PushAsync(new UnRegisteredCoursesView(CourseViewObj));
            }
            else
            {
                await Navigation.PushAsync(new UnRegisteredTabletCoursesView(CourseViewObj));
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is told when the page leaves the screen.
            NoticeBoardViewModelObj.OnViewDisappear();
        }
    }
}
