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
        const int LessonId = 11;
        const string FirstComment = "Great start, the captions help.";

        readonly AppFixture app;

        public ForumTests(AppFixture app) { this.app = app; }

        [Fact]
        public void TheDiscussionEntryOpensTheLessonsCommentsAndStoresThem()
        {
            var screen = OpenForum(Course, Lesson);
            Assert.Contains("(ForumsView)", screen);
            Assert.Contains("[tap " + Lesson + "] #ForumTopicLabel", screen);
            Assert.Contains(FirstComment, app.WaitFor(FirstComment));
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId), c => c.Id == "p1" && c.PostMessage == FirstComment);
            app.Phone.Back();

            // A lesson nobody has discussed.
            OpenForum(Course, "Handling complaints");
            screen = app.WaitFor(AppResource.NoCommentsData);
            Assert.DoesNotContain(FirstComment, screen);
            app.Phone.Back();
        }

        [Fact]
        public void ACommentIsSentToTheServerAndShown()
        {
            OpenForum(Course, Lesson);
            app.WaitFor(FirstComment);
            Assert.DoesNotContain("#PostCommentAutomationID", app.Phone.Read());

            // Blank text shows no post icon: nothing to tap, nothing sent.
            app.Phone.Type("CommentEntryBox", "   ");
            Assert.DoesNotContain("#PostCommentAutomationID", app.Phone.Read());
            Assert.False(app.Phone.Tap("PostCommentIcon"));

            var text = "Comment " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Type("CommentEntryBox", text);
            Assert.Contains("#PostCommentAutomationID", app.Phone.Read());
            Assert.True(app.Phone.Tap("PostCommentIcon"));
            var screen = app.WaitFor("-- toast: " + AppResource.CommentSentText);
            Assert.Contains(text, screen);
            Assert.Contains("[entry \"\" ", screen);

            var posts = ServerPosts(LessonId);
            Assert.Contains(posts, p => p.GetProperty("PostMessage").GetString() == text && p.GetProperty("ParentPost").ValueKind == JsonValueKind.Null);
            Assert.DoesNotContain(posts, p => string.IsNullOrWhiteSpace(p.GetProperty("PostMessage").GetString()));
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId), c => c.PostMessage == text);
            app.Phone.Back();
        }

        [Fact]
        public void ARepliesGoesWithItsParentOnTheForumAndOnTheReplyPage()
        {
            OpenForum(Course, Lesson);
            app.WaitFor(FirstComment);

            // Reply mode shows the comment replied to; closing it leaves a plain comment entry.
            Assert.True(app.Phone.Tap("PostedCommentReplyAutomationID"));
            var screen = app.Phone.Read();
            Assert.Contains("#CloseImgIcon", screen);
            Assert.True(screen.Split(FirstComment).Length > 2, screen);
            Assert.True(app.Phone.Tap("CloseImgIcon"));
            Assert.DoesNotContain("#CloseImgIcon", app.Phone.Read());

            var reply = "Reply " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Tap("PostedCommentReplyAutomationID");
            app.Phone.Type("CommentEntryBox", reply);
            app.Phone.Tap("PostCommentIcon");
            screen = app.WaitFor("-- toast: " + AppResource.CommentSentText);
            Assert.Contains(reply, screen);
            Assert.DoesNotContain("#CloseImgIcon", screen);
            Assert.Contains(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == reply && p.GetProperty("ParentPost").GetString() == "p1");
            Assert.Contains(DBAbstractionLayer.Instance().GetDefaultDB().GetForumCommentsForLesson(LessonId).Single(c => c.Id == "p1").RepliesList, r => r.PostMessage == reply);

            // "n Replies" opens the thread, where a reply is posted too.
            Assert.True(app.Phone.Tap("MoreCommentsButton"));
            screen = app.WaitFor("(ReplyViewPhone)");
            Assert.Contains(FirstComment, screen);
            Assert.Contains(reply, screen);
            var second = "Reply " + Guid.NewGuid().ToString("N").Substring(0, 8);
            app.Phone.Tap("ReplyLabel");
            app.Phone.Type("CommentEntryBox", second);
            Assert.True(app.Phone.Tap("PostReplyCommentIcon"));
            app.WaitFor(second);
            Assert.Contains(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == second && p.GetProperty("ParentPost").GetString() == "p1");

            // Back on the forum the thread shows its latest reply.
            app.Phone.Back();
            screen = app.WaitFor("(ForumsView)");
            Assert.Contains(second, screen);
            app.Phone.Back();
        }

        [Fact]
        public void OfflineTheForumShowsTheStoredCommentsAndAPostFailsWithTheNetworkError()
        {
            OpenForum(Course, Lesson);
            app.WaitFor(FirstComment);
            app.Phone.Back();
            var text = "Offline " + Guid.NewGuid().ToString("N").Substring(0, 8);
            CrossConnectivity.Current.IsConnected = false;
            try
            {
                app.Phone.Tap("commentBtn");
                var screen = app.WaitFor(FirstComment);
                Assert.DoesNotContain(AppResource.CommentsRetrieveFailure, screen);
                app.Phone.Type("CommentEntryBox", text);
                app.Phone.Tap("PostCommentIcon");
                app.WaitFor("-- toast: " + AppResource.NetworkError);

                app.Phone.Tap("PostedCommentReplyAutomationID");
                app.Phone.Type("CommentEntryBox", text);
                app.Phone.Tap("PostCommentIcon");
                app.WaitFor("-- toast: " + AppResource.NetworkError);
            }
            finally
            {
                CrossConnectivity.Current.IsConnected = true;
            }
            Assert.DoesNotContain(ServerPosts(LessonId), p => p.GetProperty("PostMessage").GetString() == text);
            app.Phone.Back();
        }

        /// <summary>Opens the course from the courses tab, shows the lesson, and taps its discussion entry.</summary>
        string OpenForum(string course, string lesson)
        {
            AtCourses();
            TapRow("CourseListView", course);
            app.WaitFor("#LessonTitle");
            if (!app.Phone.Read().Contains("[tap " + lesson + "] #LessonTitle"))
                TapRow("LessonsList", lesson);
            app.WaitFor("[tap " + lesson + "] #LessonTitle");
            Assert.True(app.Phone.Tap("commentBtn"));
            return app.WaitFor("#ForumTopicLabel");
        }

        /// <summary>The courses tab, once the app has left its first loader (the language list or the courses).</summary>
        string AtCourses()
        {
            for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; app.Phone.Settle(100, 500))
            {
                var screen = app.Phone.Read();
                if (!screen.Contains("Please wait") || screen.Contains("#languageslistview") || screen.Contains("#CourseListView"))
                    break;
            }
            return app.AtCourses();
        }

        /// <summary>Taps a list's row away from its labels' own taps, as a finger on the tile's empty part.</summary>
        void TapRow(string list, string text)
        {
            var view = (Xamarin.Forms.ListView)Example.Screen.Find(list);
            var row = Example.Screen.Rows(view).First(r => Example.Screen.Controls(r.View).Any(c => (c.Item1 as Xamarin.Forms.Label)?.Text == text));
            view.NotifyRowTapped(row.Group, row.Index, row.Cell);
            app.Phone.Settle();
        }

        /// <summary>What the server holds for the lesson's forum, asked as the signed-in user.</summary>
        List<JsonElement> ServerPosts(int lessonId)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthData);
            var json = http.GetStringAsync(app.ServerUrl + "/api/v1/lessons/" + lessonId + "/forums").Result;
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Select(e => e.Clone()).ToList();
        }
    }
}
