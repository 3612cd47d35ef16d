/*
 * An end-to-end test that loads course 102's content into the local database and then goes
 * offline. While offline it completes a lesson twice, submits a practice quiz and taps a
 * notification, and checks that the database keeps those as not synced. It then reconnects and
 * returns to the courses page. Polling the database confirms everything synced, and HTTP calls
 * with the stored bearer token confirm that the server recorded the progress.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Model;
using ValdaRen.Model.T;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>
    /// Tests in the "App" collection share one AppFixture instance, so state changed here carries
    /// over to the other tests in that collection.
    /// </summary>
    [Collection("App")]
    public class SyncTests
    {
        readonly AppFixture app;

        public SyncTests(AppFixture app) { this.app = app; }

        /// <summary>The server's view of one course item of the user (GET v2/Courses/{id}/Content).</summary>
        JObject ServerItem(int courseId, int itemId)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthData);
            var json = (JContainer)JToken.Parse(http.GetStringAsync(app.ServerUrl + "/api/v2/Courses/" + courseId + "/Content").Result);
            // Lesson items carry their id at Data.Id and quiz items at Data.QuizData.Id; First
            // throws if no item in the whole response matches.
            return json.Descendants().OfType<JObject>().First(o => o["Data"] is JObject d && ((int?)d["Id"] ?? (int?)d["QuizData"]?["Id"]) == itemId);
        }

        [Fact]
        public void ProgressMadeOfflineReachesTheServerWhenTheScheduledSyncRuns()
        {
            app.AtCourses();
            NotificationsTests.UntilAllStored(app);
            var client = ClientAbstractionLayer.Instance().GetDefaultClient();
            var db = DBAbstractionLayer.Instance().GetDefaultDB();
            // the course's content in the database, as LessonsView loads it
            var loaded = new TaskCompletionSource<bool>();
            client.GetCourseContentFromService(client.GetCourseDetails(102), (s, e) => { if (e.Status == EnumHelper.Status.Success) loaded.TrySetResult(true); });
            // The callback only completes the task on Success, so any other status leaves it
            // pending until the 30-second wait returns false and the assert fails.
            Assert.True(loaded.Task.Wait(TimeSpan.FromSeconds(30)));

            CrossConnectivity.Current.IsConnected = false;
            try
            {
                // the calls LessonsView and QuizResultView make: a lesson completed (and played to its end again), a practice quiz submitted
                for (int i = 0; i < 2; i++)
                    Task.Run(() => client.UpdateCourseModuleStatus(new ModulesList { courseModuleStatus = new List<CourseModule> { new CourseModule { id = 22, type = "lesson", status = "completed" } } })).Wait();
                Task.Run(() => client.SubmitAnswersToQuiz(23, new List<SubmitAnswer> { new SubmitAnswer { QuestionId = 231, Answer = 0 } }, 100, (int)EnumHelper.QuizType.Practice)).Wait();
                // a notification read and tapped
                Assert.True(app.Phone.Tap("NotificationAutomationId"));
                app.WaitFor("Customer care basics was updated.");
                Assert.True(app.Phone.Tap("Customer care basics was updated."));
                NotificationsTests.Until(app, () => db.GetAllUnsyncedNotifications().Any(n => n.NotificationId == 11), "the notification kept as not synced");
                var notSynced = db.GetAllNotSyncedCourseItems().Select(i => i.Id).ToList();
                Assert.Contains(22, notSynced);
                Assert.Contains(23, notSynced);
            }
            finally
            {
                // Connectivity is restored even when an offline assertion fails, so the shared
                // fixture isn't left offline.
                CrossConnectivity.Current.IsConnected = true;
            }

            // back on the courses page, which schedules the offline job
            app.Phone.Back();
            app.WaitFor("#CourseListView");
            // The offline job has no completion signal here, so the test polls the database until
            // both queues are empty.
            NotificationsTests.Until(app, () => db.GetAllUnsyncedNotifications().Count == 0 && db.GetAllNotSyncedCourseItems().Count == 0, "everything synced");
            Assert.Equal(0, client.GetCourseDetails(102).EntitiesSyncCounter); // nothing of the course left waiting
            Assert.Equal((int)EnumHelper.NotificationStatus.ActionPerformed, NotificationsTests.ServerStatus(11));
            Assert.Equal("100", (string)ServerItem(102, 22)["CompletionPercentage"]);
            Assert.Equal("100", (string)ServerItem(102, 23)["CompletionPercentage"]);
            // Checks for at least one attempt rather than an exact count.
            Assert.True((int)ServerItem(102, 23)["Data"]["QuizData"]["NumOfUserAttempts"] >= 1);
        }
    }
}
