/*
 * Drives the app's lesson forum on the fixture's phone and checks each outcome in three places:
 * the screen text, the local database through DBAbstractionLayer, and the server's forum API over
 * HTTP. Each test reaches the forum through OpenForum, which calls AtCourses, picks the course and
 * lesson rows with TapRow and taps the discussion entry. Wait polls the screen for up to 60
 * seconds. PostAs signs in to the server as another login and posts directly, so other learners'
 * comments appear without using the phone, while ServerPosts reads the forum back with the app's
 * own token. Posted texts carry a fresh GUID fragment so they cannot match posts from earlier
 * runs, and each test ends by pressing Back.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Plugin.Connectivity;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>Discuss a lesson: read its forum, post a comment, reply (on the forum and on the reply page).</summary>
    [Collection("App")]
    public class ForumTests
    {
        const string Course = "Customer care basics";
        const string Lesson = "Welcome to customer care";
        /// <summary>
        /// Id of the lesson titled Lesson; the database and server forum queries use it, so it must
        /// name the same lesson that OpenForum opens.
        /// </summary>
        const int LessonId = 11;
        /// <summary>
        /// Expected to be the forum's post with id "p1", which later tests use as the parent of
        /// replies.
        /// </summary>
        const string FirstComment = "Great start, the captions help.";

        /// <summary>
        /// Shared by every test in the "App" collection; it supplies the phone, the server address
        /// and WaitFor.
        /// </summary>
        readonly AppFixture app;

        public ForumTests(AppFixture app) { this.app = app; }

        [Fact]
        public void TheDiscussionEntryOpensTheLessonsCommentsAndStoresThem()
        {
            var screen = OpenForum(Course, Lesson);
            Assert.Contains("(ForumsView)", screen);
            Assert.Contains("[tap " + Lesson + "] #ForumTopicLabel", screen);
            Wait(FirstComment);
            // Shows that opening the forum also saved its comments locally, with "p1" holding
            // FirstComment.
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId), c => c.Id == "p1" && c.PostMessage == FirstComment);

            // Another learner's comment shows on pulling the list down.
            var other = "Demo " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A null parent makes a top-level comment; the open list does not show it until the
            // Pull below refreshes it.
            PostAs("demo", LessonId, other, null);
            Assert.True(app.Phone.Pull("CommentsList"));
            // Wait returns the whole screen, so this also checks that the refresh keeps the
            // earlier comment alongside the new one.
            Assert.Contains(FirstComment, Wait(other));
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId), c => c.PostMessage == other);
            app.Phone.Back();

            // A lesson nobody has discussed.
            OpenForum(Course, "Handling complaints");
            // An undiscussed lesson shows the empty-list message and nothing from the other
            // lesson's forum.
            screen = Wait(AppResource.NoCommentsData);
            Assert.DoesNotContain(FirstComment, screen);
            app.Phone.Back();
        }

        [Fact]
        public void ACommentIsSentToTheServerAndShown()
        {
            OpenForum(Course, Lesson);
            Wait(FirstComment);
            // Before anything is typed, the post icon's automation id is absent from the screen.
            Assert.DoesNotContain("#PostCommentAutomationID", app.Phone.Read());

            // Blank text shows no post icon: nothing to tap, nothing sent.
            app.Phone.Type("CommentEntryBox", "   ");
            Assert.DoesNotContain("#PostCommentAutomationID", app.Phone.Read());
            Assert.False(app.Phone.Tap("PostCommentIcon"));

            var text = "Comment " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Type("CommentEntryBox", text);
            Assert.Contains("#PostCommentAutomationID", app.Phone.Read());
            Assert.True(app.Phone.Tap("PostCommentIcon"));
            var screen = Wait("-- toast: " + AppResource.CommentSentText);
            Assert.Contains(text, screen);
            // An entry rendered with empty text shows the comment box was cleared after sending.
            Assert.Contains("[entry \"\" ", screen);

            var posts = ServerPosts(LessonId);
            // ParentPost must be present and JSON null for a top-level comment; GetProperty would
            // throw if the field were missing.
            Assert.Contains(posts, p => p.GetProperty("PostMessage").GetString() == text && p.GetProperty("ParentPost").ValueKind == JsonValueKind.Null);
            // Covers the earlier whitespace-only attempt: no blank message reached the server.
            Assert.DoesNotContain(posts, p => string.IsNullOrWhiteSpace(p.GetProperty("PostMessage").GetString()));
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId), c => c.PostMessage == text);
            app.Phone.Back();
        }

        [Fact]
        public void AReplyGoesWithItsParentOnTheForumAndOnTheReplyPage()
        {
            OpenForum(Course, Lesson);
            Wait(FirstComment);

            // Reply mode shows the comment replied to; closing it leaves a plain comment entry.
            Assert.True(app.Phone.Tap("PostedCommentReplyAutomationID"));
            var screen = app.Phone.Read();
            Assert.Contains("#CloseImgIcon", screen);
            // Splitting on FirstComment gives more than two pieces only if it appears at least
            // twice, once in the list and once in the reply banner; two occurrences give three
            // pieces.
            Assert.True(screen.Split(FirstComment).Length > 2, screen);
            Assert.True(app.Phone.Tap("CloseImgIcon"));
            Assert.DoesNotContain("#CloseImgIcon", app.Phone.Read());
            var comment = "Comment " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Type("CommentEntryBox", comment);
            app.Phone.Tap("PostCommentIcon");
            Wait("-- toast: " + AppResource.CommentSentText);
            // After reply mode is closed, the post goes out with a null parent, as a plain
            // comment.
            Assert.Contains(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == comment && p.GetProperty("ParentPost").ValueKind == JsonValueKind.Null);

            var reply = "Reply " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Tap("PostedCommentReplyAutomationID");
            app.Phone.Type("CommentEntryBox", reply);
            app.Phone.Tap("PostCommentIcon");
            screen = Wait("-- toast: " + AppResource.CommentSentText);
            Assert.Contains(reply, screen);
            // Reply mode closes by itself once the reply is sent.
            Assert.DoesNotContain("#CloseImgIcon", screen);
            Assert.Contains(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == reply && p.GetProperty("ParentPost").GetString() == "p1");
            // Locally a reply is stored inside its parent's RepliesList, not as a top-level
            // comment.
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId).Single(c => c.Id == "p1").RepliesList, r => r.PostMessage == reply);

            // "n Replies" opens the thread, where a reply is posted too.
            Assert.True(app.Phone.Tap("MoreCommentsButton"));
            screen = Wait("(ReplyViewPhone)");
            Assert.Contains(FirstComment, screen);
            Assert.Contains(reply, screen);
            var second = "Reply " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Tap("ReplyLabel");
            app.Phone.Type("CommentEntryBox", second);
            // The reply page uses its own post icon, PostReplyCommentIcon, not the forum's.
            Assert.True(app.Phone.Tap("PostReplyCommentIcon"));
            Wait(second);
            Assert.Contains(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == second && p.GetProperty("ParentPost").GetString() == "p1");

            // Back on the forum the thread shows its latest reply.
            app.Phone.Back();
            Wait("(ForumsView)");
            Wait(second);
            app.Phone.Back();
        }

        [Fact]
        public void OfflineTheForumShowsTheStoredCommentsAndAPostFailsWithTheNetworkError()
        {
            OpenForum(Course, Lesson);
            Wait(FirstComment);
            // Backs out to the lesson page so that the forum is opened again after the app goes
            // offline.
            app.Phone.Back();
            var text = "Offline " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The finally block restores the connection even if an assertion fails, because later
            // tests share the same fixture.
            CrossConnectivity.Current.IsConnected = false;
            try
            {
                app.Phone.Tap("commentBtn");
                var screen = Wait(FirstComment);
                // Offline, the forum shows the stored comments rather than the retrieve-failure
                // message.
                Assert.DoesNotContain(AppResource.CommentsRetrieveFailure, screen);
                app.Phone.Type("CommentEntryBox", text);
                app.Phone.Tap("PostCommentIcon");
                Wait("-- toast: " + AppResource.NetworkError);

                // The reply path is checked too; it ends in the same network-error toast.
                app.Phone.Tap("PostedCommentReplyAutomationID");
                app.Phone.Type("CommentEntryBox", text);
                app.Phone.Tap("PostCommentIcon");
                Wait("-- toast: " + AppResource.NetworkError);
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
            }
            // Neither offline attempt reached the server.
            Assert.DoesNotContain(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == text);
            app.Phone.Back();
        }

        [Fact]
        public void ACommentOrReplyTheServerRefusesShowsItsPostError()
        {
            OpenForum(Course, Lesson);
            Wait(FirstComment);
            // the server stores no post longer than 1000 characters and answers 400
            var text = "Long " + new string('x', 1000);
            app.Phone.Type("CommentEntryBox", text);
            app.Phone.Tap("PostCommentIcon");
            Wait("-- toast: " + AppResource.CommentPostError);

            app.Phone.Tap("PostedCommentReplyAutomationID");
            app.Phone.Type("CommentEntryBox", text);
            app.Phone.Tap("PostCommentIcon");
            // A refused reply uses a different error text from a refused comment.
            Wait("-- toast: " + AppResource.ReplyCommentPostError);

            // and on the thread's reply page, once another learner's reply makes the thread
            var reply = "Demo " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Posting a reply to "p1" as another user gives the thread a reply, and the Pull below
            // shows it so that MoreCommentsButton can be tapped.
            PostAs("demo", LessonId, reply, "p1");
            Assert.True(app.Phone.Pull("CommentsList"));
            Wait(reply);
            Assert.True(app.Phone.Tap("MoreCommentsButton"));
            Wait("(ReplyViewPhone)");
            app.Phone.Tap("ReplyLabel");
            app.Phone.Type("CommentEntryBox", text);
            Assert.True(app.Phone.Tap("PostReplyCommentIcon"));
            Wait("-- toast: " + AppResource.ReplyCommentPostError);
            app.Phone.Back();
            Wait("(ForumsView)");

            Assert.DoesNotContain(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == text);
            // The refused text must appear neither as a top-level comment nor inside any reply
            // list.
            Assert.DoesNotContain(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId),
                c => c.PostMessage == text || c.RepliesList.Any(r => r.PostMessage == text));
            app.Phone.Back();
        }

        [Fact]
        public void ANotificationAboutAReplyOpensTheForumWithThatThreadHighlighted()
        {
            OpenForum(Course, Lesson);
            Wait(FirstComment);
            var reply = "Demo " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // PostAs returns the new post's server id, which the highlight check below matches
            // against.
            var replyId = PostAs("demo", LessonId, reply, "p1");

            AtCourses();
            // Finds the bell by an icon file name starting with "bell" among the toolbar items of
            // the top screen and its ancestor pages; Activate fires it as a tap would.
            var bell = ToolbarItemsOf(Example.Screen.Top).First(t => (t.IconImageSource as Xamarin.Forms.FileImageSource)?.File?.StartsWith("bell") == true);
            ((Xamarin.Forms.IMenuItemController)bell).Activate();
            Wait("replied to your comment on " + Lesson);
            TapRow("NotificationsList", "replied to your comment on " + Lesson);
            var screen = Wait(reply);
            Assert.Contains("[tap " + Lesson + "] #ForumTopicLabel", screen);
            // Reads the list's bound items directly to inspect their IsHighlightSelectedItem
            // flags.
            var comments = (IEnumerable<ValdaRen.Model.ForumComment>)((Xamarin.Forms.ListView)Example.Screen.Find("CommentsList")).ItemsSource;
            // Each comment must be highlighted exactly when its replies include the new one, so
            // only the thread that got the reply lights up.
            Assert.All(comments, c => Assert.Equal(c.RepliesList.Any(r => r.Id == replyId), c.IsHighlightSelectedItem));
            // Guards against the previous check passing with nothing highlighted.
            Assert.Contains(comments, c => c.Id == "p1" && c.IsHighlightSelectedItem);
            // back to the notifications, then to the courses tab
            app.Phone.Back();
            app.Phone.Back();
        }

        static IEnumerable<Xamarin.Forms.ToolbarItem> ToolbarItemsOf(Xamarin.Forms.Element e)
        {
            // Climbs through Parent from the given element and yields each Page's items, nearest
            // page first; nothing runs until the result is enumerated.
            for (; e != null; e = e.Parent)
                if (e is Xamarin.Forms.Page p)
                    foreach (var t in p.ToolbarItems)
                        yield return t;
        }

        /// <summary>Posts on the lesson's forum as another user of the server, signed in through its sign-in page.</summary>
        string PostAs(string login, int lessonId, string message, string parent)
        {
            // Redirects are off so the sign-in response's Location header can be read instead of
            // followed.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var location = http.GetAsync(app.ServerUrl + "/ExternalAuthentication/Login?language=en-US&user=" + Uri.EscapeDataString(login)).Result.Headers.Location.ToString();
            // Takes the text after "access_token=" up to the next '&'; for example
            // "cb#access_token=abc&x=1" gives "abc".
            var token = location.Split("access_token=")[1].Split('&')[0];
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // A null parent serializes as JSON null, which makes a top-level post.
            var body = new StringContent(JsonSerializer.Serialize(new { PostMessage = message, ParentPost = parent }), System.Text.Encoding.UTF8, "application/json");
            // Blocks on Result because the caller is synchronous; the response body is expected to
            // be the created post.
            var json = http.PostAsync(app.ServerUrl + "/api/v1/lessons/" + lessonId + "/forums", body).Result.Content.ReadAsStringAsync().Result;
            return JsonDocument.Parse(json).RootElement.GetProperty("Id").GetString();
        }

        /// <summary>Opens the course from the courses tab, shows the lesson, and taps its discussion entry.</summary>
        string OpenForum(string course, string lesson)
        {
            AtCourses();
            Wait("[tap " + course + "] #CourseName");
            TapRow("CourseListView", course);
            Wait("#LessonTitle");
            // The lesson may already be shown as the tappable title; the row is tapped only if it
            // is not.
            if (!app.Phone.Read().Contains("[tap " + lesson + "] #LessonTitle"))
                TapRow("LessonsList", lesson);
            Wait("[tap " + lesson + "] #LessonTitle");
            Assert.True(app.Phone.Tap("commentBtn"));
            return Wait("#ForumTopicLabel");
        }

        /// <summary>The courses tab, once the app is past its start (loader, language list, sign-in); a loaded phone is slow.</summary>
        string AtCourses()
        {
            // Polls for up to 90 seconds, settling between reads: it taps Continue on the language
            // list, keeps waiting while MainPage or WelcomeView shows, and stops at any other
            // screen. On timeout it falls through to the fixture anyway.
            for (var until = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < until; app.Phone.Settle(100, 500))
            {
                var screen = app.Phone.Read();
                if (screen.Contains("#languageslistview"))
                    app.Phone.Tap("ContinueBtn");
                else if (!screen.Contains("(MainPage)") && !screen.Contains("(WelcomeView)"))
                    break;
            }
            // The fixture then brings up the courses tab, and the wait confirms its list is shown.
            app.AtCourses();
            return Wait("#CourseListView");
        }

        /// <summary>Runs the phone until the screen shows the text, with room for a loaded machine.</summary>
        string Wait(string text) => app.WaitFor(text, 60);

        /// <summary>Taps a list's row away from its labels' own taps, as a finger on the tile's empty part.</summary>
        void TapRow(string list, string text)
        {
            var view = (Xamarin.Forms.ListView)Example.Screen.Find(list);
            // Picks the first row that has a Label whose text contains the given text; First
            // throws if no row matches.
            var row = Example.Screen.Rows(view).First(r => Example.Screen.Controls(r.View).Any(c => (c.Item1 as Xamarin.Forms.Label)?.Text?.Contains(text) == true));
            // Raises the ListView's own row-tap for that cell, so the labels' own tap handlers do
            // not fire.
            view.NotifyRowTapped(row.Group, row.Index, row.Cell);
            // Lets the navigation started by the tap run before the caller reads the screen.
            app.Phone.Settle();
        }

        /// <summary>What the server holds for the lesson's forum, asked as the signed-in user.</summary>
        List<JsonElement> ServerPosts(int lessonId)
        {
            using var http = new HttpClient();
            // Uses the token stored for the app's signed-in user, so the server answers as that
            // user.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthData);
            var json = http.GetStringAsync(app.ServerUrl + "/api/v1/lessons/" + lessonId + "/forums").Result;
            // Clone detaches each element from the parsed document so the list stays usable on its
            // own.
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Select(e => e.Clone()).ToList();
        }
    }
}
