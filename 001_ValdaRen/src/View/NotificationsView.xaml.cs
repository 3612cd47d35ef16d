/*
 * Shows a list of notifications bound to a view model created in the constructor, which supplies
 * the items and their read and paging state. As rows scroll into view it marks unread
 * notifications read and loads more near the end of the list. A tap opens a lesson, forum or
 * announcement screen chosen by the notification's action code, then records the action on the
 * view model.
 */
using System;
using ValdaRen.Helpers;
using ValdaRen.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Manager;
using ValdaRen.Model;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : BaseContentView
    {
        NotificationsViewModel NotificationsViewModel { get; set; }

        public NotificationsView()
        {
            InitializeComponent();

            NotificationsViewModel = new NotificationsViewModel();
            BindingContext = NotificationsViewModel;

            // Runs for every row shown, so the read-state update repeats while the unread
            // collection is non-empty.
            NotificationsList.ItemAppearing += (sender, e) =>
            {
                if (NotificationsViewModel.UnReadNotifications != null && NotificationsViewModel.UnReadNotifications.Count > 0)
                {
                    NotificationsViewModel.UpdateNotificationsReadState();
                }

                Notification data = (Notification)e.Item;
                int index = NotificationsViewModel.Notifications.IndexOf(data);

                // More are requested only when the last row appears and the list holds at least 10
                // items; with 10 items, index 9 triggers a load, but with 9 items nothing loads.
                if ((NotificationsViewModel.Notifications.Count - 1) == index && NotificationsViewModel.Notifications.Count >= 10)
                {
                    NotificationsViewModel.ShowMoreNotifications();
                }
            };
        }

        public async void NotificationClicked(object sender, ItemTappedEventArgs e)
        {
                ((ListView)sender).SelectedItem = null;
                Notification notification = (Notification) e.Item;

            switch (notification.Action)
            {
                case(int)EnumHelper.Action.NewLessonGraded:
                case (int)EnumHelper.Action.NewQuizGraded:
                    // When no course details come back, a minimal course is built from the
                    // notification's own id and name so the lessons view can still open.
                    Course course = ClientAbstractionLayer.Instance().GetDefaultClient().GetCourseDetails(notification.Details.CourseId);
                    if(course == null)
                         course = new Course { Id = notification.Details.CourseId, Name = notification.Details.CourseName };
                    await Navigation.PushAsync(new LessonsView(course, null));
                  break;
                case (int)EnumHelper.Action.ForumReply:
                case (int)EnumHelper.Action.ForumPost:
                    // Phones open the forum thread directly; other devices open the lessons view
                    // positioned on the lesson item.
                    if (StringConstants.IsPhone)
                    {
                        CourseItem courseItem = new CourseItem { Id = notification.Details.LessonId, CourseId = notification.Details.CourseId };
                        await Navigation.PushAsync(new ForumsView(courseItem, notification.Details.ThreadId));
                    }
                    else
                    {
                        Course courseDetails = new Course { Id = notification.Details.CourseId };
                        CourseItem courseItem1 = new CourseItem { Id = notification.Details.LessonId,  CourseId = notification.Details.CourseId };
                        await Navigation.PushAsync(new LessonsView(courseDetails ,courseItem1));
                    }
                    break;
                case (int)EnumHelper.Action.CourseAnnouncement:
                case (int)EnumHelper.Action.GroupAnnouncement:
                    // This page is popped before the root tabbed view switches tabs, so the
                    // announcement tab is what shows.
                    await Navigation.PopAsync();
                    (((((App.NavRootpage as MasterDetailsView).Detail as NavigationPage).RootPage) as TabbedView)).ChangeToAnnouncementTab();
                    break;

            }

            // Runs after the switch for every tapped notification, including action codes that
            // match no case.
            NotificationsViewModel.UpdateActionPerformedState(notification);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NotificationsViewModel.OnViewDisappear();
        }

    }
}
