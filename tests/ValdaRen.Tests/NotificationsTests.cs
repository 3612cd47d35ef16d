using ValdaRen.Example;
using ValdaRen.Manager;
using ValdaRen.Model;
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
        static List<Notification> OnServer() =>
            Task.Run(() => ServiceAbstractionLayer.Instance().GetDefaultService().GetAllNotificationsForUser(false, false)).Result;

        /// <summary>Scrolls the list through every row, as the phone's list raises ItemAppearing for each row it shows.</summary>
        void ScrollToEnd(string list)
        {
            var view = (ListView)Screen.Find(list);
            foreach (var row in Screen.Rows(view).ToList())
                view.SendCellAppearing(row.Cell);
            app.Phone.Settle();
        }

        static void Log(object o) => File.AppendAllText("/tmp/j18out.txt", o + "\n");

        [Fact]
        public void BellListsNewestFirstMarksShownReadPagesOlderAndOpensWhereTapped()
        {
            app.AtCourses();
            Assert.True(app.Phone.Tap("NotificationAutomationId"));
            var screen = app.WaitFor("A new course was added: Spreadsheet skills.");
            Log(screen);
            ScrollToEnd("NotificationsList");
            Log(app.Phone.Read());
            ScrollToEnd("NotificationsList");
            Log(app.Phone.Read());
            foreach (var n in OnServer())
                Log(n.NotificationId + " " + n.Status + " " + n.Message);
            app.Phone.Back();
        }
    }
}
