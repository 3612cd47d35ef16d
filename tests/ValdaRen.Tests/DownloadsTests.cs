/*
 * Drives the running app through the shared AppFixture to test downloading one lesson, downloading
 * a whole course through the queue, and the Downloads screen. Each test checks both what the phone
 * shows and the lesson records stored through SyncManager and the client. A test usually starts
 * with Forget, which deletes the lessons' files and records, and then taps its way to the screen
 * it needs. Connectivity is switched through CrossConnectivity. A download that hangs comes from
 * SilentHost, which points a lesson's link at a local socket that never answers. The app keeps its
 * state between tests, so finally blocks restore changed links and queue entries, reconnect, and
 * go back.
 */
using System.Net;
using System.Net.Sockets;
using Plugin.Connectivity;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>
    /// Downloading a lesson (its download icon), a whole course (the toolbar item and the queue), and the
    /// Downloads screen of the side menu.
    /// </summary>
    [Collection("App")]
    public class DownloadsTests
    {
        /// <summary>
        /// These are the isLocal values the tests compare against: Local once a lesson's file is
        /// stored, Online after a failed download or a deletion.
        /// </summary>
        const int Local = 3, Online = 1;

        readonly AppFixture app;

        public DownloadsTests(AppFixture app) { this.app = app; }

        [Fact]
        public void DownloadingALessonStoresItsFileAndItOpensFromTheFileOffline()
        {
            Forget(12);
            OpenCourse("Customer care basics");
            TapRow("LessonsList", "Handling complaints");
            TapQuick("DownloadImage");
            app.WaitFor("Downloaded");
            // Screen.Top is the page now shown. Its view model is read by reflection, so the
            // property name must match the real one.
            var model = Screen.Top.BindingContext;
            // A finished download reports its progress as 1.0, not 100.
            Assert.Equal(1.0, model.GetType().GetProperty("DownloadProgress").GetValue(model));

            var lesson = Lesson(12);
            Assert.Equal(Local, lesson.isLocal);
            Assert.Contains("Handling complaints", File.ReadAllText(lesson.LocalPath));
            // The file lands under the fixture's fresh HOME folder, so each run starts with no
            // stored files.
            Assert.StartsWith(app.Home, lesson.LocalPath);
            app.Phone.Back();

            // the status bar's notification of the finished download opens Downloads, and goes
            Assert.Contains("-- notification: Handling complaints: " + StringConstants.NotificationDownloadDoneMsg, app.Phone.Read());
            // Tapping the status bar notification opens Downloads and removes the notification
            // from the screen text.
            Assert.True(app.Phone.TapNotification("Handling complaints"));
            Assert.DoesNotContain("-- notification: Handling complaints", app.WaitFor("(DownloadsView)"));
            app.Phone.Back();

            // While offline, the stored lesson must open from its local path and show no
            // connection message. The finally block reconnects so that later tests do not run
            // offline.
            CrossConnectivity.Current.IsConnected = false;
            try
            {
                OpenCourse("Customer care basics");
                TapRow("LessonsList", "Handling complaints");
                var viewer = (PDFViewer)Screen.Find("ExternalWebView");
                Assert.Equal(lesson.LocalPath, viewer.Source);
                Assert.DoesNotContain(AppResource.CheckInternetMsg, app.Phone.Read());
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
                app.Phone.Back();
            }
        }

        [Fact]
        public void ALessonWithNoDownloadLinkOrAFailedDownloadShowsTheFailureAndStaysOnline()
        {
            Forget(12);
            OpenCourse("Customer care basics");
            TapRow("LessonsList", "Handling complaints");
            // This is the CourseItem of the open lesson page. Changing its LessonData below
            // changes the link the download icon uses, without touching the stored lesson.
            var shown = (CourseItem)Screen.Top.BindingContext.GetType().GetProperty("CourseItem").GetValue(Screen.Top.BindingContext);
            Assert.Equal(12, shown.Id);
            var link = Lesson(12).LessonDownloadUrl;
            try
            {
                // Two failures in turn: no link at all, then a link to a server file that does not
                // exist. Each must show the failure dialog and leave the lesson stored as Online
                // with no path.
                foreach (var broken in new[] { null, app.ServerUrl + "/files/lessons/101/missing.pdf" })
                {
                    shown.LessonData.LessonDownloadUrl = broken;
                    TapQuick("DownloadImage");
                    var screen = app.WaitFor("-- dialog: " + AppResource.DownloadFailedTitle);
                    Assert.Contains(AppResource.DownloadFailedMsg, screen);
                    app.Phone.Tap(AppResource.OKTitle);
                    Assert.DoesNotContain(AppResource.Downloaded, app.Phone.Read());
                    Assert.Equal(Online, Lesson(12).isLocal);
                    Assert.Null(Lesson(12).LocalPath);
                }
                // The failed fetch of the missing file leaves no file behind in the app's folder
                // under HOME.
                Assert.False(File.Exists(Path.Combine(app.Home, ".config", "SkillZen", "missing.pdf")));
            }
            finally
            {
                // The link is restored both on the shown item and in the stored lesson, because
                // later tests download this lesson again.
                shown.LessonData.LessonDownloadUrl = link;
                var stored = Lesson(12);
                stored.LessonDownloadUrl = link;
                Client.SetLessonDetails(stored, 12);
                app.Phone.Back();
            }
        }

        [Fact]
        public void AnExpiredLinkIsRenewedBeforeTheDownloadWhichFetchesTheLessonsOwnFile()
        {
            // the slides lesson downloads as its PDF, a file of its own; both links the lesson holds have expired
            Forget(25);
            OpenCourse("Store safety"); // the device holds the course's items, whose status is then set
            app.Phone.Back();
            // The status is set on the server after the course's items are on the device, and the
            // course is then reopened so that its list is built again.
            SetStatus("completed", 21, 22, 24);
            SetStatus("notCompleted", 25);
            OpenCourse("Store safety");
            TapRow("LessonsList", "Evacuation plan");
            var shown = Item(25).LessonData;
            // Only the query of each link is replaced and the path is kept. After renewal, the
            // download must therefore still fetch the lesson's own PDF file.
            shown.LessonContentUrl = shown.LessonContentUrl.Split('?')[0] + "?se=2000-01-01T00%3A00%3A00Z&sig=0";
            shown.LessonDownloadUrl = shown.LessonDownloadUrl.Split('?')[0] + "?se=2000-01-01T00%3A00%3A00Z&sig=0";
            TapQuick("DownloadImage");
            app.WaitFor("Downloaded");
            var lesson = Lesson(25);
            Assert.Equal(Local, lesson.isLocal);
            Assert.EndsWith("evacuation-plan.pdf", lesson.LocalPath);
            // Every PDF file begins with %PDF, so this shows that the PDF itself was saved rather
            // than the content page.
            Assert.StartsWith("%PDF", File.ReadAllText(lesson.LocalPath));
            app.Phone.Back();
        }

        [Fact]
        public void DownloadingACourseAsksThenQueuesItAndStoresEachOfItsLessons()
        {
            Forget(21, 22);
            OpenCourse("Store safety");
            var progress = new List<(int, int)>();
            // Progress messages arrive on other threads, hence the lock. Each lesson should report
            // 100 once its file is stored.
            MessagingCenter.Subscribe<ViewerEventArgs>(this, "CourseProgressLessonWise", e => { lock (progress) progress.Add((e.Id, e.Progress)); });
            TapQuick(AppResource.DownloadCourse);
            var screen = app.WaitFor(AppResource.DownloadCourseConfirmMessage);
            Assert.Contains("[button " + AppResource.Cancel + "]", screen);
            Assert.True(Screen.Tap(AppResource.DownloadCourse));
            app.WaitFor(AppResource.CourseDownloadSuccessMsg);

            foreach (var id in new[] { 21, 22 })
                Assert.True(File.Exists(Lesson(id).LocalPath) && Lesson(id).isLocal == Local, "lesson " + id);
            // After the course is stored, the page keeps a single toolbar item, which shows the
            // downloaded-course icon.
            var toolbar = Assert.Single(((Page)Screen.Top).ToolbarItems);
            Assert.Equal("downloaded_course_toolbaritem.png", ((FileImageSource)toolbar.IconImageSource).File);
            // The queue check gives the queued course's id, as in the tests below, or -1 when no
            // course is queued. The test waits until the course has left the queue before it stops
            // listening for progress.
            WaitUntil(() => Client.CheckShouldAllowDownloadCourseFromDB() == -1);
            MessagingCenter.Unsubscribe<ViewerEventArgs>(this, "CourseProgressLessonWise");
            Assert.Contains((21, 100), progress);
            Assert.Contains((22, 100), progress);
            app.Phone.Back();
        }

        [Fact]
        public void ALostConnectionShowsTheDownloadErrorAndRetryResumesTheCourse()
        {
            Forget(21, 22);
            OpenCourse("Store safety");
            // Lesson 21's file now comes from a host that never answers, so the course download
            // stays on that lesson until the connection drops.
            var silent = new SilentHost(21);
            try
            {
                TapQuick(AppResource.DownloadCourse);
                app.WaitFor(AppResource.DownloadCourseConfirmMessage);
                Assert.True(Screen.Tap(AppResource.DownloadCourse));
                app.WaitFor(AppResource.NotificationDownloading);

                CrossConnectivity.Current.IsConnected = false;
                // Dropping the held connection while the phone is offline makes the running
                // download fail.
                silent.Dispose();
                var screen = app.WaitFor(AppResource.DownloadErrorTitle);
                Assert.DoesNotContain(AppResource.NotificationDownloading, screen);
                // The course stays queued after the error, which is what Retry resumes.
                Assert.Equal(102, Client.CheckShouldAllowDownloadCourseFromDB());
                Assert.NotEqual(Local, Lesson(21).isLocal);
                // the failed pass stored the lesson as it had it; the connection back gives the file its own host
                silent.Dispose();

                // With the connection back, Retry must store both of the course's lessons.
                CrossConnectivity.Current.IsConnected = true;
                Assert.True(Screen.Tap(AppResource.Retry));
                app.WaitFor(AppResource.CourseDownloadSuccessMsg);
                Assert.Equal(Local, Lesson(21).isLocal);
                Assert.Equal(Local, Lesson(22).isLocal);
                WaitUntil(() => Client.CheckShouldAllowDownloadCourseFromDB() == -1);
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
                silent.Dispose();
                // Takes the course off the queue in case the test stopped early, because another
                // queued course blocks any new one.
                Client.RemoveCourseEntryFromDownloadQueue(new DownloadQueue { CourseId = 102, DownloadFullCourse = true });
                app.Phone.Back();
            }
        }

        [Fact]
        public void WhileACourseIsQueuedAnotherCannotBeAndCancelTakesItOffTheQueue()
        {
            Forget(21, 22);
            OpenCourse("Store safety");
            // the first lesson's file comes from a host that answers nothing, so the course stays downloading
            var silent = new SilentHost(21);
            try
            {
                TapQuick(AppResource.DownloadCourse);
                app.WaitFor(AppResource.DownloadCourseConfirmMessage);
                Assert.True(Screen.Tap(AppResource.DownloadCourse));
                app.WaitFor(AppResource.NotificationDownloading);
                // While the course downloads, the queue check returns the queued course's id.
                Assert.Equal(102, Client.CheckShouldAllowDownloadCourseFromDB());
                app.Phone.Back();

                OpenCourse("Customer care basics");
                TapQuick(AppResource.DownloadCourse);
                // With one course queued, asking for another shows the Oops dialog. After OK, no
                // popup stays open.
                var screen = app.WaitFor("-- dialog: " + AppResource.Oops);
                Assert.Contains(AppResource.CannotDownloadCourseMsg, screen);
                app.Phone.Tap(AppResource.OKTitle);
                Assert.Null(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.FirstOrDefault());
                app.Phone.Back();

                OpenCourse("Store safety");
                app.WaitFor(AppResource.NotificationDownloading);
                // Cancel, confirmed with Yes, takes the course off the queue: the toolbar shows
                // the download item again and the half-done lesson is not stored as Local.
                TapQuick(AppResource.Cancel);
                app.WaitFor(AppResource.CancelDownloadMsg);
                Assert.True(Screen.Tap(AppResource.YesTitle));
                screen = app.WaitFor("[toolbar " + AppResource.DownloadCourse + "]");
                Assert.DoesNotContain(AppResource.NotificationDownloading, screen);
                Assert.Equal(-1, Client.CheckShouldAllowDownloadCourseFromDB());
                Assert.NotEqual(Local, Lesson(21).isLocal);
            }
            finally
            {
                silent.Dispose();
                Client.RemoveCourseEntryFromDownloadQueue(new DownloadQueue { CourseId = 102, DownloadFullCourse = true });
                app.Phone.Back();
            }
        }

        [Fact]
        public void DownloadsListsTheLessonsByCourseOpensThemAndDeletesThemAfterAsking()
        {
            AtCourses();
            // Downloads the lesson only if an earlier test has not left it stored, because tests
            // share the app and may run in any order.
            if (SyncManager.GetLessonDetails(12).FirstOrDefault()?.isLocal != Local)
            {
                OpenCourse("Customer care basics");
                TapRow("LessonsList", "Handling complaints");
                TapQuick("DownloadImage");
                WaitUntil(() => Lesson(12).isLocal == Local);
                app.Phone.Back();
            }
            var path = Lesson(12).LocalPath;
            OpenDownloads();
            app.Phone.Tap("Customer care basics");
            app.WaitFor("Handling complaints");

            // Tapping a stored lesson in Downloads opens its course's lessons page, and Back
            // returns to Downloads.
            Assert.True(app.Phone.Tap("Handling complaints"));
            app.WaitFor("== Customer care basics (LessonsView)");
            app.Phone.Back();
            app.WaitFor("== " + AppResource.DownloadsMenuTitle);
            app.Phone.Tap("Customer care basics");
            app.WaitFor("Handling complaints");

            // Cancelling the delete dialog keeps both the lesson's record and its file.
            Assert.True(TapDelete("Handling complaints"));
            app.WaitFor("-- dialog: " + AppResource.DeleteLessonAlertTitle);
            app.Phone.Tap(AppResource.Cancel);
            Assert.Contains("Handling complaints", app.Phone.Read());
            Assert.Equal(Local, Lesson(12).isLocal);
            Assert.True(File.Exists(path));

            // every downloaded lesson is deleted, course by course, then the empty state shows
            for (int i = 0; i < 10 && !app.Phone.Read().Contains(AppResource.NoDownloadsHeaderMessage); i++)
            {
                // When no delete icon shows, a course name is tapped instead to show its lessons.
                // At most ten rounds are allowed, and WaitFor below then fails if the empty state
                // never shows.
                if (app.Phone.Tap("delete.svg"))
                {
                    app.WaitFor("-- dialog: " + AppResource.DeleteLessonAlertTitle);
                    app.Phone.Tap(AppResource.Delete);
                }
                else
                    Assert.True(app.Phone.Tap("Customer care basics") || app.Phone.Tap("Store safety"));
            }
            app.WaitFor(AppResource.NoDownloadsHeaderMessage);
            // The file is removed after the record, so the test waits for it. The record then
            // reads Online with no path.
            WaitUntil(() => !File.Exists(path));
            Assert.Equal(Online, Lesson(12).isLocal);
            Assert.Null(Lesson(12).LocalPath);
            app.Phone.Back();
        }

        [Fact]
        public void ADownloadedOfficeLessonOrZipIsHandedToTheInstalledViewerAndWithNoneTheMessageShows()
        {
            Forget(14, 24);
            SetStatus("completed", 21, 22);
            SetStatus("notCompleted", 14, 24);
            // Each case gives the course, the lesson title, its id and the MIME type the viewer
            // must be handed.
            foreach (var (course, title, id, type) in new[] {
                ("Store safety", "Spill report form", 24, "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
                // a zip is kept unpacked: its index page is what there is to view
                ("Customer care basics", "Interactive store tour", 14, "text/html") })
            {
                OpenCourse(course);
                TapRow("LessonsList", title);
                TapQuick("DownloadImage");
                app.WaitFor("Downloaded");
                app.Phone.Back();

                OpenCourse(course);
                TapRow("LessonsList", title);
                // Waits until the reopened lesson's item shows it fully complete, then taps view.
                WaitUntil(() => Item(id).CompletionPercentage == 100);
                // The viewer is installed only for this tap. The second tap below, with no viewer,
                // must show the no-app message and keep the lesson stored.
                using (new Viewer())
                    TapQuick(AppResource.ViewLessonTxt);
                var (file, mime) = Viewed();
                Assert.Equal(type, mime);
                Assert.Contains(title, File.ReadAllText(file));
                Assert.Contains(AppResource.Downloaded, app.Phone.Read());
                Assert.Equal(Local, Lesson(id).isLocal);

                TapQuick(AppResource.ViewLessonTxt);
                app.WaitFor(AppResource.NoAppToOpenFileMsg);
                app.Phone.Tap(AppResource.OKTitle);
                Assert.Equal(Local, Lesson(id).isLocal);
                app.Phone.Back();
            }
        }

        [Fact]
        public void DownloadsHandsAnOfficeFileToTheViewerThenOpensItsLessonAndWithNoneTheMessageShows()
        {
            AtCourses();
            // Stores the office lesson first if no earlier test left it downloaded, after marking
            // 21 and 22 completed as the test above does.
            if (Lesson(24).isLocal != Local)
            {
                SetStatus("completed", 21, 22);
                OpenCourse("Store safety");
                TapRow("LessonsList", "Spill report form");
                TapQuick("DownloadImage");
                WaitUntil(() => Lesson(24).isLocal == Local);
                app.Phone.Back();
            }
            OpenDownloads();
            app.Phone.Tap("Store safety");
            app.WaitFor("Spill report form");

            // With no viewer installed, tapping the lesson shows the no-app message and Downloads
            // stays open.
            Assert.True(app.Phone.Tap("Spill report form"));
            app.WaitFor(AppResource.NoAppToOpenFileMsg);
            app.Phone.Tap(AppResource.OKTitle);
            Assert.Contains("== " + AppResource.DownloadsMenuTitle, app.Phone.Read());

            // With a viewer installed, the file is handed to it and the lesson's course page then
            // opens.
            using (new Viewer())
                Assert.True(app.Phone.Tap("Spill report form"));
            var (file, mime) = Viewed();
            Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", mime);
            Assert.Contains("Spill report form", File.ReadAllText(file));
            app.WaitFor("== Store safety (LessonsView)");
            app.Phone.Back();
            app.WaitFor("== " + AppResource.DownloadsMenuTitle);
            app.Phone.Back();
        }

        /// <summary>An app on the phone that views files of every type, until disposed.</summary>
        sealed class Viewer : IDisposable
        {
            public Viewer() { Android.Content.PM.PackageManager.Install("com.example.viewer", "*/*"); }

            public void Dispose() { Android.Content.PM.PackageManager.Uninstall("com.example.viewer"); }
        }

        /// <summary>The file the last activity started was handed to view (through the chooser), and its type.</summary>
        static (string file, string type) Viewed()
        {
            // The last started activity must be a chooser that wraps a view intent on a content
            // URI from the app's file provider. The prefix is stripped, the rest unescaped and a
            // slash put in front. For example, home%2Fa.docx after the prefix gives /home/a.docx.
            var chooser = Android.Content.Context.StartedActivities.Last();
            Assert.Equal(Android.Content.Intent.ActionChooser, chooser.Action);
            var view = (Android.Content.Intent)chooser.Extras.Get(Android.Content.Intent.ExtraIntent);
            Assert.Equal(Android.Content.Intent.ActionView, view.Action);
            return ("/" + Uri.UnescapeDataString(view.Data.ToString().Substring("content://com.valdaren.app.fileprovider/".Length)), view.Type);
        }

        /// <summary>Sets lessons' status on the server through the app's own call.</summary>
        static void SetStatus(string status, params int[] ids) =>
            Task.Run(() => Client.UpdateCourseModuleStatus(new Model.T.ModulesList
            {
                courseModuleStatus = ids.Select(id => new Model.T.CourseModule { id = id, type = "lesson", status = status }).ToList()
            })).Wait();

        /// <summary>
        /// Looks the item up in the lesson list now on screen, and fails if the list or the id is
        /// absent.
        /// </summary>
        static CourseItem Item(int id) =>
            ((ListView)Screen.Find("LessonsList")).ItemsSource.Cast<CourseItem>().First(i => i.Id == id);

        /// <summary>
        /// A host that takes the connection for a lesson's file and answers nothing (a download that
        /// hangs); disposing it drops the connection and gives the lesson its own link back.
        /// </summary>
        sealed class SilentHost : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which then goes into the lesson's link.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly List<Socket> held = new List<Socket>();
            readonly int lessonId;
            readonly string link;
            bool disposed;

            public SilentHost(int lessonId)
            {
                this.lessonId = lessonId;
                listener.Start();
                // Only one connection is accepted. Hold keeps that socket open without reading
                // from it or answering, so the download waits.
                listener.BeginAcceptSocket(Hold, null);
                var lesson = Lesson(lessonId);
                link = lesson.LessonDownloadUrl;
                lesson.LessonDownloadUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + Path.GetFileName(new Uri(link).AbsolutePath);
                Client.SetLessonDetails(lesson, lessonId);
            }

            void Hold(IAsyncResult result)
            {
                // A stopped listener makes EndAcceptSocket throw ObjectDisposedException, which is
                // ignored.
                try { lock (held) held.Add(listener.EndAcceptSocket(result)); }
                catch (ObjectDisposedException) { }
            }

            /// <summary>Drops the connection (once) and gives the lesson its own link back (each time).</summary>
            public void Dispose()
            {
                // Dispose may be called more than once, as in the retry test. The connection is
                // dropped only the first time, but the link is restored on every call.
                if (!disposed)
                {
                    disposed = true;
                    listener.Stop();
                    lock (held) held.ForEach(s => s.Dispose());
                }
                var lesson = Lesson(lessonId);
                lesson.LessonDownloadUrl = link;
                Client.SetLessonDetails(lesson, lessonId);
            }
        }

        static Manager.ClientManager.IClientConfigurationManager Client => ClientAbstractionLayer.Instance().GetDefaultClient();

        /// <summary>
        /// Single fails when the lesson's record is missing or duplicated.
        /// </summary>
        static Lesson Lesson(int id) => SyncManager.GetLessonDetails(id).Single();

        /// <summary>Makes the lessons not downloaded, as if never fetched: no record of a file, and no file.</summary>
        void Forget(params int[] ids)
        {
            AtCourses();
            // Clears any course left queued by an earlier test before the files are deleted.
            Client.RemoveCourseEntryFromDownloadQueue(new DownloadQueue { CourseId = 102, DownloadFullCourse = true });
            foreach (var id in ids)
            {
                // Only lessons with a stored path are deleted. A missing record, or one with no
                // file, is skipped.
                if (SyncManager.GetLessonDetails(id).FirstOrDefault() is Lesson lesson && lesson.LocalPath != null)
                {
                    File.Delete(lesson.LocalPath);
                    DBAbstractionLayer.Instance().GetDefaultDB().DeleteDownloadedLesson(lesson);
                }
            }
        }

        /// <summary>Opens a course from the courses tab by tapping its row.</summary>
        void OpenCourse(string name)
        {
            AtCourses();
            app.WaitFor(name); // on a fresh start the list fills from the server after the tab shows
            TapRow("CourseListView", name);
            app.WaitFor("== " + name + " (LessonsView)");
            app.WaitFor("#LessonsList");
            // the content from the database, then from the server, each selects the course's last lesson
            app.Phone.Settle(1000);
        }

        void OpenDownloads()
        {
            AtCourses();
            ((MasterDetailPage)Application.Current.MainPage).IsPresented = true;
            // Settling lets the side menu open before Downloads is tapped.
            app.Phone.Settle();
            app.Phone.Tap("Downloads");
            app.WaitFor("== " + AppResource.DownloadsMenuTitle);
        }

        /// <summary>The courses tab, once the app has started (the language screen or the courses show).</summary>
        void AtCourses()
        {
            // Waits up to a minute for any screen the tests know. If the language screen shows, it
            // is left and the course list is given 90 seconds to appear. The fixture's AtCourses
            // then goes back to the courses tab.
            WaitUntil(() => app.Phone.Read() is var s && (s.Contains("#languageslistview") || s.Contains("#CourseListView") || s.Contains("(LessonsView)")
                || s.Contains("(DownloadsView)")), 60);
            if (app.Phone.Read().Contains("#languageslistview"))
            {
                app.Phone.Tap("ContinueBtn");
                WaitUntil(() => app.Phone.Read().Contains("#CourseListView"), 90);
            }
            app.AtCourses();
        }

        /// <summary>Taps a list's row by its item's title (not a label in it), briefly letting the app run.</summary>
        void TapRow(string list, string title)
        {
            var view = (ListView)Screen.Find(list);
            // Rows with a negative Index are skipped. A row matches either a lesson's title or a
            // course's name, so this works on both lists.
            var row = Screen.Rows(view).First(r => r.Index >= 0 && ((r.Item as CourseItem)?.Title == title || (r.Item as Course)?.Name == title));
            // Raises the list's row tap directly, as a finger on that row would.
            view.NotifyRowTapped(row.Group, row.Index, row.Cell);
            app.Phone.Settle(100, 1000);
        }

        /// <summary>
        /// Taps and lets the app run only briefly: an opened lesson that is already complete counts down
        /// to the next one, which a full settle would wait out.
        /// </summary>
        void TapQuick(string what)
        {
            Assert.True(Screen.Tap(what), what);
            app.Phone.Settle(100, 1000);
        }

        /// <summary>Taps the delete icon on the row of that title: the icons of the rows above it come first on screen.</summary>
        bool TapDelete(string title)
        {
            var screen = app.Phone.Read();
            // Counts the delete icons that come before the title on screen. With two [tap
            // delete.svg] markers ahead of the title, Split gives three parts, so 3 is passed to
            // Tap.
            return app.Phone.Tap("delete.svg", screen.Substring(0, screen.IndexOf(title)).Split("[tap delete.svg]").Length);
        }

        void WaitUntil(Func<bool> done, int seconds = 20)
        {
            // Settles the phone between checks, and fails the test with "timed out" once the time
            // is up.
            for (var until = DateTime.UtcNow.AddSeconds(seconds); !done(); app.Phone.Settle(100, 500))
                Assert.True(DateTime.UtcNow < until, "timed out");
        }
    }
}
