using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using SQLite;
using ValdaRen.Manager.DBManager;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.Model;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>Practice quizzes and exams, from the course's quiz item (course 101: practice quiz 15, exam 16).</summary>
    [Collection("App")]
    public class QuizTests
    {
        readonly AppFixture app;

        public QuizTests(AppFixture app) { this.app = app; }

        /// <summary>Taps a course's row (its name only expands the name) and waits for its items.</summary>
        string OpenCourse(string name)
        {
            app.AtCourses();
            var list = (ListView)Screen.Find("CourseListView");
            var row = Screen.Rows(list).First(r => ((Course)r.Item).Name == name);
            list.NotifyRowTapped(row.Group, row.Index, row.Cell);
            return app.WaitFor("#LessonsList");
        }

        /// <summary>What the server holds for one course item of the user (GET v2/Courses/{id}/Content).</summary>
        JsonNode ServerItem(int courseId, int itemId)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            var content = JsonNode.Parse(http.GetStringAsync(app.ServerUrl + "/api/v2/Courses/" + courseId + "/Content").Result);
            return Nodes(content).First(n => n is JsonObject o && o["Data"] is JsonObject d && ((int?)d["Id"] ?? (int?)d["QuizData"]?["Id"]) == itemId);
        }

        static IEnumerable<JsonNode> Nodes(JsonNode node)
        {
            if (node == null)
                yield break;
            yield return node;
            var children = node is JsonObject o ? o.Select(p => p.Value) : node is JsonArray a ? a : Enumerable.Empty<JsonNode>();
            foreach (var child in children)
                foreach (var n in Nodes(child))
                    yield return n;
        }

        /// <summary>The quiz item as the device's database holds it.</summary>
        CourseItem DbItem(int itemId)
        {
            using var db = DependencyService.Get<ISQLite>().GetConnection();
            return db.Table<CourseItem>().Where(i => i.Id == itemId && i.ItemType == 1).First();
        }

        [Fact]
        public void PracticeQuizIsAnsweredGradedShownAndCompletesTheItem()
        {
            OpenCourse("Customer care basics");
            int attemptsBefore = (int)ServerItem(101, 15)["Data"]["QuizData"]["NumOfUserAttempts"];
            Assert.True(app.Phone.Tap("Check your understanding"));
            Assert.True(app.Phone.Tap("StartQuizBtn"));
            var screen = app.WaitFor("Question 1 of 2");
            Assert.Contains("(QuizDetailsView)", screen);
            Assert.Contains("Walk away", screen);
            Assert.DoesNotContain("SubmitQuizBtn", screen);

            Assert.True(app.Phone.Tap("Listen"));
            Assert.True(app.Phone.Tap("Next"));
            screen = app.WaitFor("Question 2 of 2");
            Assert.Contains("#SubmitQuizBtn", screen);
            Assert.True(app.Phone.Tap("Previos"));
            app.WaitFor("Question 1 of 2");
            Assert.True(app.Phone.Tap("Next"));
            Assert.True(app.Phone.Tap("Loud"));
            Assert.True(app.Phone.Tap("SubmitQuizBtn"));

            screen = app.WaitFor("(QuizResultView)");
            Assert.Contains("50%", screen);
            Assert.Contains("Well Done", screen);
            Assert.Contains("1/2 correct", screen);
            var q2 = screen.Substring(screen.IndexOf("Question 2 of 2"));
            Assert.Matches(@"Correct Answer\s+Calm\s+Answer\s+Loud", q2);

            // the answers reached the server, which graded them, and the item is complete on the device
            app.Phone.Settle(300, 3000);
            var server = ServerItem(101, 15);
            Assert.Equal(attemptsBefore + 1, (int)server["Data"]["QuizData"]["NumOfUserAttempts"]);
            Assert.Equal("100", (string)server["CompletionPercentage"]);
            var item = DbItem(15);
            Assert.Equal(100, item.CompletionPercentage);
            Assert.Equal((int)EnumHelper.SyncState.Synced, item.SyncStateEnum);

            Assert.True(app.Phone.Tap("RetryButton"));
            screen = app.WaitFor("Question 1 of 2");
            Assert.Contains("(QuizDetailsView)", screen);
            app.Phone.Back();
            app.WaitFor("#LessonsList");
            app.Phone.Back();
        }
    }
}
