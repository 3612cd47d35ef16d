using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Model;
using ValdaRen.View;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    [Collection("App")]
    public class NotificationsTests
    {
        readonly AppFixture app;

        public NotificationsTests(AppFixture app) { this.app = app; }

        /// <summary>What the server holds for the user, all pages, through the app's own service layer.</summary>
        internal static List<Notification> OnServer() =>
            Task.Run(() => ServiceAbstractionLayer.Instance().GetDefaultService().GetAllNotificationsForUser(false, false)).Result;

        internal static int ServerStatus(int notificationId) => OnServer().Single(n => n.NotificationId == notificationId).Status;

        /// <summary>The app's tabs (courses, [jobs,] notice board).</summary>
        static TabbedPage Tabs => (TabbedPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).RootPage;

        /// <summary>Runs the phone until the condition holds (or fails after the time).</summary>
        internal static void Until(AppFixture app, Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new Xunit.Sdk.XunitException(what + " did not come true; the screen:\n" + app.Phone.Read());
                app.Phone.Settle(100, 500);
            }
        }

        /// <summary>All the server's notifications stored by the refresh that follows the course list.</summary>
        internal static void UntilAllStored(AppFixture app) =>
            Until(app, () => DBAbstractionLayer.Instance().GetDefaultDB().GetNotifications(DateTime.UtcNow, false, false, 100).Count >= 16, "the notifications refresh");

        static void InOrder(string screen, params string[] texts)
        {
            for (int i = 1; i < texts.Length; i++)
                Assert.True(screen.IndexOf(texts[i - 1]) >= 0 && screen.IndexOf(texts[i - 1]) < screen.IndexOf(texts[i]), texts[i - 1] + " before " + texts[i]);
        }

        /// <summary>The row of the list that shows the message shows its sender too.</summary>
        static void RowShowsSender(string list, string message, string sender)
        {
            var row = Screen.Rows((ListView)Screen.Find(list)).Single(r => ((Notification)r.Item).Message == message);
            Assert.Contains(Screen.Controls(row.View).Select(c => c.Item1).OfType<Label>(), l => l.Text == sender);
        }

        [Fact]
        public void BellListsNewestFirstPagesOlderMarksShownReadAndTapOpensTheNoticeBoard()
        {
            app.AtCourses();
            UntilAllStored(app);
            Assert.True(app.Phone.Tap("NotificationAutomationId"));
            // the first page's last row comes on screen and loads the older page, whose last row finds none older
            var screen = app.WaitFor("-- toast: " + LocResources.AppResource.NoMoreNotificationsNotFound);
            InOrder(screen, "Store meeting on Friday at 9.", "A new course was added: Spreadsheet skills.", "Welcome to the new season.", "Customer care basics is due in a week.",
                "Uniform policy updated.", "The safety practice quiz is due soon.", "Your lesson Handling complaints was graded.");
            // a first-page row still shows its sender once the older page has loaded
            RowShowsSender("NotificationsList", "Store meeting on Friday at 9.", "Meera");
            Until(app, () => OnServer().All(n => n.Status != (int)EnumHelper.NotificationStatus.Unread), "shown rows read on the server");

            // an announcement opens the notice board tab and is acted on
            var tabs = Tabs;
            try
            {
                Assert.True(app.Phone.Tap("Store meeting on Friday at 9."));
                Assert.IsType<NoticeBoardView>(tabs.CurrentPage);
                Assert.Contains("(NoticeBoardView)", app.Phone.Read());
                Until(app, () => ServerStatus(1) == (int)EnumHelper.NotificationStatus.ActionPerformed, "action performed on the server");
            }
            finally
            {
                tabs.CurrentPage = tabs.Children[0];
                app.Phone.Settle();
            }
        }

        [Fact]
        public void TappedNotificationsOpenTheGradedLessonsCourseOrTheForumThread()
        {
            app.AtCourses();
            UntilAllStored(app);
            Assert.True(app.Phone.Tap("NotificationAutomationId"));
            app.WaitFor("Your lesson Handling complaints was graded.");
            Assert.True(app.Phone.Tap("Your lesson Handling complaints was graded."));
            var lessons = Assert.IsType<LessonsView>(Screen.Top);
            Until(app, () => ServerStatus(16) == (int)EnumHelper.NotificationStatus.ActionPerformed, "action performed on the server");
            app.Phone.Back();

            app.WaitFor("Ravi replied");
            Assert.True(app.Phone.Tap("Ravi replied to your comment on Welcome to customer care."));
            Assert.IsType<ForumsView>(Screen.Top);
            app.WaitFor("Great start, the captions help.");
            Until(app, () => ServerStatus(15) == (int)EnumHelper.NotificationStatus.ActionPerformed, "action performed on the server");
            app.Phone.Back();
            app.Phone.Back();
        }

        [Fact]
        public void NoticeBoardTabListsAnnouncementsAndATappedOneExpandsAndIsActedOn()
        {
            app.AtCourses();
            UntilAllStored(app);
            var tabs = Tabs;
            var board = tabs.Children.OfType<NoticeBoardView>().Single();
            // the tab's icon shows the server's unread announcements
            if (OnServer().Any(n => n.Type == (int)EnumHelper.NotificationType.Announcement && n.Status == (int)EnumHelper.NotificationStatus.Unread))
                Until(app, () => ((FileImageSource)board.IconImageSource).File == "noticeboard_unread.png", "the unread notice board icon");
            try
            {
                Assert.True(app.Phone.Tap(board.Title));
                // the first page's last row comes on screen and loads the older page, whose last row finds none older
                var screen = app.WaitFor("-- toast: " + LocResources.AppResource.NoMoreAnnouncementsNotFound);
                InOrder(screen, "Store meeting on Friday at 9.", "Welcome to the new season.", "Holiday hours posted.", "Spreadsheet course is live.", "Canteen menu changed.", "Team photos are online.");
                Assert.DoesNotContain("A new course was added", screen);
                RowShowsSender("NoticeBoardList", "Store meeting on Friday at 9.", "Meera");
                Assert.Equal("noticeboard_icon.png", ((FileImageSource)board.IconImageSource).File);

                Assert.True(app.Phone.Tap("Holiday hours posted."));
                var list = (ListView)Screen.Find("NoticeBoardList");
                var tapped = Screen.Rows(list).Select(r => (Notification)r.Item).Single(n => n.Message == "Holiday hours posted.");
                Assert.True(tapped.IsHighlightSelectedItem);
                Until(app, () => ServerStatus(5) == (int)EnumHelper.NotificationStatus.ActionPerformed, "action performed on the server");
            }
            finally
            {
                tabs.CurrentPage = tabs.Children[0];
                app.Phone.Settle();
            }
        }

        /// <summary>
        /// Pull to refresh on the course list of a server started anew, which knows no token of the app's: the courses'
        /// call signs in again (the notifications' fetch that follows fails with the old token), so it is pulled again.
        /// </summary>
        void RefreshCoursesFromANewServer()
        {
            var list = (ListView)Screen.Find("CourseListView");
            var token = Settings.AuthData;
            Assert.True(app.Phone.Pull("CourseListView"));
            // the refresh token fails there too: the tokens go, the sign-in page shows over the list and signs in again
            Until(app, () => Settings.AuthData != null && Settings.AuthData != token && Screen.Find("CourseListView") == list && !list.IsRefreshing, "signing in to the new server");
            Assert.True(app.Phone.Pull("CourseListView"));
            Until(app, () => !list.IsRefreshing, "the course list's refresh");
        }

        [Fact]
        public void WithNoneTheBellAndTheBoardSaySoAndNewUnreadOnesShowOnTheBellAgain()
        {
            app.AtCourses();
            UntilAllStored(app);
            var tabs = Tabs;
            var bell = tabs.Children[0].ToolbarItems.Single(t => t.AutomationId == "NotificationAutomationId");
            try
            {
                // a server with no notification, and none kept on the phone
                app.StartServerWith(data => data["Notifications"] = new System.Text.Json.Nodes.JsonArray());
                RefreshCoursesFromANewServer();
                using (var db = new SQLite.SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "valdarendb.db3")))
                    db.Execute("DELETE FROM Notification");

                Assert.True(app.Phone.Tap("NotificationAutomationId"));
                app.WaitFor(LocResources.AppResource.NotificationsNotFound);
                Assert.Equal("bell.png", ((FileImageSource)bell.IconImageSource).File);
                app.Phone.Back();

                tabs.CurrentPage = tabs.Children.OfType<NoticeBoardView>().Single();
                app.Phone.Settle();
                Assert.True(app.Phone.Pull("NoticeBoardList"));
                app.WaitFor(LocResources.AppResource.AnnouncementsNotFound);
            }
            finally
            {
                tabs.CurrentPage = tabs.Children[0];
                app.AtCourses();
                app.StartServer("--user", "asha");
                // the server's notifications are stored again, all unread
                RefreshCoursesFromANewServer();
                UntilAllStored(app);
            }
            // the bell, opened before, shows them
            Until(app, () => ((FileImageSource)bell.IconImageSource).File == "bell_unread.png", "the unread bell");
        }
    }
}
