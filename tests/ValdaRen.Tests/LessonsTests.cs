/*
 * Drives the running app through the shared phone fixture and the screen helpers to check how a
 * course is studied: the order and locks of its items, each kind of lesson being completed, the
 * discussion button, the lesson pages' local assets and the certificate. The tests share one
 * AppFixture through the "App" collection, and ByName runs them in ordinal name order. Most tests
 * first set lesson states on the server through SetLessons, using the app's own token, so they
 * start from known data. Waits poll the phone with Settle between checks until a condition holds
 * or a deadline passes.
 */
using System.Net.Http;
using Plugin.Connectivity;
using System.Text;
using System.Text.Json.Nodes;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.Manager.DBManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace ValdaRen.Tests
{
    /// <summary>Studying a course: its items and locks, lessons of each kind completed, the discussion entry, the certificate.</summary>
    [Collection("App")]
    [TestCaseOrderer("ValdaRen.Tests.LessonsTests+ByName", "ValdaRen.Tests")]
    public class LessonsTests
    {
        /// <summary>
        /// The fixture shared by the "App" collection; its phone, server and home folder carry
        /// state from one test to the next.
        /// </summary>
        readonly AppFixture app;

        public LessonsTests(AppFixture app) { this.app = app; }

        /// <summary>This class's tests in the order of their names: the lessons are completed before the certificate is asked for.</summary>
        public class ByName : ITestCaseOrderer
        {
            /// <summary>
            /// Ordinal comparison sorts by character code, so the order is ACourse…, ADocument…,
            /// Opening…, TheCertificate…, TheDiscussion…, TheLessonPages….
            /// </summary>
            public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
                testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }

        /// <summary>The phone without a network, until disposed.</summary>
        sealed class NoNetwork : IDisposable
        {
            /// <summary>
            /// Sets the connectivity plugin's flag that the app reads; callers use it in a using
            /// block so Dispose restores the network even when an assertion inside throws.
            /// </summary>
            public NoNetwork() { CrossConnectivity.Current.IsConnected = false; }

            public void Dispose() { CrossConnectivity.Current.IsConnected = true; }
        }

        /// <summary>The courses tab, once the app has left its start screen.</summary>
        string AtCourses()
        {
            // Polls for up to 60 seconds until one of the three markers shows. If the deadline
            // passes, the loop ends without failing and app.AtCourses still runs.
            for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; app.Phone.Settle(100, 500))
            {
                var screen = app.Phone.Read();
                if (screen.Contains("#languageslistview") || screen.Contains("#CourseListView") || screen.Contains("(LessonsView)"))
                    break;
            }
            return app.AtCourses();
        }

        /// <summary>Taps the row of a list (AutomationId or x:Name) whose item fits, as a finger on the row.</summary>
        void TapRow(string list, Func<object, bool> item)
        {
            // The cast and Find assume the list is on screen; if it is not, the call throws.
            var view = (ListView)Screen.Find(list);
            // Rows with a negative Index are skipped. First throws if no row's item fits, which
            // fails the test.
            var row = Screen.Rows(view).First(r => r.Index >= 0 && item(r.Item));
            // Raises the list's own row-tap handling with the row's group, index and cell, so the
            // app reacts as it would to a finger.
            view.NotifyRowTapped(row.Group, row.Index, row.Cell);
            app.Phone.Settle(500);
        }

        /// <summary>Opens a course from My courses and waits for its items.</summary>
        List<CourseItem> OpenCourse(string name)
        {
            AtCourses();
            // Without this wait, TapRow could find the list still empty and throw.
            app.WaitFor(name); // on a fresh start the list fills from the server after the tab shows
            TapRow("CourseListView", i => ((Course)i).Name == name);
            app.WaitFor("(LessonsView)");
            // Waits up to 20 seconds for items. On timeout it does not fail, and the returned list
            // may be empty.
            for (var until = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < until && Items().Count == 0; )
                app.Phone.Settle(100, 500);
            app.Phone.Settle(500);
            return Items();
        }

        /// <summary>
        /// Returns an empty list when the list or its ItemsSource is missing, so the polling loops
        /// can call it before the page is built.
        /// </summary>
        List<CourseItem> Items() =>
            ((ListView)Screen.Find("LessonsList"))?.ItemsSource?.Cast<CourseItem>().ToList() ?? new List<CourseItem>();

        CourseItem Open(string title)
        {
            TapRow("LessonsList", i => ((CourseItem)i).Title == title);
            app.Phone.Settle(1000);
            // Reads the item back from the list's current ItemsSource after the tap and settle, so
            // callers can watch its CompletionPercentage.
            return Items().First(i => i.Title == title);
        }

        /// <summary>Runs the phone until the condition holds (the completion is sent off the main thread), or fails.</summary>
        void Eventually(Func<bool> condition, string what)
        {
            // The condition is checked before the deadline. If it already holds, the method
            // returns without settling; otherwise it fails 15 seconds after the start.
            for (var until = DateTime.UtcNow.AddSeconds(15); !condition(); app.Phone.Settle(100, 500))
                if (DateTime.UtcNow > until)
                    throw new Xunit.Sdk.XunitException(what + " did not come true");
        }

        /// <summary>The tick of a row: its LessonCompleted icon shows.</summary>
        static bool Ticked(string title)
        {
            // First throws if no row has the title.
            var row = Screen.Rows((ListView)Screen.Find("LessonsList")).First(r => ((CourseItem)r.Item).Title == title);
            // Item1 of each tuple is the control. The tick counts only when the LessonCompleted
            // element is visible, not merely present.
            return Screen.Controls(row.View).Any(c => c.Item1 is VisualElement v && v.AutomationId == "LessonCompleted" && v.IsVisible);
        }

        /// <summary>The video player page on screen (the bridge's calls reach it as the player's script makes them).</summary>
        static JSEnabledWebView Player() =>
            Screen.Controls(Screen.Top).Select(c => c.Item1).OfType<JSEnabledWebView>().Single(w => w.IsVisible);

        /// <summary>The server's API with the app's own token.</summary>
        HttpResponseMessage Server(HttpMethod method, string path, string json = null)
        {
            // The path is appended after "/api/", so "v1/Courses/Status" becomes ServerUrl +
            // "/api/v1/Courses/Status".
            var request = new HttpRequestMessage(method, app.ServerUrl + "/api/" + path);
            // The token is read from the account store on every call, so a token renewed by the
            // app is picked up.
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // A synchronous Send on a new client each time; callers that care about failure check
            // the status themselves.
            return new HttpClient().Send(request);
        }

        /// <summary>
        /// Blocks on .Result; the body must be JSON, or Parse throws.
        /// </summary>
        JsonNode ServerJson(string path) => JsonNode.Parse(Server(HttpMethod.Get, path).Content.ReadAsStringAsync().Result);

        /// <summary>The server's completion of each item of a course, by item id.</summary>
        Dictionary<int, string> ServerCompletion(int courseId) =>
            ServerJson("v2/Courses/" + courseId + "/Content")["CourseItems"].AsArray()
                .Where(i => (string)i["ItemType"] != "Certificate")
                .ToDictionary(i => (int)(i["Data"]["Id"] ?? i["Data"]["QuizData"]["Id"]), i => (string)i["CompletionPercentage"]);

        /// <summary>
        /// For example, ("completed", 21, 22) sends PUT v1/Courses/Status with
        /// {"courseModuleStatus":[{"id":21,"status":"completed"},{"id":22,"status":"completed"}]}.
        /// EnsureSuccessStatusCode throws on a non-success status.
        /// </summary>
        void SetLessons(string status, params int[] ids) =>
            Server(HttpMethod.Put, "v1/Courses/Status", new JsonObject
            {
                ["courseModuleStatus"] = new JsonArray(ids.Select(id => (JsonNode)new JsonObject { ["id"] = id, ["status"] = status }).ToArray())
            }.ToJsonString()).EnsureSuccessStatusCode();

        [Fact]
        public void ACourseShowsItsItemsInOrderAndASerialFlowLocksEachUntilTheOneBeforeIsCompleteEvenOffline()
        {
            AtCourses();
            // Resets these items so the locks below are the same on every run, whatever earlier
            // tests or runs completed.
            SetLessons("notCompleted", 21, 22, 24, 25);
            var items = OpenCourse("Store safety");
            Assert.Equal(new[] { "Safety briefing", "Safety checklist", "Spill report form", "Evacuation plan", "Safety practice" }, items.Select(i => i.Title));
            // In a serial flow only the first item starts unlocked.
            Assert.Equal(new[] { false, true, true, true, true }, items.Select(i => i.IsLockedItem));
            Assert.False(Ticked("Safety briefing"));

            Open("Safety checklist");
            // A locked item shows the message instead of opening.
            Assert.Contains("Complete the previous lesson.", app.Phone.Read());

            // the briefing played to its end, with the network gone: complete on the phone and kept as not synced;
            // the checklist unlocks
            Open("Safety briefing");
            using (new NoNetwork())
            {
                Assert.True(app.Phone.VideoEnd());
                Eventually(() => Ticked("Safety briefing") && !Items()[1].IsLockedItem, "the checklist unlocked");
                // Only the next item unlocks; the third and fifth stay locked.
                Assert.True(Items()[2].IsLockedItem && Items()[4].IsLockedItem);
                // While offline the server still holds "0" for item 21; the completion lives only
                // on the phone.
                Assert.Equal("0", ServerCompletion(102)[21]);
                // Single fails unless exactly one database file exists under the app's home.
                var db = Directory.GetFiles(app.Home, DatabaseConstants.DATABASE_STORAGE_FILE, SearchOption.AllDirectories).Single();
                // The row for item 21 of the Lesson type must be marked NotSynced, which is what
                // keeps it queued for the server.
                using (var connection = new SQLite.SQLiteConnection(db))
                    Assert.Equal((int)EnumHelper.SyncState.NotSynced,
                        connection.ExecuteScalar<int>("SELECT SyncStateEnum FROM CourseItem WHERE Id = ? AND ItemType = ?", 21, (int)EnumHelper.CourseItemType.Lesson));
            }
            // Runs after Dispose, so the network is back when leaving the lesson.
            app.Phone.Back();
        }

        [Fact]
        public void OpeningALessonOfEachKindMarksItCompleteOnTheServerAndInTheCourseList()
        {
            var items = OpenCourse("Customer care basics");
            Assert.Equal(new[] { "Welcome to customer care", "Handling complaints", "Service guide online", "Interactive store tour", "Check your understanding", "Customer care exam" },
                items.Select(i => i.Title));

            // offline, a page of the web can't be shown: the no-internet message
            using (new NoNetwork())
            {
                Open("Service guide online");
                // With the network gone, opening a web lesson shows a message that contains
                // "internet" in any case.
                Assert.Contains("internet", app.Phone.Read(), StringComparison.OrdinalIgnoreCase);
            }

            foreach (var title in new[] { "Handling complaints", "Service guide online", "Interactive store tour" })
            {
                var item = Open(title);
                // Each of these three kinds is completed just by being opened; the wait covers
                // both the item's percentage and the row's tick.
                Eventually(() => item.CompletionPercentage == 100 && Ticked(title), title + " ticked");
            }

            // the video plays in the player page with the course's token; the player's page reports its end through the bridge
            var video = Open("Welcome to customer care");
            var player = Player();
            // The player gets a non-empty token for the course, and its URL points at the lesson's
            // file on the server.
            Assert.False(string.IsNullOrEmpty(player.secureToken));
            Assert.EndsWith("/files/lessons/101/welcome.mp4", player.playURL);
            // VideoEnd returns true when the player's end event reached the app through the
            // bridge.
            Assert.True(app.Phone.VideoEnd());
            Eventually(() => video.CompletionPercentage == 100 && Ticked("Welcome to customer care"), "the video ticked");
            // the end of a complete video counts down to the next lesson, which opens
            Assert.True(app.Phone.VideoEnd());
            app.WaitFor("[tap Handling complaints] #LessonTitle");

            var server = ServerCompletion(101);
            // Items 11 to 14 must all be "100" on the server after the phone's sends.
            Assert.All(new[] { 11, 12, 13, 14 }, id => Assert.Equal("100", server[id]));

            app.Phone.Back();
            AtCourses();
            var percentage = (string)ServerJson("v1/Courses?RegistrationStatus=Registered")["Courses"].AsArray().First(c => (int)c["ProductId"] == 101)["CompletionPercentage"];
            var row = Screen.Rows((ListView)Screen.Find("CourseListView")).First(r => ((Course)r.Item).Name == "Customer care basics");
            // Both values are rounded to whole numbers, and the server's value is parsed with the
            // invariant culture. For example, a server "66.67" and an app 66.666 both become 67
            // and match.
            Assert.Equal(Math.Round(double.Parse(percentage, System.Globalization.CultureInfo.InvariantCulture)), Math.Round(Convert.ToDouble(((Course)row.Item).CompletionPercentage)));
            // The row's label texts are joined with newlines, and one of them must contain
            // "Completed".
            Assert.Contains("Completed", string.Concat(Screen.Controls(row.View).Select(c => (c.Item1 as Label)?.Text + "\n")));
        }

        [Fact]
        public void ADocumentDownloadedAsItsPdfIsShownInTheLessonByViewAndCompleted()
        {
            AtCourses();
            // Completing 21, 22 and 24 unlocks item 25 in the serial flow. Item 25 is reset so its
            // completion can be watched.
            SetLessons("completed", 21, 22, 24);
            SetLessons("notCompleted", 25);
            OpenCourse("Store safety");
            var lesson = Open("Evacuation plan");
            // Downloads only when the lesson is not stored locally yet, so a rerun reuses the file
            // already downloaded.
            if (Manager.SyncManager.GetLessonDetails(25).Single().isLocal != (int)EnumHelper.LessonStatus.Local)
            {
                Assert.True(Screen.Tap("DownloadImage"));
                Eventually(() => Manager.SyncManager.GetLessonDetails(25).Single().isLocal == (int)EnumHelper.LessonStatus.Local, "the download");
            }
            // The local path comes from the app's stored lesson details, not from the screen.
            var pdf = Manager.SyncManager.GetLessonDetails(25).Single().LocalPath;
            Assert.EndsWith("evacuation-plan.pdf", pdf);
            app.Phone.Back();

            // the slides downloaded as their PDF: "View" shows the PDF in the lesson's viewer
            OpenCourse("Store safety");
            Open("Evacuation plan");
            // Taps the button by its localized text, so the test follows the resource strings.
            Assert.True(app.Phone.Tap(LocResources.AppResource.ViewLessonTxt));
            var viewer = (PDFViewer)Screen.Find("ExternalWebView");
            // The viewer's Source must be exactly the downloaded path, which shows the local PDF
            // is used rather than a web page.
            Eventually(() => viewer.Source == pdf && viewer.IsVisible, "the PDF shown");
            Assert.DoesNotContain("[button " + LocResources.AppResource.ViewLessonTxt + "]", app.Phone.Read());
            // Viewing completes the lesson both in the app's list and on the server.
            Eventually(() => Items().Single(i => i.Id == 25).CompletionPercentage == 100 && ServerCompletion(102)[25] == "100", "the lesson complete");
            app.Phone.Back();
        }

        [Fact]
        public void TheDiscussionEntryShowsOnlyWhenCommentsAreEnabled()
        {
            OpenCourse("Store safety");
            // With the default settings the discussion button shows.
            Assert.Contains("#commentBtn", app.Phone.Read());
            app.Phone.Back();

            // Changes the app's configuration at run time; the lessons view opened next reads it.
            PCLAppConfig.ConfigurationManager.AppSettings["IsCommentDisabled"] = "true";
            try
            {
                OpenCourse("Store safety");
                // The title's presence shows the page did load, so the missing button is
                // meaningful.
                Assert.Contains("#LessonTitle", app.Phone.Read());
                Assert.DoesNotContain("#commentBtn", app.Phone.Read());
            }
            finally
            {
                // Restores the default and leaves the page even when an assertion fails, so later
                // tests see comments enabled.
                PCLAppConfig.ConfigurationManager.AppSettings["IsCommentDisabled"] = "false";
                app.Phone.Back();
            }
        }

        [Fact]
        public void TheLessonPagesFindEachAssetTheyLoadAndThePlayerScriptMakesOnePlayerPerVideoElement()
        {
            // the Android head's assets as the build carries them: file:///android_asset/x is Assets/x
            var assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            string Asset(string url) => Path.Combine(assets, new Uri(url).AbsolutePath.Substring("/android_asset/".Length));
            var pages = new[] { Droid.Helpers.DroidConstants.PdfJsFilePath, Droid.Helpers.DroidConstants.OfficeFilesPath }.Select(Asset).ToList();
            // Gathers the files the player HTML names, then the two pages, then each src, href or
            // workerSrc in each page resolved from the page's folder. Only one of the two groups
            // matches, so concatenating them gives the path.
            var files = System.Text.RegularExpressions.Regex.Matches(AzureMediaPlayer.AMPHtmlString, "file:///android_asset/[^\"]+").Select(m => Asset(m.Value))
                .Concat(pages)
                .Concat(pages.SelectMany(page => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(page), "(?:src|href)=\"([^\"]+)\"|workerSrc = \"([^\"]+)\"")
                    .Select(m => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(page), m.Groups[1].Value + m.Groups[2].Value)))))
                .ToList();
            // The count includes repeats, so an added or removed reference changes it.
            Assert.Equal(10, files.Count);
            Assert.All(files, f => Assert.True(File.Exists(f), f));

            // the player page's scripts and calls, with a stand-in amp(): one player per <video>, made again once replay puts in a
            // fresh one; no telemetry
            const string script = @"
                const byId = { azuremediaplayer: { tagName: 'VIDEO', outerHTML: '<video id=""azuremediaplayer""></video>' } }, made = [];
                const page = { document: { getElementById: id => byId[id] }, amp: (element, options) => { made.push(options); return { element }; } };
                require('vm').createContext(page);
                process.argv.slice(1).forEach(file => require('vm').runInContext(require('fs').readFileSync(file, 'utf8'), page));
                const first = page.globalAMPPlayer.getInstance('300px', 'poster.png', 'True');
                byId.azuremediaplayer = { tagName: 'DIV' };
                const same = page.globalAMPPlayer.getInstance('', '', 'false') === first;
                const html = page.gettextchild.getvideochild();
                byId.azuremediaplayer = { tagName: 'VIDEO' };
                const fresh = page.globalAMPPlayer.getInstance('', '', 'false') !== first;
                console.log([same, fresh, made.length, JSON.stringify(made[0]), html, typeof page.globalAppInsights].join(' '));";
            // Runs node with the script and two files. process.argv.slice(1) yields the two files,
            // which are evaluated in order in a context with a fake document and an amp that
            // records its options. Node must be on the PATH.
            var node = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("node") { ArgumentList = { "-e", script, Path.Combine(assets, "amp-appInsights.js"), Path.Combine(assets, "AMPPlayer.js") }, RedirectStandardOutput = true });
            // Expects the same player while the element is not a video, a new one once a video is
            // back, two amp calls, "True" read as autoplay with height 300px, the first video's
            // markup from getvideochild, and no globalAppInsights.
            Assert.Equal("true true 2 {\"autoplay\":true,\"controls\":true,\"width\":\"100%\",\"height\":\"300px\",\"poster\":\"poster.png\"} <video id=\"azuremediaplayer\"></video> undefined",
                node.StandardOutput.ReadToEnd().Trim());
        }

        /// <summary>Taps the course's certificate tile (the list's footer).</summary>
        void TapCertificate()
        {
            Assert.True(app.Phone.Tap("CertificateStack"));
            app.Phone.Settle(1000);
        }

        [Fact]
        public void TheCertificateIsLockedUntilTheCourseIsCompleteThenDownloads()
        {
            AtCourses();
            // Leaving item 11 incomplete keeps the course incomplete, so the exam and the
            // certificate stay locked.
            SetLessons("notCompleted", 11);
            var items = OpenCourse("Customer care basics");
            Assert.True(items.Single(i => i.Title == "Customer care exam").IsLockedItem);
            TapCertificate();
            var screen = app.Phone.Read();
            Assert.Contains("Certificate Locked", screen);
            Assert.Contains("[button Ok] #OkBtn", screen);
            Assert.DoesNotContain("#ViewCertificateBtn", screen);
            // Ok closes the dialog and leaves the lessons view showing.
            app.Phone.Tap("OkBtn");
            Assert.Contains("(LessonsView)", app.Phone.Read());
            app.Phone.Back();

            // the rest of the course done on the server: its lessons, the practice quiz and the exam
            SetLessons("completed", 11, 12, 13, 14);
            var done = ServerCompletion(101);
            // Pairs are (question id, answer). A quiz is posted only if the server does not show
            // it as complete yet, so a rerun does not answer it again. An answer is sent as a
            // string, so (151, 1) becomes {"QuestionId":151,"Answer":"1"}.
            foreach (var (quiz, answers) in new[] { (15, new[] { (151, 1), (152, 0) }), (16, new[] { (161, 1), (162, 0), (163, 0) }) })
                if (done[quiz] != "100")
                    Server(HttpMethod.Post, "v1/quizzes/" + quiz + "/answer", new JsonObject
                    {
                        ["quizId"] = quiz,
                        ["submittedAnswers"] = new JsonArray(answers.Select(a => (JsonNode)new JsonObject { ["QuestionId"] = a.Item1, ["Answer"] = a.Item2.ToString() }).ToArray())
                    }.ToJsonString()).EnsureSuccessStatusCode();
            // Every item except the certificate must now be complete on the server.
            Assert.All(ServerCompletion(101).Values, v => Assert.Equal("100", v));

            items = OpenCourse("Customer care basics");
            Assert.All(items, i => Assert.False(i.IsLockedItem));
            TapCertificate();
            Assert.True(app.Phone.Tap("ViewCertificateBtn"));
            // The phone's Downloads folder as the fixture lays it out under its home.
            var file = Path.Combine(app.Home, "storage", "emulated", "0", "Download", "certificate-101.pdf");
            // Waits for a non-empty file, since the download finishes after the tap returns.
            Eventually(() => File.Exists(file) && new FileInfo(file).Length > 0, "the certificate in Downloads");
            // Reads the file as text just to check the PDF header at its start.
            Assert.StartsWith("%PDF", File.ReadAllText(file));
            Assert.Contains("(LessonsView)", app.Phone.Read());
            app.Phone.Back();
        }
    }
}
