/*
 * Drives the practice quiz and the exam of course 101 through the shared fixture's phone. It
 * checks each result against the server's course content API and the device's SQLite tables.
 * Server and ServerItem call the API with the stored bearer token, and ServerItem walks the whole
 * content JSON with Nodes to find an item by id. The exam tests first mark lessons complete on the
 * server so the exam opens. In finally they put the lessons back and refresh the app, so its copy
 * matches the server again. Connectivity and the photo path are static plugin state, and every
 * test that changes them resets them in finally.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using SQLite;
using ValdaRen.Manager.DBManager;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.Model;
using Plugin.Connectivity;
using Plugin.Media;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>Practice quizzes and exams, from the course's quiz item (course 101: practice quiz 15, exam 16).</summary>
    [Collection("App")]
    public class QuizTests
    {
        /// <summary>
        /// The fixture is shared across the collection, so attempts and completion made by one test
        /// are still on the server for the next.
        /// </summary>
        readonly AppFixture app;

        public QuizTests(AppFixture app) { this.app = app; }

        /// <summary>Sends a call to the server as the signed-in user.</summary>
        string Server(HttpMethod method, string path, string json = null)
        {
            using var http = new HttpClient();
            // The path is appended after "/api/", so callers include the version prefix, for
            // example "v1/Courses/Status".
            var request = new HttpRequestMessage(method, app.ServerUrl + "/api/" + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            if (json != null)
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            // The status code is not checked; whatever body comes back, including an error body,
            // is returned as text.
            var response = http.Send(request);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Taps a course's row (its name only expands the name) and waits for its items.</summary>
        string OpenCourse(string name)
        {
            app.AtCourses();
            // Waiting for the name first makes sure the list is filled. First then throws if no
            // row's Course has exactly that name.
            app.WaitFor(name);
            var list = (ListView)Screen.Find("CourseListView");
            var row = Screen.Rows(list).First(r => ((Course)r.Item).Name == name);
            // Raises the row-tapped event the way the ListView itself would, for that row's group
            // and index.
            list.NotifyRowTapped(row.Group, row.Index, row.Cell);
            return app.WaitFor("#LessonsList");
        }

        /// <summary>What the server holds for one course item of the user (GET v2/Courses/{id}/Content).</summary>
        JsonNode ServerItem(int courseId, int itemId)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            var content = JsonNode.Parse(http.GetStringAsync(app.ServerUrl + "/api/v2/Courses/" + courseId + "/Content").Result);
            // An item's id sits either on Data or on Data.QuizData, so the match tries Data.Id
            // first and falls back to QuizData.Id. Nodes yields parents before children, so the
            // match is the enclosing object, from which callers read CompletionPercentage and
            // Data. First throws if nothing matches.
            return Nodes(content).First(n => n is JsonObject o && o["Data"] is JsonObject d && ((int?)d["Id"] ?? (int?)d["QuizData"]?["Id"]) == itemId);
        }

        /// <summary>
        /// Pre-order and depth-first. The null guard also skips JSON nulls found among the
        /// children.
        /// </summary>
        static IEnumerable<JsonNode> Nodes(JsonNode node)
        {
            if (node == null)
                yield break;
            yield return node;
            // An object contributes its property values, an array its elements, and any scalar
            // contributes nothing.
            var children = node is JsonObject o ? o.Select(p => p.Value) : node is JsonArray a ? a : Enumerable.Empty<JsonNode>();
            foreach (var child in children)
                foreach (var n in Nodes(child))
                    yield return n;
        }

        /// <summary>The quiz item as the device's database holds it.</summary>
        CourseItem DbItem(int itemId)
        {
            using var db = DependencyService.Get<ISQLite>().GetConnection();
            // Matches on both the id and ItemType 1. First throws if the course content has not
            // been stored on the device yet.
            return db.Table<CourseItem>().Where(i => i.Id == itemId && i.ItemType == 1).First();
        }

        [Fact]
        public void PracticeQuizIsAnsweredGradedShownAndCompletesTheItem()
        {
            OpenCourse("Customer care basics");
            // The attempt count is read first because earlier tests may already have added
            // attempts on the shared server.
            int attemptsBefore = (int)ServerItem(101, 15)["Data"]["QuizData"]["NumOfUserAttempts"];
            Assert.True(app.Phone.Tap("Check your understanding"));
            Assert.True(app.Phone.Tap("StartQuizBtn"));
            var screen = app.WaitFor("Question 1 of 2");
            Assert.Contains("(QuizDetailsView)", screen);
            Assert.Contains("Walk away", screen);
            // Submit appears only on the last question.
            Assert.DoesNotContain("SubmitQuizBtn", screen);

            Assert.True(app.Phone.Tap("Listen"));
            Assert.True(app.Phone.Tap("Next"));
            screen = app.WaitFor("Question 2 of 2");
            Assert.Contains("#SubmitQuizBtn", screen);
            // Steps back to question 1 and forward again before answering question 2.
            Assert.True(app.Phone.Tap("Previos"));
            app.WaitFor("Question 1 of 2");
            Assert.True(app.Phone.Tap("Next"));
            Assert.True(app.Phone.Tap("Loud"));
            Assert.True(app.Phone.Tap("SubmitQuizBtn"));

            screen = app.WaitFor("(QuizResultView)");
            // One of two correct gives 50%, which this result screen shows as "Well Done".
            Assert.Contains("50%", screen);
            Assert.Contains("Well Done", screen);
            Assert.Contains("1/2 correct", screen);
            var q2 = screen.Substring(screen.IndexOf("Question 2 of 2"));
            // Cut at question 2 so that question 1's block cannot satisfy the pattern. If the
            // heading is missing, IndexOf gives -1 and Substring throws.
            Assert.Matches(@"Correct Answer\s+Calm\s+Answer\s+Loud", q2);

            // the answers reached the server, which graded them, and the item is complete on the device
            app.Phone.Settle(300, 3000);
            var server = ServerItem(101, 15);
            Assert.Equal(attemptsBefore + 1, (int)server["Data"]["QuizData"]["NumOfUserAttempts"]);
            // The practice quiz is complete on the server at a 50% score, unlike the exam, which
            // stays at 0 below its pass mark.
            Assert.Equal("100", (string)server["CompletionPercentage"]);
            var item = DbItem(15);
            Assert.Equal(100, item.CompletionPercentage);
            // Online, the result is marked Synced on the device as soon as it is sent.
            Assert.Equal((int)EnumHelper.SyncState.Synced, item.SyncStateEnum);

            // Retry starts the quiz again from question 1.
            Assert.True(app.Phone.Tap("RetryButton"));
            screen = app.WaitFor("Question 1 of 2");
            Assert.Contains("(QuizDetailsView)", screen);
            app.Phone.Back();
            app.WaitFor("#LessonsList");
            app.Phone.Back();
        }
        [Fact]
        public void OfflineAPracticeQuizIsGradedKeptOnTheDeviceThenSentOnceOnline()
        {
            OpenCourse("Customer care basics");
            // Read while online, to compare after the offline attempt is sent.
            int attemptsBefore = (int)ServerItem(101, 15)["Data"]["QuizData"]["NumOfUserAttempts"];
            try
            {
                Assert.True(app.Phone.Tap("Check your understanding"));
                // Goes offline after opening the item but before starting, so the quiz itself is
                // taken offline.
                CrossConnectivity.Current.IsConnected = false;
                Assert.True(app.Phone.Tap("StartQuizBtn"));
                app.WaitFor("Question 1 of 2");
                Assert.True(app.Phone.Tap("Listen"));
                Assert.True(app.Phone.Tap("Next"));
                Assert.True(app.Phone.Tap("Calm"));
                Assert.True(app.Phone.Tap("SubmitQuizBtn"));
                var screen = app.WaitFor("(QuizResultView)");
                // Graded on the device: both answers are correct, so it shows 100% with Retry.
                Assert.Contains("100%", screen);
                Assert.Contains("#RetryButton", screen);
                // Gives the app time to write the result before the table is read.
                app.Phone.Settle(300, 3000);

                // complete on the device, waiting to be sent; the server has not seen it
                var item = DbItem(15);
                Assert.Equal(100, item.CompletionPercentage);
                Assert.Equal((int)EnumHelper.SyncState.NotSynced, item.SyncStateEnum);
                // Connectivity is restored here, but the server count must still be the old one,
                // since nothing has been sent yet.
                CrossConnectivity.Current.IsConnected = true;
                Assert.Equal(attemptsBefore, (int)ServerItem(101, 15)["Data"]["QuizData"]["NumOfUserAttempts"]);

                // back on the courses tab, online, the offline job sends it
                app.Phone.Back();
                app.AtCourses();
                // Polls for up to 20 seconds for the row to turn Synced, without failing; the
                // asserts that follow decide.
                for (var until = DateTime.UtcNow.AddSeconds(20); DbItem(15).SyncStateEnum != (int)EnumHelper.SyncState.Synced && DateTime.UtcNow < until;)
                    app.Phone.Settle(100, 500);
                Assert.Equal((int)EnumHelper.SyncState.Synced, DbItem(15).SyncStateEnum);
                Assert.Equal(attemptsBefore + 1, (int)ServerItem(101, 15)["Data"]["QuizData"]["NumOfUserAttempts"]);
            }
            finally
            {
                // Reset even after a failure, so later tests do not run offline.
                CrossConnectivity.Current.IsConnected = true;
                app.AtCourses();
            }
        }

        /// <summary>Sets lessons complete or not on the server; gives back what they were.</summary>
        Dictionary<int, string> SetLessons(IEnumerable<int> ids, Func<int, string> status)
        {
            // A lesson counts as "completed" only when its CompletionPercentage is exactly "100".
            var before = ids.ToDictionary(id => id, id => (string)ServerItem(101, id)["CompletionPercentage"] == "100" ? "completed" : "notCompleted");
            // The JSON is built by hand: ids 11 and 12 with "completed" give
            // {"id":11,"status":"completed"},{"id":12,"status":"completed"}.
            var entries = string.Join(",", before.Keys.Select(id => "{\"id\":" + id + ",\"status\":\"" + status(id) + "\"}"));
            // The reply is ignored; callers see the effect through ServerItem.
            Server(HttpMethod.Put, "v1/Courses/Status", "{\"courseModuleStatus\":[" + entries + "]}");
            return before;
        }

        /// <summary>Puts the lessons back as they were on the server, then opens the course and pulls the course list, so the app has them too.</summary>
        void RestoreLessons(Dictionary<int, string> lessons)
        {
            SetLessons(lessons.Keys, id => lessons[id]);
            // The app refreshes its course from the server only when the course is opened and the
            // list is pulled, so both are done here.
            OpenCourse("Customer care basics");
            app.Phone.Settle(500);
            app.AtCourses();
            Assert.True(app.Phone.Pull("CourseListView"));
            app.Phone.Settle(500);
        }

        /// <summary>Starts the exam from its item: Proceed, the rules (Next), the photo step (START EXAM).</summary>
        string StartExam()
        {
            Assert.True(app.Phone.Tap("StartQuizBtn"));
            var screen = app.WaitFor("(ExamQuizStartView)");
            Assert.Contains("3 Questions", screen);
            Assert.Contains("Score 60% or more to pass", screen);
            Assert.True(app.Phone.Tap("StartQuizBtn"));
            Assert.Contains("Before you start", app.WaitFor("START EXAM"));
            Assert.True(app.Phone.Tap("StartQuizBtn"));
            app.WaitFor("Question 1 of 3");
            // Returns the start view's text, not the question screen, so callers can check the
            // previous attempt's score.
            return screen;
        }

        /// <summary>Chooses an answer on each question in turn, up to the last (not submitted).</summary>
        void AnswerExam(params string[] answers)
        {
            for (int i = 0; i < answers.Length; i++)
            {
                app.WaitFor("Question " + (i + 1) + " of 3");
                Assert.True(app.Phone.Tap(answers[i]));
                // as the photo step says, an audited exam does not go back
                Assert.DoesNotContain("[button Previos]", app.Phone.Read());
                // Next is not tapped after the last answer, leaving the exam ready to submit.
                if (i < answers.Length - 1)
                    Assert.True(app.Phone.Tap("Next"));
            }
        }

        string SubmitExam()
        {
            Assert.True(app.Phone.Tap("SubmitQuizBtn"));
            return app.WaitFor("(QuizResultView)");
        }

        [Fact]
        public void ExamWithPhotosPassesOnlyAtThePassMarkThenItsAttemptsRunOut()
        {
            var photo = Path.Combine(app.Home, "face.png");
            // The same fixed bytes serve as the exam photo and as the extra upload in
            // ExamImagesOnServer.
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            app.AtCourses();
            // All four lessons are marked complete so the exam opens; their earlier statuses are
            // kept for the restore.
            var lessons = SetLessons(new[] { 11, 12, 13, 14 }, id => "completed");
            // Answers practice quiz 15 through the API, so it has an attempt on the server without
            // going through the app.
            Server(HttpMethod.Post, "v1/quizzes/15/answer", "{\"quizId\":15,\"submittedAnswers\":[{\"QuestionId\":151,\"Answer\":1},{\"QuestionId\":152,\"Answer\":0}]}");
            // The exam must start with no attempts; anything left over from an earlier run fails
            // the test here.
            Assert.Equal(0, (int)ServerItem(101, 16)["Data"]["QuizData"]["NumOfUserAttempts"]);
            try
            {
                // The photo step takes this path as the picture.
                CrossMedia.Current.PhotoPath = photo;
                OpenCourse("Customer care basics");
                Assert.True(app.Phone.Tap("Customer care exam"));
                Assert.Contains("[button Proceed]", app.Phone.Read());

                // offline, the exam does not start
                CrossConnectivity.Current.IsConnected = false;
                Assert.True(app.Phone.Tap("StartQuizBtn"));
                Assert.Contains("Please check your internet access", app.WaitFor("Please check your internet access"));
                Assert.DoesNotContain("(ExamQuizStartView)", app.Phone.Read());
                // Back online only after dismissing the dialog, so the next start is online.
                Assert.True(app.Phone.Tap("Ok"));
                CrossConnectivity.Current.IsConnected = true;

                // 1 of 3 (33.33%) is below the pass mark of 60%: the attempt counts, the item stays open
                StartExam();
                // Only "Online" is correct, so the score is 1 of 3.
                AnswerExam("Three", "No", "Online");
                var screen = SubmitExam();
                // 1 of 3 is 33.33%, below the pass mark of 60%.
                Assert.Contains("33.33%", screen);
                // The exam's result screen offers no Retry; another attempt goes through the item
                // again.
                Assert.DoesNotContain("#RetryButton", screen);
                var server = ServerItem(101, 16);
                Assert.Equal("0", (string)server["CompletionPercentage"]);
                Assert.Equal(1, (int)server["Data"]["QuizData"]["NumOfUserAttempts"]);
                using (var db = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // The Quiz row refers to the item's _courseItemid key, not to its server id.
                    int itemKey = DbItem(16)._courseItemid;
                    var quiz = db.Table<Quiz>().Where(q => q.CourseItemId == itemKey).First();
                    // Compared as an exact double, so the stored score must be rounded to 33.33.
                    Assert.Equal(33.33, quiz.Score);
                    Assert.Equal(1, quiz.NumOfUserAttempts);
                }
                // the photo taken for the exam reached the server (the server counts it and the one sent here)
                Assert.Equal(2, ExamImagesOnServer(photo));
                // Done returns to the exam's item, where the next StartExam begins.
                Assert.True(app.Phone.Tap("DoneButton"));

                // the second attempt shows the previous score; 3 of 3 passes and completes the item
                Assert.Contains("Previous Attempt Score: 33.33%", StartExam());
                // All three correct: 3 of 3 passes.
                AnswerExam("Five", "Yes", "Online");
                // offline, the answers cannot reach the server: the exam stays open to submit again
                CrossConnectivity.Current.IsConnected = false;
                // Submitting offline must fail and keep the exam open with the answers still
                // chosen.
                Assert.True(app.Phone.Tap("SubmitQuizBtn"));
                Assert.Contains("(QuizDetailsView)", app.WaitFor("Something went wrong, please activate your network"));
                Assert.True(app.Phone.Tap("Ok"));
                CrossConnectivity.Current.IsConnected = true;
                // The failed submit must not have counted as an attempt on the server.
                Assert.Equal(1, (int)ServerItem(101, 16)["Data"]["QuizData"]["NumOfUserAttempts"]);
                screen = SubmitExam();
                Assert.Contains("100%", screen);
                Assert.Equal("100", (string)ServerItem(101, 16)["CompletionPercentage"]);
                // Two photos from the app plus two from the helper's two calls make 4.
                Assert.Equal(4, ExamImagesOnServer(photo));
                Assert.True(app.Phone.Tap("DoneButton"));

                // all attempts used
                Assert.True(app.Phone.Tap("StartQuizBtn"));
                // With two attempts used, starting again shows the limit message instead of the
                // start view.
                screen = app.WaitFor("YOU CAN REATTEMPT ONLY 2 TIMES");
                Assert.Contains("Previous Attempt Score: 100%", screen);
                Assert.DoesNotContain("PASSING SCORE", screen);
                Assert.True(app.Phone.Tap("Ok"));
                Assert.DoesNotContain("(ExamQuizStartView)", app.Phone.Read());
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
                CrossMedia.Current.PhotoPath = null;
                // Runs even after a failure, so the lessons return to their earlier statuses on
                // both the server and the device.
                RestoreLessons(lessons);
            }
        }

        /// <summary>How many exam photos the server holds for exam 16, counting one more sent here.</summary>
        int ExamImagesOnServer(string photo)
        {
            // Each call uploads the photo again, so it adds one to the count it returns.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            var form = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(photo)), "stream", "face.png" } };
            var reply = http.PostAsync(app.ServerUrl + "/api/v1/quizzes/16/UserImages", form).Result.Content.ReadAsStringAsync().Result;
            // Throws if the reply is not JSON or has no ImageCount.
            return (int)JsonNode.Parse(reply)["ImageCount"];
        }

        [Fact]
        public void ExamStaysLockedWhileALessonIsIncomplete()
        {
            app.AtCourses();
            // Only lesson 14 is set incomplete, which is enough to lock the exam.
            var lesson = SetLessons(new[] { 14 }, id => "notCompleted");
            try
            {
                OpenCourse("Customer care basics");
                Assert.True(app.Phone.Tap("Customer care exam"));
                Assert.True(app.Phone.Tap("StartQuizBtn"));
                // The lock shows a dialog with Ok, and the start view must not open.
                Assert.Contains("[button Ok]", app.WaitFor("Complete the course to unlock the assessment."));
                Assert.True(app.Phone.Tap("Ok"));
                Assert.DoesNotContain("(ExamQuizStartView)", app.Phone.Read());
            }
            finally
            {
                // Puts lesson 14 back so the exam opens again for later tests.
                RestoreLessons(lesson);
            }
        }
    }
}
