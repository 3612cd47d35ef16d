/*
 * Drives the example app through its course screens on the shared phone and checks each screen
 * against the stub server and the app's local database. Every test starts from AtCourses and reads
 * the screen through Screen and Phone.Read. Expected values come either from direct HTTP calls to
 * the server with the app's own token or from the database. The app, its sign-in and the server
 * are shared by the whole collection. Tests that change server data, credentials or connectivity
 * put them back in a finally block and end on a known page.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Windows.Input;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Model;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>My courses (CourseView), the catalogue and registering (UnRegisteredCoursesView), and search.</summary>
    [Collection("App")]
    public class CoursesTests
    {
        /// <summary>
        /// One phone and one server for the whole App collection. Sign-in, server registrations and
        /// the current page all carry from one test into the next.
        /// </summary>
        readonly AppFixture app;

        public CoursesTests(AppFixture app) { this.app = app; }

        /// <summary>Taps a course's tile beside its name (the name itself expands the title), i.e. its row in the list.</summary>
        bool TapCourse(string list, string name)
        {
            // The row is matched on the Name of its bound Course. NotifyRowTapped goes through the
            // ListView's own tap handling with the row's group, index and cell, as a user's tap
            // would.
            var view = (ListView)Screen.Find(list);
            var row = Screen.Rows(view).FirstOrDefault(r => (r.Item as Course)?.Name == name);
            // Returns false rather than throwing, so callers can assert that the course was listed
            // at all.
            if (row == null)
                return false;
            view.NotifyRowTapped(row.Group, row.Index, row.Cell);
            // Lets the app handle the tap before the caller reads the screen.
            app.Phone.Settle();
            return true;
        }

        /// <summary>The course names a list shows, in order.</summary>
        static string[] Courses(string list) =>
            Screen.Rows((ListView)Screen.Find(list)).Select(r => ((Course)r.Item).Name).ToArray();

        /// <summary>GET v1/Courses?RegistrationStatus=Registered on the server, as the signed-in user.</summary>
        JsonNode ServerRegistered()
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, app.ServerUrl + "/api/v1/Courses?RegistrationStatus=Registered");
            // Uses the token the app saved for its signed-in user. The answer is therefore what
            // the server holds for that user, whatever the app shows.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            return JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void MyCoursesShowByCategoryWithTheirCompletionAndOpenTheirLessons()
        {
            var screen = app.AtCourses();
            app.Phone.Settle(500);
            // The category list is reached by going two parents up from the course list and taking
            // the first ListView among that element's logical children, so it depends on how the
            // courses view nests them.
            var categories = ((IElementController)((Element)Screen.Find("CourseListView")).Parent.Parent).LogicalChildren.OfType<ListView>().First();
            var names = Screen.Rows(categories).Select(r => ((Category)r.Item).DisplayName).ToList();
            // The pseudo-category All Courses always heads the list, before the server's
            // categories.
            Assert.Equal(AppResource.AllCourses, names[0]);
            Assert.Contains("Retail", names);

            // each course the server has the user registered for, with the server's completion; saved in the database
            var server = ServerRegistered()["Courses"].AsArray();
            var saved = ClientAbstractionLayer.Instance().GetDefaultClient().GetAllCoursesFromDB();
            // The course list is sorted by name, so the server's names are sorted before
            // comparing.
            Assert.Equal(server.Select(c => (string)c["CourseName"]).OrderBy(n => n), Courses("CourseListView"));
            foreach (var course in server)
            {
                // The server sends the percentage as a string. It is parsed with the invariant
                // culture so the decimal point reads the same under any locale.
                var pct = double.Parse((string)course["CompletionPercentage"], System.Globalization.CultureInfo.InvariantCulture);
                var row = Screen.Rows((ListView)Screen.Find("CourseListView")).First(r => ((Course)r.Item).Name == (string)course["CourseName"]);
                var rowText = string.Join("\n", Screen.Controls(row.View).Select(c => (c.Item1 as Label)?.Text));
                // Below 100 the row shows the rounded percentage before the completed text, e.g.
                // 40 gives "40% " plus CourseProgressCompleted, and 66.7 gives "67% ". At 100 only
                // the completed text shows.
                Assert.Contains((pct < 100 ? Convert.ToInt32(pct) + "% " : "") + AppResource.CourseProgressCompleted, rowText);
                // The saved row must be registered and hold the server's completion, within 0.01
                // to allow for floating point.
                Assert.Contains(saved, c => c.Id == (int)course["ProductId"] && c.RegistrationStatus && Math.Abs(c.CompletionPercentage - pct) < 0.01);
            }

            // a category shows only its courses; All Courses shows them all again
            Assert.True(app.Phone.Tap("Retail"));
            // Retail filters the list to its two courses, in name order.
            Assert.Equal(new[] { "Customer care basics", "Store safety" }, Courses("CourseListView"));
            Assert.True(app.Phone.Tap(AppResource.AllCourses));
            Assert.Equal(server.Count, Courses("CourseListView").Length);

            Assert.True(TapCourse("CourseListView", "Store safety"));
            // Tapping a course opens its lessons on a new page; Back returns to the list for the
            // next test.
            screen = app.WaitFor("(LessonsView)");
            Assert.Contains("== Store safety", screen);
            Assert.Contains("Safety checklist", screen);
            app.Phone.Back();
            app.WaitFor("#CourseListView");
        }

        [Fact]
        public void MyCoursesShowWhatTheDatabaseHoldsThenWhatTheServerSendsAndSaveIt()
        {
            app.AtCourses();
            // Gives the app time to save what the server sent. Otherwise that save could overwrite
            // the value written below.
            app.Phone.Settle(2000); // the courses the server sent are saved
            var list = (ListView)Screen.Find("CourseListView");
            string Completion() => string.Join("\n", Screen.Controls(Screen.Rows(list).First(r => ((Course)r.Item).Name == "Store safety").View)
                .Select(c => (c.Item1 as Label)?.Text).Where(t => t?.EndsWith(AppResource.CourseProgressCompleted) == true));
            var server = double.Parse((string)ServerRegistered()["Courses"].AsArray().First(c => (int)c["ProductId"] == 102)["CompletionPercentage"],
                System.Globalization.CultureInfo.InvariantCulture);
            // Writes straight into the app's SQLite file in the Personal folder under the
            // fixture's HOME. Exactly one row, course 102, changes, so the database's value and
            // the server's can be told apart.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "valdarendb.db3")))
                Assert.Equal(1, db.Execute("UPDATE Course SET CompletionPercentage = ? WHERE Id = ?", 77, 102));

            // pull to refresh: the results the courses view gets, first the database's, then the server's
            var seen = new System.Collections.Generic.List<double>();
            // Records course 102's completion from each result the courses view gets, or -1 when
            // the result is null or lacks the course. The list is locked both where it is filled
            // and where it is read.
            Manager.ClientManager.ClientConstants.CourseResponseListener listener = (sender, e) =>
            {
                lock (seen)
                    seen.Add(e.Result?.FirstOrDefault(c => c.Id == 102)?.CompletionPercentage ?? -1);
            };
            // The manager and its ViewCourseListener event are found by name through reflection.
            // Renaming either fails this test at run time, not at build time.
            var manager = typeof(App).Assembly.GetType("ValdaRen.Manager.ClientManager.ClientCourseManager").GetProperty("Instance").GetValue(null);
            var results = manager.GetType().GetEvent("ViewCourseListener");
            results.AddEventHandler(manager, listener);
            try
            {
                Assert.True(app.Phone.Pull("CourseListView"));
                // Here the cast truncates, e.g. a server value of 64.7 expects "64% ".
                var expected = (server < 100 ? (int)server + "% " : "") + AppResource.CourseProgressCompleted;
                // Waits up to 20 seconds for the server's result. Timing out does not fail here;
                // the asserts below do.
                for (var until = System.DateTime.UtcNow.AddSeconds(20); !seen.Contains(server) && System.DateTime.UtcNow < until; )
                    app.Phone.Settle(100, 500);
                app.Phone.Settle();
                Assert.Equal(expected, Completion());
                Assert.False(list.IsRefreshing);
                lock (seen)
                {
                    // The database's 77 comes first, then the server's value replaces it.
                    Assert.Equal(77, seen.First());
                    Assert.Equal(server, seen.Last());
                }
            }
            finally
            {
                // Detaches the handler even when an assert fails, so the singleton manager keeps
                // no handler of this test.
                results.RemoveEventHandler(manager, listener);
            }
            // After the refresh the database again holds the server's completion.
            Assert.Equal(server, ClientAbstractionLayer.Instance().GetDefaultClient().GetAllCoursesFromDB().First(c => c.Id == 102).CompletionPercentage);
        }

        [Fact]
        public void ACourseThatLeavesOneOfItsTwoCategoriesKeepsItsLessons()
        {
            app.AtCourses();
            app.WaitFor("Store safety");
            var client = ClientAbstractionLayer.Instance().GetDefaultClient();
            var db = DBAbstractionLayer.Instance().GetDefaultDB();
            var loaded = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // Loads course 101's lessons into the database. Only a Success status completes the
            // task; any other status leaves Wait to time out after 30 seconds and fail the assert.
            client.GetCourseContentFromService(client.GetCourseDetails(101), (s, e) => { if (e.Status == EnumHelper.Status.Success) loaded.TrySetResult(true); });
            Assert.True(loaded.Task.Wait(System.TimeSpan.FromSeconds(30)));
            // Counts course 101's lessons as the database holds them, to compare after its
            // categories change.
            int Items() => db.GetCourseContent(client.GetCourseDetails(101)).CourseItems.Count;
            var items = Items();
            Assert.True(items > 0);
            // Asha takes Spreadsheet skills too, of Office skills, which lists Customer care basics as well when asked
            void OfficeLists(bool customerCare) => app.StartServerWith(data =>
            {
                // Office skills (category id 2, as Synced reads it) gets a copy of the first
                // category's first course, id 101. DeepClone is needed because a JsonNode can have
                // only one parent.
                if (customerCare)
                    data["Categories"][1]["Courses"].AsArray().Add(data["Categories"][0]["Courses"][0].DeepClone());
                // Asha is registered for 201 in every variant, so Office skills stays among her
                // registered categories until the default data returns.
                AppFixture.Asha(data)["Registered"].AsArray().Add(201);
            });
            // pull to refresh, until the database holds Office skills with those courses (none: not at all)
            void Synced(params int[] office)
            {
                Assert.True(app.Phone.Pull("CourseListView"));
                // Waits until the database's registered category 2 lists exactly the given ids in
                // sorted order. With no ids, the category must be gone or empty.
                NotificationsTests.Until(app, () => office.SequenceEqual(db.GetCategoriesByRegistrationStatus(EnumHelper.CourseRegistrationStatus.Registered)
                    .Where(c => c.Id == 2).SelectMany(c => c.categoryCourses).Select(c => c.Course.Id).OrderBy(id => id)), "Office skills synced");
            }
            try
            {
                OfficeLists(true);
                Synced(101, 201);
                // its link to Office skills goes
                OfficeLists(false);
                // Course 101 loses only its link to Office skills; its lessons must stay in the
                // database.
                Synced(201);
                Assert.Equal(items, Items());
                // Office skills goes, with both courses (Asha takes neither of its own)
                OfficeLists(true);
                Synced(101, 201);
                // The default data drops Office skills from Asha's registered categories, taking
                // both links with it.
                app.StartServer("--user", "asha");
                Synced();
                Assert.Equal(items, Items());
            }
            finally
            {
                // Restores the default server data and the course list so that later tests see the
                // standard state.
                app.StartServer("--user", "asha");
                app.Phone.Pull("CourseListView");
                app.WaitFor("Store safety");
            }
        }

        [Fact]
        public void AUserWithNoCourseIsToldNoCoursesWereFound()
        {
            app.AtCourses();
            // lena (stubs/Server/data.json) has no course: the server answers 204
            string fragment;
            // The redirect is not followed, so its Location header can be read. Its fragment
            // carries lena's tokens as "#access_token=...&refresh_token=...", split into name and
            // value pairs below.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                fragment = http.GetAsync(app.ServerUrl + "/ExternalAuthentication/Login?user=lena").Result.Headers.Location.Fragment;
            var tokens = fragment.TrimStart('#').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            var store = AccountStoreHelper.GetAccountStoreHelper();
            // Keeps Asha's tokens so the finally block can restore them.
            var (token, refresh) = (store.GetUserTokenFromAccount(), store.GetUserRefreshTokenFromAccount());
            store.SaveCredentials(tokens["access_token"], tokens["refresh_token"]);
            try
            {
                // GetAwaiter().GetResult rethrows the service's own exception rather than an
                // AggregateException, so its error info can be read.
                var error = Assert.ThrowsAny<System.Exception>(() => System.Threading.Tasks.Task.Run(() => ServiceAbstractionLayer.Instance().GetDefaultService().GetRegisteredCategoriesData()).GetAwaiter().GetResult());
                // GetErrorInfo gives the API and status code that ErrorHelper turns into the
                // message shown to the user.
                var info = (System.Tuple<ErrorHelper.EnumRestApi, ErrorHelper.StatusCodes>)error.GetType().GetMethod("GetErrorInfo").Invoke(error, null);
                Assert.Equal(string.Format(AppResource.CoursesNotFound, app.ServerUrl), ErrorHelper.GetErrorMessage(info.Item1, info.Item2));
            }
            finally
            {
                // Signs the app back in as Asha for the tests that follow.
                store.SaveCredentials(token, refresh);
            }
        }

        [Fact]
        public void TheCatalogueAddsACourseOnTheServerAndToMyCourses()
        {
            app.AtCourses();
            Assert.True(app.Phone.Tap(AutomationConstants.FindMoreCourses));
            var screen = app.WaitFor("#UnRegCourseList");
            Assert.Contains("== " + AppResource.FindMoreCourses, screen);
            // The catalogue lists its courses sorted by name.
            Assert.Equal(new[] { "Customer care basics", "Spreadsheet skills", "Store safety" }, Courses("UnRegCourseList"));
            Assert.True(app.Phone.Tap("Office skills"));
            Assert.Equal(new[] { "Spreadsheet skills" }, Courses("UnRegCourseList"));
            // Course 201 must not be registered yet, so the later check shows that Add registered
            // it.
            Assert.DoesNotContain(ServerRegistered()["Courses"].AsArray(), c => (int)c["ProductId"] == 201);

            // offline: the network alert, no popup
            try
            {
                // With connectivity off, tapping a course shows the network alert, titled with the
                // course's name, instead of the details popup. Connectivity is turned back on in
                // finally.
                CrossConnectivity.Current.IsConnected = false;
                Assert.True(TapCourse("UnRegCourseList", "Spreadsheet skills"));
                Assert.Equal("Spreadsheet skills", Phone.Dialog?.Title);
                Assert.Equal(AppResource.ServiceNetworkFailureRetry, Phone.Dialog.Message);
                Assert.True(app.Phone.Tap(AppResource.OKTitle));
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
            }

            // the details popup lists the lessons; Cancel registers nothing
            Assert.True(TapCourse("UnRegCourseList", "Spreadsheet skills"));
            screen = app.WaitFor("(CourseDetailsPopupView)");
            Assert.Contains("Getting started with sheets", screen);
            Assert.Contains("Formulas", screen);
            Assert.True(app.Phone.Tap(AppResource.Cancel));
            Assert.Contains("#UnRegCourseList", app.Phone.Read());
            // Cancel closes the popup, leaves the catalogue on screen and registers nothing on the
            // server.
            Assert.DoesNotContain(ServerRegistered()["Courses"].AsArray(), c => (int)c["ProductId"] == 201);

            // Add registers it on the server and in the database, and opens its lessons
            Assert.True(TapCourse("UnRegCourseList", "Spreadsheet skills"));
            app.WaitFor("(CourseDetailsPopupView)");
            Assert.True(app.Phone.Tap(AppResource.AddTxt));
            screen = app.WaitFor("(LessonsView)");
            Assert.Contains("== Spreadsheet skills", screen);
            // The registration stays on the server until the server is started anew.
            Assert.Contains(ServerRegistered()["Courses"].AsArray(), c => (int)c["ProductId"] == 201);
            Assert.Contains(ClientAbstractionLayer.Instance().GetDefaultClient().GetAllCoursesFromDB(), c => c.Id == 201 && c.RegistrationStatus);

            app.Phone.Back();
            screen = app.WaitFor("#UnRegCourseList");
            // Back on the catalogue, the new course is marked as added.
            Assert.Contains(AppResource.AddedTxt, screen);
            app.Phone.Back();
            app.WaitFor("#CourseListView");
            Assert.Contains("Spreadsheet skills", Courses("CourseListView"));
            // My courses now lists the course, and its category Office skills appears among the
            // category buttons.
            Assert.Contains("Office skills", app.Phone.Read());
        }

        [Fact]
        public void ACourseTheServerNoLongerHasCannotBeAdded()
        {
            app.AtCourses();
            Assert.True(app.Phone.Tap(AppResource.AddCoursesButtonText));
            app.WaitFor("#UnRegCourseList");
            // Runs the list's course command directly on a course with id 999 that the server
            // lacks, since the list has no row for such a course.
            var model = ((Element)Screen.Find("UnRegCourseList")).BindingContext;
            var courseClicked = (ICommand)model.GetType().GetProperty("CourseClickedCommand").GetValue(model);
            courseClicked.Execute(new Course { Id = 999, Name = "Withdrawn course" });
            app.Phone.Settle();
            Assert.Equal("Withdrawn course", Phone.Dialog?.Title);
            Assert.Equal(AppResource.CourseRegisterFailure, Phone.Dialog.Message);
            Assert.True(app.Phone.Tap(AppResource.OKTitle));
            // A failed registration shows only the alert and opens no details popup.
            Assert.DoesNotContain("(CourseDetailsPopupView)", app.Phone.Read());
            app.Phone.Back();
            app.WaitFor("#CourseListView");
        }

        [Fact]
        public void SearchFiltersByNameAsksTheServerOnReturnAndClearsBackToAll()
        {
            app.AtCourses();
            Assert.True(app.Phone.Tap(AutomationConstants.FindMoreCourses));
            app.WaitFor("#UnRegCourseList");
            var all = Courses("UnRegCourseList");
            var search = (Entry)Screen.Find(AutomationConstants.SearchTextEntryAutomationId);

            // typing filters the shown courses by name, without the category buttons
            search.Text = "SHEET";
            app.Phone.Settle();
            var screen = app.Phone.Read();
            Assert.Contains(string.Format(AppResource.SearchResults, "SHEET"), screen);
            Assert.DoesNotContain("[button Office skills]", screen);
            Assert.Equal(new[] { "Spreadsheet skills" }, Courses("UnRegCourseList"));
            search.Text = "";
            app.Phone.Settle();
            Assert.Equal(all, Courses("UnRegCourseList"));
            Assert.Contains("[button Office skills]", app.Phone.Read());

            // return asks the server, which finds the course through its lesson "Handling complaints"
            Assert.True(app.Phone.Type(AutomationConstants.SearchTextEntryAutomationId, "complaints"));
            Assert.Contains(string.Format(AppResource.SearchResults, "complaints"), app.Phone.Read());
            Assert.Equal(new[] { "Customer care basics" }, Courses("UnRegCourseList"));
            // a course several of whose lessons hold the term shows once
            Assert.True(app.Phone.Type(AutomationConstants.SearchTextEntryAutomationId, "in"));
            // "in" matches every course, each shown once; the comparison ignores order.
            Assert.Equal(all.OrderBy(n => n), Courses("UnRegCourseList").OrderBy(n => n));

            Assert.True(app.Phone.Type(AutomationConstants.SearchTextEntryAutomationId, "nothing like this"));
            screen = app.Phone.Read();
            Assert.Contains(AppResource.FindMoreCoursesInvalidSearchMsg, screen);
            // With nothing found, the message shows and no course rows remain.
            Assert.DoesNotContain("#CourseName", screen);

            // the search icon, now the clear icon beside the entry, shows all courses again
            Assert.True(app.Phone.Tap("close_icon_white.svg"));
            Assert.Equal("", search.Text);
            Assert.Contains("[tap search_white.svg]", app.Phone.Read());
            Assert.Equal(all, Courses("UnRegCourseList"));
            Assert.DoesNotContain(AppResource.FindMoreCoursesInvalidSearchMsg, app.Phone.Read());
            app.Phone.Back();
            app.WaitFor("#CourseListView");
        }
    }
}
