// Stands in for the app's backend (part of stubs/Server): every call the app makes, each doing its work
// from what it is sent and from the state kept in memory. Routes match without regard to case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ValdaRen.Server
{
    public sealed class Backend
    {
        /// <summary>HttpContext.Items key of the request path before it was unescaped.</summary>
        public const string PathAsSent = "PathAsSent";

        /// <summary>The sign-in of this user (--user cancel) is cancelled on the sign-in page.</summary>
        public const string CancelUser = "cancel";

        /// <summary>Nobody signs in (--user none): the sign-in page waits for the user.</summary>
        public const string NoUser = "none";

        private static readonly string[] SignedExtensions = { ".doc", ".docx", ".ppt", ".pptx", ".xls", ".xlsx", ".pdf", ".epub", ".html" };
        private static readonly string[] NotificationStatusNames = { "Unread", "Read", "ActionPerformed" };
        private static readonly string[] Providers = { "AADHAAR", "EMAIL", "PHONE", "AZUREAD", "KAIZALA", "ALL" };
        /// <summary>The longest post the forum stores, as its message column holds.</summary>
        private const int MaxPostLength = 1000;
        private static readonly JsonDocumentOptions Lenient = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        private readonly object gate = new object();
        private readonly DataFile data;
        private readonly string defaultUser;
        private readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);
        private readonly Dictionary<int, UserState> users = new Dictionary<int, UserState>();
        private readonly Dictionary<string, TokenInfo> accessTokens = new Dictionary<string, TokenInfo>();
        private readonly Dictionary<string, UserState> refreshTokens = new Dictionary<string, UserState>();
        private readonly Dictionary<string, ServedFile> files = new Dictionary<string, ServedFile>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ForumPost> forumPosts;
        private readonly List<NotificationData> notifications;
        private int nextPostId = 1;
        private int nextNotificationId;

        public Backend(DataFile data, string defaultUser)
        {
            this.data = data;
            this.defaultUser = string.IsNullOrEmpty(defaultUser) ? data.DefaultUser : defaultUser;
            var now = TruncateToSeconds(DateTime.UtcNow);
            foreach (var user in data.Users)
            {
                var state = new UserState { User = user };
                state.Registered.UnionWith(user.Registered);
                foreach (var pair in user.Profile)
                {
                    state.Profile[pair.Key] = pair.Value?.DeepClone();
                }
                users[user.UserId] = state;
            }
            forumPosts = data.ForumPosts;
            foreach (var post in forumPosts)
            {
                post.DatePosted = now - post.Age;
            }
            notifications = data.Notifications;
            foreach (var notification in notifications)
            {
                notification.CreateDateTime = now - notification.Age;
            }
            nextNotificationId = notifications.Select(n => n.NotificationId).DefaultIfEmpty(0).Max() + 1;
            foreach (var item in Courses().SelectMany(c => c.Items).Where(i => i.ItemType == "Lesson"))
            {
                if (item.File != null)
                {
                    files[item.File] = Files.ForLesson(item.File, item.Title, item.Description);
                }
                if (item.Download != null)
                {
                    files[item.Download] = Files.ForLesson(item.Download, item.Title, item.Description);
                }
                if (item.TextTrack != null)
                {
                    files[item.TextTrack] = Files.ForLesson(item.TextTrack, item.Title, item.Description);
                }
                if (item.Url != null && !IsAbsolute(item.Url))
                {
                    files[item.Url] = Files.ForLesson(item.Url, item.Title, item.Description);
                }
            }
            if (data.PrivacyUrl != null && !IsAbsolute(data.PrivacyUrl))
            {
                files[data.PrivacyUrl] = Files.ForLesson(data.PrivacyUrl, "Privacy statement", "What the learning service keeps about you: your profile, your course progress, your answers and your posts.");
            }
        }

        public void Map(WebApplication app)
        {
            // Sign-in service stand-in and token refresh.
            app.MapGet("/ExternalAuthentication/Login", Login);
            app.MapGet("/ExternalAuthentication/Redirect", () => Results.Content(Files.Html("Signed in", "You can return to the app."), "text/html; charset=utf-8"));
            app.MapPost("/api/v1/ExternalAuthToken/RefreshToken/{provider}", RefreshToken);

            // Catalogue, my courses, course content.
            app.MapGet("/api/v1/Courses", (HttpContext ctx) => Call(ctx, user => GetCourses(ctx, user)));
            app.MapGet("/api/v1/Courses/{courseId:int}/Metadata", (HttpContext ctx, int courseId) => Call(ctx, user => GetMetadata(ctx, courseId)));
            app.MapPost("/api/v1/Courses/{courseId:int}/Register", (HttpContext ctx, int courseId) => Call(ctx, user => Register(user, courseId)));
            app.MapGet("/api/v2/Courses/{courseId:int}/Content", (HttpContext ctx, int courseId) => Call(ctx, user => GetContent(ctx, user, courseId)));
            app.MapPut("/api/v1/Courses/Status", Async((HttpContext ctx) => CallWithBody(ctx, (user, body) => UpdateStatus(user, body))));
            app.MapGet("/api/v1/Courses/{courseId:int}/Lesson", (HttpContext ctx, int courseId) => Call(ctx, user => GetLessonUrls(ctx, user, courseId)));
            app.MapGet("/api/v1/Courses/{courseId:int}/Token", (HttpContext ctx, int courseId) => Call(ctx, user => GetVideoToken(user, courseId)));
            app.MapGet("/api/v1/Courses/{courseId:int}/Certificate", (HttpContext ctx, int courseId) => Call(ctx, user => GetCertificate(ctx, user, courseId)));
            app.MapPost("/api/v1/lessons/{lessonId:int}/sasurl", (HttpContext ctx, int lessonId) => CallWithBody(ctx, (user, body) => RefreshLessonUrl(ctx, user, lessonId, body)));
            app.MapGet("/api/v1/content", (HttpContext ctx) => Call(ctx, user => Search(ctx)));

            // Quizzes and exams.
            app.MapPost("/api/v1/quizzes/{quizId:int}/answer", (HttpContext ctx, int quizId) => CallWithBody(ctx, (user, body) => SubmitAnswers(user, quizId, body)));
            app.MapPost("/api/v1/quizzes/{quizId:int}/UserImages", (HttpContext ctx, int quizId) => CallWithForm(ctx, (user, form) => StoreExamImage(user, quizId, form)));

            // Forums.
            app.MapGet("/api/v1/lessons/{lessonId:int}/forums", (HttpContext ctx, int lessonId) => Call(ctx, user => GetForum(ctx, lessonId)));
            app.MapPost("/api/v1/lessons/{lessonId:int}/forums", (HttpContext ctx, int lessonId) => CallWithBody(ctx, (user, body) => PostForum(ctx, user, lessonId, body)));

            // Notifications and announcements.
            app.MapGet("/api/v1/notifications", (HttpContext ctx) => Call(ctx, user => GetNotifications(ctx, user)));
            app.MapPut("/api/v1/notifications", Async((HttpContext ctx) => CallWithBody(ctx, (user, body) => UpdateNotifications(user, body))));

            // Profile.
            app.MapGet("/api/v2/Profile", (HttpContext ctx) => Call(ctx, user => Results.Json(new { ProfileFields = ProfileFields(ctx, user) })));
            app.MapPut("/api/v1/Profile", Async((HttpContext ctx) => CallWithBody(ctx, (user, body) => UpdateProfile(ctx, user, body))));
            app.MapPost("/api/v1/Profile/Picture", Async((HttpContext ctx) => CallWithForm(ctx, (user, form) => StorePicture(ctx, user, form))));

            // LinkedIn's job calls (StringConstants.RecommendedJobUrl and LinkedInApiUrl point here).
            app.MapGet("/v2/recommendedJobs", (HttpContext ctx) => Call(ctx, user => GetJobs(ctx, user)));
            app.MapPost("/v2/basicJobApplications", Async((HttpContext ctx) => CallWithBody(ctx, (user, body) => ApplyJob(user, body))));

            // The files the API lists: lesson files, images, profile pictures, certificates, pages.
            app.MapGet("/files/{**path}", (HttpContext ctx, string path) => GetFile(ctx, path));
        }

        #region Tokens and sign-in

        /// <summary>Keeps a handler that takes only the HttpContext from being taken for a RequestDelegate, whose result is dropped.</summary>
        private static Delegate Async(Func<HttpContext, Task<IResult>> handler)
        {
            return handler;
        }

        private IResult Login(HttpContext ctx)
        {
            var login = (string)ctx.Request.Query["user"];
            if (string.IsNullOrEmpty(login))
            {
                login = defaultUser;
            }
            if (login == NoUser)
            {
                // Nobody signs in: the sign-in page stays, waiting.
                return Results.Content(Files.Html("Sign in", "Sign in with your work account."), "text/html; charset=utf-8");
            }
            if (login == CancelUser)
            {
                // The user cancels on the sign-in page: the service goes back to the app without a token.
                return Results.Redirect(RedirectUrl(ctx));
            }
            lock (gate)
            {
                var user = users.Values.FirstOrDefault(u => string.Equals(u.User.Login, login, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    // The app's UserIdNotWhiteListedErrorCode, also in the description the browser reports.
                    return Results.Redirect(RedirectUrl(ctx) + "#error=1379&error_description=" + Uri.EscapeDataString("1379: User " + login + " is not registered"));
                }
                user.Language = ctx.Request.Query["language"];
                var (access, refresh) = IssueTokens(user);
                return Results.Redirect(RedirectUrl(ctx) + "#access_token=" + access + "&refresh_token=" + refresh
                    + "&token_type=bearer&expires_in=" + ((int)(data.AccessTokenMinutes * 60)).ToString(CultureInfo.InvariantCulture));
            }
        }

        private async Task<IResult> RefreshToken(HttpContext ctx, string provider)
        {
            var body = await ReadBody(ctx);
            if (!Providers.Contains(provider, StringComparer.OrdinalIgnoreCase))
            {
                return Results.Json(new { Message = "Unknown identity provider " + provider }, statusCode: 400);
            }
            var refresh = Property(ParseObject(body), "RefreshToken")?.ToString();
            lock (gate)
            {
                if (refresh == null || !refreshTokens.TryGetValue(refresh, out var user))
                {
                    return Results.Json(new { Message = "Unknown refresh token" }, statusCode: 401);
                }
                refreshTokens.Remove(refresh);
                var (access, newRefresh) = IssueTokens(user);
                return Results.Json(new { AccessToken = access, RefreshToken = newRefresh, ExpiresIn = (int)(data.AccessTokenMinutes * 60) });
            }
        }

        /// <summary>The redirect page beside the login page, on the path the app asked for ({BaseURL}/ExternalAuthentication/Redirect).</summary>
        private static string RedirectUrl(HttpContext ctx)
        {
            var path = ctx.Items[PathAsSent] as string ?? ctx.Request.Path.Value;
            return BaseUrl(ctx) + path.Substring(0, path.LastIndexOf('/') + 1) + "Redirect";
        }

        private (string, string) IssueTokens(UserState user)
        {
            var access = NewToken();
            var refresh = NewToken();
            accessTokens[access] = new TokenInfo { User = user, Expires = DateTime.UtcNow.AddMinutes(data.AccessTokenMinutes) };
            refreshTokens[refresh] = user;
            return (access, refresh);
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>The user of the bearer token, or null when the token is missing, unknown or expired.</summary>
        private UserState Authenticate(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var token = header.Substring(7).Trim();
            if (!accessTokens.TryGetValue(token, out var info))
            {
                return null;
            }
            if (info.Expires <= DateTime.UtcNow)
            {
                accessTokens.Remove(token);
                return null;
            }
            return info.User;
        }

        private IResult Call(HttpContext ctx, Func<UserState, IResult> handler)
        {
            lock (gate)
            {
                var user = Authenticate(ctx);
                if (user == null)
                {
                    ctx.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                    return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
                }
                return handler(user);
            }
        }

        private async Task<IResult> CallWithBody(HttpContext ctx, Func<UserState, JsonNode, IResult> handler)
        {
            var body = await ReadBody(ctx);
            return Call(ctx, user =>
            {
                JsonNode node;
                try
                {
                    node = JsonNode.Parse(body, null, Lenient);
                }
                catch (JsonException ex)
                {
                    return Results.Json(new { Message = "The body is not JSON: " + ex.Message }, statusCode: 400);
                }
                return handler(user, node);
            });
        }

        private async Task<IResult> CallWithForm(HttpContext ctx, Func<UserState, IFormCollection, IResult> handler)
        {
            if (!ctx.Request.HasFormContentType)
            {
                return Call(ctx, user => Results.Json(new { Message = "multipart/form-data expected" }, statusCode: 400));
            }
            var form = await ctx.Request.ReadFormAsync();
            return Call(ctx, user => handler(user, form));
        }

        #endregion

        #region Courses

        private IEnumerable<CourseData> Courses()
        {
            return data.Categories.SelectMany(c => c.Courses).DistinctBy(c => c.ProductId);
        }

        private CourseData FindCourse(int courseId)
        {
            return Courses().FirstOrDefault(c => c.ProductId == courseId);
        }

        private CourseData CourseOfItem(int itemId, string itemType)
        {
            return Courses().FirstOrDefault(c => c.Items.Any(i => i.Id == itemId && i.ItemType == itemType));
        }

        private static bool ItemDone(UserState user, ItemData item)
        {
            if (item.ItemType == "Lesson")
            {
                return user.CompletedLessons.Contains(item.Id);
            }
            return user.Quizzes.TryGetValue(item.Id, out var quiz) && quiz.Passed;
        }

        private static double Completion(UserState user, CourseData course)
        {
            var items = course.Items.Where(i => i.ItemType != "Certificate").ToList();
            if (items.Count == 0)
            {
                return 0;
            }
            return Math.Round(100.0 * items.Count(i => ItemDone(user, i)) / items.Count, 2);
        }

        private object CourseJson(HttpContext ctx, UserState user, CourseData course)
        {
            return new
            {
                course.ProductId,
                course.CourseName,
                course.CourseDescription,
                CourseImage = Resolve(ctx, course.CourseImage),
                CourseItemCount = course.Items.Count(i => i.ItemType != "Certificate"),
                CompletionPercentage = Completion(user, course).ToString(CultureInfo.InvariantCulture),
                IsRegistered = user.Registered.Contains(course.ProductId)
            };
        }

        /// <summary>GET v1/Courses: the catalogue (Categories) and the user's courses (Courses); RegistrationStatus filters the categories.</summary>
        private IResult GetCourses(HttpContext ctx, UserState user)
        {
            string status = ctx.Request.Query["RegistrationStatus"];
            Func<CourseData, bool> filter;
            if (string.IsNullOrEmpty(status))
            {
                filter = c => true;
            }
            else if (string.Equals(status, "Registered", StringComparison.OrdinalIgnoreCase))
            {
                filter = c => user.Registered.Contains(c.ProductId);
            }
            else if (string.Equals(status, "UnRegistered", StringComparison.OrdinalIgnoreCase))
            {
                filter = c => !user.Registered.Contains(c.ProductId);
            }
            else
            {
                return Results.Json(new { Message = "Unknown RegistrationStatus " + status }, statusCode: 400);
            }
            var categories = data.Categories
                .Select(category => new
                {
                    category.CategoryId,
                    category.CategoryName,
                    category.CategoryDescription,
                    CategoryImage = Resolve(ctx, category.CategoryImage),
                    Courses = category.Courses.Where(filter).Select(c => CourseJson(ctx, user, c)).ToList()
                })
                .Where(category => category.Courses.Count > 0)
                .ToList();
            if (categories.Count == 0)
            {
                return Results.NoContent();
            }
            var myCourses = Courses().Where(c => user.Registered.Contains(c.ProductId)).Select(c => CourseJson(ctx, user, c)).ToList();
            return Results.Json(new { Categories = categories, Courses = myCourses });
        }

        private IResult GetMetadata(HttpContext ctx, int courseId)
        {
            var course = FindCourse(courseId);
            if (course == null)
            {
                return NotFound("course", courseId);
            }
            return Results.Json(new
            {
                CourseId = course.ProductId,
                course.CourseName,
                course.CourseDescription,
                CourseImage = Resolve(ctx, course.CourseImage),
                CourseItems = course.Items.Where(i => i.ItemType != "Certificate").Select(i => i.Title).ToList()
            });
        }

        private IResult Register(UserState user, int courseId)
        {
            var course = FindCourse(courseId);
            if (course == null)
            {
                return NotFound("course", courseId);
            }
            if (user.Registered.Add(courseId))
            {
                Notify(user, 0, "You are enrolled in " + course.CourseName + ".", new JsonObject { ["CourseId"] = courseId, ["CourseName"] = course.CourseName });
            }
            return Results.Json(new { CourseId = courseId, IsRegistered = true });
        }

        private IResult NotRegistered(int courseId)
        {
            return Results.Json(new { Message = "Not registered for course " + courseId }, statusCode: 403);
        }

        /// <summary>GET v2/Courses/{id}/Content: lessons, quizzes and the certificate item, with the user's progress.</summary>
        private IResult GetContent(HttpContext ctx, UserState user, int courseId)
        {
            var course = FindCourse(courseId);
            if (course == null)
            {
                return NotFound("course", courseId);
            }
            if (!user.Registered.Contains(courseId))
            {
                return NotRegistered(courseId);
            }
            var items = new JsonArray();
            int order = 0;
            foreach (var item in course.Items)
            {
                order++;
                if (item.ItemType == "Lesson")
                {
                    items.Add(new JsonObject
                    {
                        ["ItemType"] = "Lesson",
                        ["DisplayOrder"] = order,
                        ["CompletionPercentage"] = ItemDone(user, item) ? "100" : "0",
                        ["Data"] = LessonJson(ctx, item)
                    });
                }
                else if (item.ItemType == "Quiz")
                {
                    items.Add(new JsonObject
                    {
                        ["ItemType"] = "Quiz",
                        ["DisplayOrder"] = order,
                        ["CompletionPercentage"] = ItemDone(user, item) ? "100" : "0",
                        ["Data"] = QuizJson(user, item)
                    });
                }
                else if (item.ItemType == "Certificate")
                {
                    user.Certificates.TryGetValue(courseId, out var certificate);
                    items.Add(new JsonObject
                    {
                        ["ItemType"] = "Certificate",
                        ["DisplayOrder"] = order,
                        ["Data"] = new JsonObject
                        {
                            ["URL"] = certificate == null ? null : FileUrl(ctx, certificate),
                            ["Availability"] = course.CertificateAvailability
                        }
                    });
                }
            }
            return Results.Json(new JsonObject { ["LearningFlowType"] = course.LearningFlowType, ["CourseItems"] = items });
        }

        private JsonObject LessonJson(HttpContext ctx, ItemData item)
        {
            var url = item.File != null ? LessonFileUrl(ctx, item.File) : Resolve(ctx, item.Url);
            string textTracks = null;
            if (item.TextTrack != null)
            {
                textTracks = new JsonObject
                {
                    ["textTracks"] = new JsonArray(new JsonObject
                    {
                        ["kind"] = "captions",
                        ["src"] = FileUrl(ctx, item.TextTrack),
                        ["srclang"] = "en",
                        ["label"] = "English"
                    })
                }.ToJsonString();
            }
            return new JsonObject
            {
                ["Id"] = item.Id,
                ["Title"] = item.Title,
                ["Description"] = item.Description,
                ["ThumbnailUrl"] = FileUrl(ctx, "images/lesson-" + item.Id + ".png"),
                ["Url"] = url,
                ["DownloadUrl"] = item.Download != null ? LessonFileUrl(ctx, item.Download) : url,
                ["AuxPdfUrl"] = null,
                ["AuxPptUrl"] = null,
                ["AuxVideoUrl"] = null,
                ["AuxWordUrl"] = null,
                ["AuxZipUrl"] = null,
                ["TotalDuration"] = item.TotalDuration,
                ["Tags"] = item.Tags,
                ["IsChild"] = false,
                ["FileType"] = item.FileType,
                ["VideoTextTracks"] = textTracks
            };
        }

        private static JsonObject QuizJson(UserState user, ItemData item)
        {
            user.Quizzes.TryGetValue(item.Id, out var state);
            bool exam = item.QuizType == "Exam";
            var questions = new JsonArray();
            foreach (var question in item.Questions)
            {
                bool? correct = state != null && state.LastCorrect.TryGetValue(question.Id, out var c) ? c : (bool?)null;
                questions.Add(new JsonObject
                {
                    ["Id"] = question.Id,
                    ["QuestionTypeId"] = question.QuestionTypeId,
                    ["QuestionContent"] = question.QuestionContent,
                    ["AnswerOptions"] = JsonSerializer.Serialize(question.Options),
                    // Exams are graded here only: their answers stay on the server.
                    ["Answer"] = exam ? null : question.Answer.ToString(CultureInfo.InvariantCulture),
                    ["IsCorrect"] = exam ? null : correct,
                    ["IsShuffleAnswers"] = false
                });
            }
            return new JsonObject
            {
                ["QuizData"] = new JsonObject
                {
                    ["Id"] = item.Id,
                    ["Title"] = item.Title,
                    ["Description"] = item.Description,
                    ["TotalScore"] = item.Questions.Count.ToString(CultureInfo.InvariantCulture),
                    ["QuestionIds"] = string.Join(",", item.Questions.Select(q => q.Id)),
                    ["StartTime"] = null,
                    ["EndTime"] = null,
                    ["IsCertificationKc"] = item.IsCertificationKc,
                    ["IsShuffleQuestions"] = false,
                    ["MaxQuestionsOnShuffle"] = 0,
                    ["IsAnswerCorrectnessHidden"] = exam,
                    ["MessageOnQuizEnd"] = item.MessageOnQuizEnd ?? string.Empty,
                    ["ReminderBeforeDays"] = 0,
                    ["IsSurvey"] = false,
                    ["QuizType"] = item.QuizType,
                    ["PassingPercent"] = item.PassingPercent.ToString(CultureInfo.InvariantCulture),
                    ["Score"] = (state?.BestScore ?? 0).ToString(CultureInfo.InvariantCulture),
                    ["NumOfAttempts"] = item.NumOfAttempts,
                    ["NumOfUserAttempts"] = state?.Attempts ?? 0
                },
                ["Questions"] = questions
            };
        }

        /// <summary>PUT v1/Courses/Status: {"courseModuleStatus":[{"id":11,"status":"completed"}]}.</summary>
        private IResult UpdateStatus(UserState user, JsonNode body)
        {
            var list = Property(body as JsonObject, "courseModuleStatus") as JsonArray;
            if (list == null)
            {
                return Results.Json(new { courseModuleResponseList = (object)null, Message = "courseModuleStatus expected" }, statusCode: 400);
            }
            var results = new List<object>();
            var touched = new HashSet<CourseData>();
            foreach (var entry in list.OfType<JsonObject>())
            {
                int id = ToInt(Property(entry, "id")) ?? 0;
                string status = Property(entry, "status")?.ToString();
                var course = CourseOfItem(id, "Lesson");
                bool ok = course != null && user.Registered.Contains(course.ProductId)
                    && (string.Equals(status, "completed", StringComparison.OrdinalIgnoreCase) || string.Equals(status, "notCompleted", StringComparison.OrdinalIgnoreCase));
                if (ok)
                {
                    if (string.Equals(status, "completed", StringComparison.OrdinalIgnoreCase))
                    {
                        user.CompletedLessons.Add(id);
                    }
                    else
                    {
                        user.CompletedLessons.Remove(id);
                    }
                    touched.Add(course);
                }
                results.Add(new { id, status = ok ? "Success" : "Failure" });
            }
            foreach (var course in touched)
            {
                NotifyIfCompleted(user, course);
            }
            return Results.Json(new { courseModuleResponseList = results });
        }

        private void NotifyIfCompleted(UserState user, CourseData course)
        {
            if (Completion(user, course) >= 100 && !notifications.Any(n => n.UserId == user.User.UserId && n.Action == 2 && (int?)n.Details?["CourseId"] == course.ProductId))
            {
                Notify(user, 2, "You completed " + course.CourseName + ".", new JsonObject { ["CourseId"] = course.ProductId, ["CourseName"] = course.CourseName });
            }
        }

        /// <summary>GET v1/Courses/{id}/Lesson: a fresh URL for each lesson file of the course.</summary>
        private IResult GetLessonUrls(HttpContext ctx, UserState user, int courseId)
        {
            var course = FindCourse(courseId);
            if (course == null)
            {
                return NotFound("course", courseId);
            }
            if (!user.Registered.Contains(courseId))
            {
                return NotRegistered(courseId);
            }
            return Results.Json(course.Items.Where(i => i.ItemType == "Lesson" && i.File != null)
                .Select(i => new { LessonId = i.Id, LessonDownloadURL = LessonFileUrl(ctx, i.File) }).ToList());
        }

        /// <summary>POST v1/lessons/{id}/sasurl: {"BlobUrl": url of one of the lesson's files} gives a fresh URL for that file.</summary>
        private IResult RefreshLessonUrl(HttpContext ctx, UserState user, int lessonId, JsonNode body)
        {
            var course = CourseOfItem(lessonId, "Lesson");
            if (course == null)
            {
                return NotFound("lesson", lessonId);
            }
            if (!user.Registered.Contains(course.ProductId))
            {
                return NotRegistered(course.ProductId);
            }
            var lesson = course.Items.First(i => i.Id == lessonId && i.ItemType == "Lesson");
            var blobUrl = Property(body as JsonObject, "BlobUrl")?.ToString();
            var path = blobUrl != null && Uri.TryCreate(blobUrl, UriKind.Absolute, out var uri) ? Uri.UnescapeDataString(uri.AbsolutePath) : null;
            var file = new[] { lesson.File, lesson.Download }.FirstOrDefault(f => f != null && string.Equals(path, "/files/" + f, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                return Results.Json(new { Message = "BlobUrl is not a file of lesson " + lessonId }, statusCode: 400);
            }
            return Results.Json(new { BlobUrl = LessonFileUrl(ctx, file) });
        }

        /// <summary>GET v1/Courses/{id}/Token: a token for the course's videos, valid for an hour.</summary>
        private IResult GetVideoToken(UserState user, int courseId)
        {
            if (FindCourse(courseId) == null)
            {
                return NotFound("course", courseId);
            }
            if (!user.Registered.Contains(courseId))
            {
                return NotRegistered(courseId);
            }
            var expires = DateTime.UtcNow.AddHours(1);
            var token = Sign(user.User.UserId + ":" + courseId + ":" + expires.Ticks);
            return Results.Json(new { Token = token, Expires = expires.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) });
        }

        /// <summary>GET v1/Courses/{id}/Certificate: the URL (a JSON string) of a certificate made for the completed course.</summary>
        private IResult GetCertificate(HttpContext ctx, UserState user, int courseId)
        {
            var course = FindCourse(courseId);
            if (course == null)
            {
                return Results.Json(string.Empty, statusCode: 404);
            }
            bool completed = Completion(user, course) >= 100;
            bool examsPassed = course.Items.Where(i => i.ItemType == "Quiz" && i.IsCertificationKc).All(i => ItemDone(user, i));
            bool earned;
            switch (course.CertificateAvailability)
            {
                case "CompletionStatus": earned = completed; break;
                case "CertificationQuiz": earned = examsPassed; break;
                case "CompletionStatusAndCertificationQuiz": earned = completed && examsPassed; break;
                default: earned = false; break;
            }
            if (!user.Registered.Contains(courseId) || !earned)
            {
                return Results.Json(string.Empty, statusCode: 403);
            }
            if (!user.Certificates.TryGetValue(courseId, out var path))
            {
                path = "certificates/" + user.User.UserId + "/certificate-" + courseId + ".pdf";
                var name = (ProfileText(user, -1) + " " + ProfileText(user, -2)).Trim();
                files[path] = new ServedFile(Files.Pdf("Certificate of completion", "This certifies that " + (name.Length == 0 ? user.User.UniqueId : name),
                    "has completed the course " + course.CourseName, "on " + DateTime.UtcNow.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + "."), "application/pdf");
                user.Certificates[courseId] = path;
            }
            return Results.Json(FileUrl(ctx, path));
        }

        /// <summary>GET v1/content?search=: courses and lessons whose titles hold the term.</summary>
        private IResult Search(HttpContext ctx)
        {
            string term = ctx.Request.Query["search"];
            if (string.IsNullOrWhiteSpace(term))
            {
                return Results.Json(new { Message = "search expected" }, statusCode: 400);
            }
            term = term.Trim();
            var courseHits = Courses().Where(c => c.CourseName.Contains(term, StringComparison.OrdinalIgnoreCase))
                .Select(c => new { CourseId = c.ProductId.ToString(CultureInfo.InvariantCulture), c.CourseName }).ToList();
            var lessonHits = Courses().SelectMany(c => c.Items.Where(i => i.ItemType == "Lesson" && i.Title.Contains(term, StringComparison.OrdinalIgnoreCase))
                .Select(i => new
                {
                    CourseId = c.ProductId.ToString(CultureInfo.InvariantCulture),
                    CourseItemId = i.Id.ToString(CultureInfo.InvariantCulture),
                    LessonId = i.Id,
                    i.Title,
                    CourseDescription = c.CourseDescription,
                    i.FileType,
                    LessonThumbnailUrl = FileUrl(ctx, "images/lesson-" + i.Id + ".png")
                })).ToList();
            return Results.Json(new { CourseSearchResults = new { Results = courseHits }, LessonSearchResults = new { Results = lessonHits } });
        }

        #endregion

        #region Quizzes

        /// <summary>POST v1/quizzes/{id}/answer: {"quizId":15,"submittedAnswers":[{"QuestionId":151,"Answer":1}]}, graded here.</summary>
        private IResult SubmitAnswers(UserState user, int quizId, JsonNode body)
        {
            var course = CourseOfItem(quizId, "Quiz");
            if (course == null)
            {
                return NotFound("quiz", quizId);
            }
            if (!user.Registered.Contains(course.ProductId))
            {
                return NotRegistered(course.ProductId);
            }
            var quiz = course.Items.First(i => i.Id == quizId && i.ItemType == "Quiz");
            if (!(Property(body as JsonObject, "submittedAnswers") is JsonArray submitted))
            {
                return Results.Json(new { Status = 1, Message = "submittedAnswers expected" }, statusCode: 400);
            }
            if (!user.Quizzes.TryGetValue(quizId, out var state))
            {
                state = user.Quizzes[quizId] = new QuizState();
            }
            if (quiz.NumOfAttempts > 0 && state.Attempts >= quiz.NumOfAttempts)
            {
                return Results.Json(new { Status = 1, Message = "No attempts left", NumOfUserAttempts = state.Attempts }, statusCode: 403);
            }
            var answers = new Dictionary<int, JsonNode>();
            foreach (var entry in submitted.OfType<JsonObject>())
            {
                var questionId = ToInt(Property(entry, "QuestionId"));
                if (questionId != null)
                {
                    answers[questionId.Value] = Property(entry, "Answer");
                }
            }
            int correctCount = 0;
            state.LastCorrect.Clear();
            foreach (var question in quiz.Questions)
            {
                bool correct = answers.TryGetValue(question.Id, out var answer) && IsCorrect(question, answer);
                state.LastCorrect[question.Id] = correct;
                if (correct)
                {
                    correctCount++;
                }
            }
            state.Attempts++;
            double score = quiz.Questions.Count == 0 ? 0 : Math.Round(100.0 * correctCount / quiz.Questions.Count, 2);
            state.BestScore = Math.Max(state.BestScore, score);
            bool passed = score >= quiz.PassingPercent;
            state.Passed |= passed;
            NotifyIfCompleted(user, course);
            return Results.Json(new
            {
                Status = 0,
                TotalCorrectAnswers = correctCount,
                TotalQuestions = quiz.Questions.Count,
                Score = score,
                IsPassed = passed,
                NumOfUserAttempts = state.Attempts
            });
        }

        /// <summary>An answer is the chosen option's index (a number or numeric text) or the option's text.</summary>
        private static bool IsCorrect(QuestionData question, JsonNode answer)
        {
            var index = ToInt(answer);
            if (index != null)
            {
                return index.Value == question.Answer;
            }
            var text = answer?.ToString();
            return text != null && question.Answer < question.Options.Count && string.Equals(text.Trim(), question.Options[question.Answer], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>POST v1/quizzes/{id}/UserImages: the exam's proctoring photo, part "stream".</summary>
        private IResult StoreExamImage(UserState user, int quizId, IFormCollection form)
        {
            var course = CourseOfItem(quizId, "Quiz");
            if (course == null)
            {
                return NotFound("quiz", quizId);
            }
            var file = form.Files.GetFile("stream") ?? form.Files.FirstOrDefault();
            if (file == null || file.Length == 0)
            {
                return Results.Json(new { Message = "An image part is expected" }, statusCode: 400);
            }
            if (!user.Quizzes.TryGetValue(quizId, out var state))
            {
                state = user.Quizzes[quizId] = new QuizState();
            }
            state.ExamImages.Add(ReadAll(file));
            return Results.Json(new { QuizId = quizId, ImageCount = state.ExamImages.Count });
        }

        #endregion

        #region Forums

        private object PostJson(HttpContext ctx, ForumPost post)
        {
            users.TryGetValue(post.AuthorId, out var author);
            var name = author == null ? string.Empty : (ProfileText(author, -1) + " " + ProfileText(author, -2)).Trim();
            return new
            {
                post.Id,
                post.AuthorId,
                AuthorName = name.Length == 0 ? author?.User.UniqueId : name,
                AuthorProfileImage = author?.PicturePath == null ? null : FileUrl(ctx, author.PicturePath),
                DatePosted = post.DatePosted.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                post.PostMessage,
                post.ParentPost
            };
        }

        private IResult GetForum(HttpContext ctx, int lessonId)
        {
            if (CourseOfItem(lessonId, "Lesson") == null)
            {
                return NotFound("lesson", lessonId);
            }
            return Results.Json(forumPosts.Where(p => p.LessonId == lessonId).OrderBy(p => p.DatePosted).Select(p => PostJson(ctx, p)).ToList());
        }

        /// <summary>POST v1/lessons/{id}/forums: {"PostMessage":"…","ParentPost":null or a comment's Id}; 400 for a blank or too long message.</summary>
        private IResult PostForum(HttpContext ctx, UserState user, int lessonId, JsonNode body)
        {
            var course = CourseOfItem(lessonId, "Lesson");
            if (course == null)
            {
                return NotFound("lesson", lessonId);
            }
            var message = Property(body as JsonObject, "PostMessage")?.ToString();
            var parentId = Property(body as JsonObject, "ParentPost")?.ToString();
            if (string.IsNullOrWhiteSpace(message))
            {
                return Results.Json(new { Message = "PostMessage expected" }, statusCode: 400);
            }
            if (message.Length > MaxPostLength)
            {
                return Results.Json(new { Message = "PostMessage is longer than " + MaxPostLength + " characters" }, statusCode: 400);
            }
            ForumPost parent = null;
            if (parentId != null)
            {
                parent = forumPosts.FirstOrDefault(p => p.LessonId == lessonId && p.Id == parentId);
                if (parent == null)
                {
                    return Results.Json(new { Message = "No comment " + parentId + " on lesson " + lessonId }, statusCode: 404);
                }
            }
            string id;
            do
            {
                id = "p" + (++nextPostId);
            }
            while (forumPosts.Any(p => p.Id == id));
            var post = new ForumPost { Id = id, LessonId = lessonId, AuthorId = user.User.UserId, DatePosted = DateTime.UtcNow, PostMessage = message, ParentPost = parentId };
            forumPosts.Add(post);
            if (parent != null && parent.AuthorId != user.User.UserId && users.TryGetValue(parent.AuthorId, out var parentAuthor))
            {
                var lesson = course.Items.First(i => i.Id == lessonId && i.ItemType == "Lesson");
                var name = (ProfileText(user, -1) + " " + ProfileText(user, -2)).Trim();
                Notify(parentAuthor, 3, (name.Length == 0 ? user.User.UniqueId : name) + " replied to your comment on " + lesson.Title + ".",
                    new JsonObject
                    {
                        ["CourseId"] = course.ProductId,
                        ["LessonId"] = lessonId,
                        ["ThreadId"] = post.Id,
                        ["CourseName"] = course.CourseName,
                        ["adminDetails"] = new JsonObject
                        {
                            ["adminPicture"] = user.PicturePath == null ? null : FileUrl(ctx, user.PicturePath),
                            ["adminFirstName"] = ProfileText(user, -1)
                        }
                    });
            }
            return Results.Json(PostJson(ctx, post));
        }

        #endregion

        #region Notifications

        private void Notify(UserState user, int action, string message, JsonObject details)
        {
            // The app asks for what was made before the current second, and pages by whole seconds:
            // date it a second back, and keep each of the user's times distinct.
            var now = TruncateToSeconds(DateTime.UtcNow).AddSeconds(-1);
            while (notifications.Any(n => (n.UserId == null || n.UserId == user.User.UserId) && n.CreateDateTime == now))
            {
                now = now.AddSeconds(-1);
            }
            notifications.Add(new NotificationData
            {
                NotificationId = nextNotificationId++,
                Type = 1,
                Action = action,
                CreatedBy = -1,
                CreateDateTime = now,
                Message = message,
                Details = details,
                UserId = user.User.UserId
            });
        }

        /// <summary>GET v1/notifications?createdBefore=&amp;adminNotificationOnly=&amp;retrieveAnnouncementOnly=: one page, newest first, with the link to the next.</summary>
        private IResult GetNotifications(HttpContext ctx, UserState user)
        {
            string createdBeforeText = ctx.Request.Query["createdBefore"];
            if (!DateTime.TryParse(createdBeforeText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var createdBefore))
            {
                return Results.Json(new { Error = "createdBefore expected", NextPageEntity = (object)null, Notifications = (object)null }, statusCode: 400);
            }
            bool adminOnly = string.Equals(ctx.Request.Query["adminNotificationOnly"], "true", StringComparison.OrdinalIgnoreCase);
            bool announcementsOnly = string.Equals(ctx.Request.Query["retrieveAnnouncementOnly"], "true", StringComparison.OrdinalIgnoreCase);
            var matching = notifications
                .Where(n => (n.UserId == null || n.UserId == user.User.UserId) && n.CreateDateTime < createdBefore
                    && (!adminOnly || n.CreatedBy != -1) && (!announcementsOnly || n.Type == 0))
                .OrderByDescending(n => n.CreateDateTime)
                .ToList();
            if (matching.Count == 0)
            {
                return Results.NoContent();
            }
            var page = matching.Take(Math.Max(1, data.NotificationPageSize)).ToList();
            object next = null;
            if (matching.Count > page.Count)
            {
                next = new
                {
                    NextPageLink = "v1/notifications?createdBefore=" + page.Last().CreateDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                        + "&adminNotificationOnly=" + adminOnly + "&retrieveAnnouncementOnly=" + announcementsOnly
                };
            }
            return Results.Json(new
            {
                Error = (string)null,
                NextPageEntity = next,
                Notifications = page.Select(n => new
                {
                    n.NotificationId,
                    n.Type,
                    n.Action,
                    Status = user.NotificationStatus.TryGetValue(n.NotificationId, out var status) ? status : 0,
                    n.CreatedBy,
                    CreateDateTime = n.CreateDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    n.Message,
                    DetailsJSON = n.Details?.ToJsonString()
                }).ToList()
            });
        }

        /// <summary>PUT v1/notifications: {"NotificationList":[{"id":5,"status":"Read"},]} (trailing comma as the app sends it).</summary>
        private IResult UpdateNotifications(UserState user, JsonNode body)
        {
            if (!(Property(body as JsonObject, "NotificationList") is JsonArray list))
            {
                return Results.Json(new { Message = "NotificationList expected" }, statusCode: 400);
            }
            var results = new List<object>();
            bool allUpdated = true;
            foreach (var entry in list.OfType<JsonObject>())
            {
                int id = ToInt(Property(entry, "id")) ?? 0;
                var statusNode = Property(entry, "status");
                int status = ToInt(statusNode) ?? Array.FindIndex(NotificationStatusNames, s => string.Equals(s, statusNode?.ToString(), StringComparison.OrdinalIgnoreCase));
                bool ok = status >= 0 && status < NotificationStatusNames.Length
                    && notifications.Any(n => n.NotificationId == id && (n.UserId == null || n.UserId == user.User.UserId));
                if (ok)
                {
                    user.NotificationStatus.TryGetValue(id, out var current);
                    // An action performed stays performed.
                    user.NotificationStatus[id] = Math.Max(current, status);
                }
                allUpdated &= ok;
                results.Add(new { Id = id, Status = ok });
            }
            return Results.Json(results, statusCode: allUpdated ? 200 : 206);
        }

        #endregion

        #region Profile

        private string ProfileText(UserState user, int mappingId)
        {
            var field = data.ProfileFields.FirstOrDefault(f => f.MappingId == mappingId);
            return field != null && user.Profile.TryGetValue(field.Name, out var value) && value is JsonValue ? value.ToString() : string.Empty;
        }

        private List<object> ProfileFields(HttpContext ctx, UserState user)
        {
            return data.ProfileFields.OrderBy(f => f.DisplayOrder).Select(field =>
            {
                JsonNode value;
                switch (field.MappingId)
                {
                    case -3: value = user.User.UniqueId; break;
                    case -4: value = user.PicturePath == null ? null : FileUrl(ctx, user.PicturePath); break;
                    case -5: value = Resolve(ctx, data.PrivacyUrl); break;
                    default: user.Profile.TryGetValue(field.Name, out value); value = value?.DeepClone(); break;
                }
                return (object)new
                {
                    field.Name,
                    field.MappingId,
                    field.DisplayOrder,
                    field.Type,
                    Value = value,
                    field.Editable,
                    field.Mandatory,
                    field.PossibleValues
                };
            }).ToList();
        }

        private static bool IsEmpty(JsonNode value)
        {
            return value == null || (value is JsonArray array ? array.Count == 0 : string.IsNullOrWhiteSpace(value.ToString()));
        }

        /// <summary>PUT v1/Profile: {"First Name":"Asha",…} keyed by field Name; 412 when a mandatory field would be empty.</summary>
        private IResult UpdateProfile(HttpContext ctx, UserState user, JsonNode body)
        {
            if (!(body is JsonObject values))
            {
                return Results.Json(new { Message = "A JSON object of field values is expected" }, statusCode: 400);
            }
            var merged = new Dictionary<string, JsonNode>(user.Profile, StringComparer.OrdinalIgnoreCase);
            foreach (var pair in values)
            {
                var field = data.ProfileFields.FirstOrDefault(f => string.Equals(f.Name, pair.Key, StringComparison.OrdinalIgnoreCase));
                if (field == null || !field.Editable)
                {
                    continue;
                }
                JsonNode value = pair.Value?.DeepClone();
                if (field.Type == "Multiselect")
                {
                    if (value != null && !(value is JsonArray))
                    {
                        return Results.Json(new { Message = field.Name + " takes a list" }, statusCode: 400);
                    }
                    var bad = (value as JsonArray)?.Select(v => v?.ToString()).FirstOrDefault(v => field.PossibleValues == null || !field.PossibleValues.Contains(v));
                    if (bad != null)
                    {
                        return Results.Json(new { Message = bad + " is not a value of " + field.Name }, statusCode: 400);
                    }
                }
                else
                {
                    if (value is JsonArray || value is JsonObject)
                    {
                        return Results.Json(new { Message = field.Name + " takes text" }, statusCode: 400);
                    }
                    var text = value?.ToString();
                    if (field.Type == "Dropdown" && !string.IsNullOrEmpty(text) && (field.PossibleValues == null || !field.PossibleValues.Contains(text)))
                    {
                        return Results.Json(new { Message = text + " is not a value of " + field.Name }, statusCode: 400);
                    }
                    value = text == null ? null : JsonValue.Create(text.Trim());
                }
                merged[field.Name] = value;
            }
            var missing = data.ProfileFields.Where(f => f.Mandatory && f.Editable && (!merged.TryGetValue(f.Name, out var v) || IsEmpty(v))).Select(f => f.Name).ToList();
            if (missing.Count > 0)
            {
                return Results.Json(new { Message = "Mandatory fields are empty: " + string.Join(", ", missing), Fields = missing }, statusCode: 412);
            }
            user.Profile.Clear();
            foreach (var pair in merged)
            {
                user.Profile[pair.Key] = pair.Value;
            }
            return Results.Json(new { ProfileFields = ProfileFields(ctx, user) });
        }

        /// <summary>POST v1/Profile/Picture: part "profileImageKey"; replies with the picture's URL as a JSON string.</summary>
        private IResult StorePicture(HttpContext ctx, UserState user, IFormCollection form)
        {
            var file = form.Files.GetFile("profileImageKey") ?? form.Files.FirstOrDefault();
            if (file == null || file.Length == 0)
            {
                return Results.Json(string.Empty, statusCode: 400);
            }
            var extension = Path.GetExtension(file.FileName);
            if (string.IsNullOrEmpty(extension) && file.ContentType != null && file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                extension = "." + file.ContentType.Substring(6);
            }
            var path = "profile/" + user.User.UserId + "/picture-" + (++user.PictureCount) + extension.ToLowerInvariant();
            files[path] = new ServedFile(ReadAll(file), string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType);
            if (user.PicturePath != null)
            {
                files.Remove(user.PicturePath);
            }
            user.PicturePath = path;
            return Results.Json(FileUrl(ctx, path));
        }

        #endregion

        #region Jobs

        /// <summary>GET v2/recommendedJobs?q=byMember&amp;start=&amp;count=: one page of jobs.</summary>
        private IResult GetJobs(HttpContext ctx, UserState user)
        {
            if (!string.Equals(ctx.Request.Query["q"], "byMember", StringComparison.Ordinal))
            {
                return Results.Json(new { message = "q=byMember expected", status = 400 }, statusCode: 400);
            }
            int start = int.TryParse(ctx.Request.Query["start"], out var s) ? Math.Max(0, s) : 0;
            int count = int.TryParse(ctx.Request.Query["count"], out var c) ? Math.Max(0, c) : 10;
            var today = DateTime.UtcNow.Date;
            var elements = data.Jobs.Skip(start).Take(count).Select(job => new
            {
                job.Id,
                job.JobName,
                job.Title,
                job.CompanyName,
                job.Organization_Name,
                job.Location,
                job.City,
                job.Country,
                job.Salary,
                job.SalaryInRs,
                job.Period,
                job.Type,
                job.Status,
                job.Posted,
                JobPostDate = today.AddDays(-job.JobPostDays).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                JobValidUpto = today.AddDays(job.JobValidDays - job.JobPostDays).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                job.JobDescription,
                JobLink = "https://www.linkedin.com/jobs/view/" + job.Id,
                IsApplied = user.JobApplications.ContainsKey(job.Id)
            }).ToList();
            return Results.Json(new { elements, paging = new { start, count, total = data.Jobs.Count } });
        }

        /// <summary>POST v2/basicJobApplications: the job's id (a number, numeric text or "urn:li:jobPosting:{id}") in the body; 201 when applied.</summary>
        private IResult ApplyJob(UserState user, JsonNode body)
        {
            var candidates = new List<JsonNode> { body };
            if (body is JsonObject obj)
            {
                candidates.AddRange(obj.Select(p => p.Value));
            }
            var job = candidates.Select(JobIdOf).Where(id => id != null).Select(id => data.Jobs.FirstOrDefault(j => j.Id == id)).FirstOrDefault(j => j != null);
            if (job == null)
            {
                return Results.Json(new { message = "No such job", status = 404 }, statusCode: 404);
            }
            if (user.JobApplications.ContainsKey(job.Id))
            {
                return Results.Json(new { message = "Already applied", status = 409 }, statusCode: 409);
            }
            user.JobApplications[job.Id] = DateTime.UtcNow;
            return Results.Json(new { jobPosting = "urn:li:jobPosting:" + job.Id, JobId = job.Id }, statusCode: 201);
        }

        private static int? JobIdOf(JsonNode node)
        {
            var id = ToInt(node);
            if (id == null && node is JsonValue && node.ToString().Contains(':'))
            {
                var text = node.ToString();
                id = int.TryParse(text.Substring(text.LastIndexOf(':') + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
            }
            return id;
        }

        #endregion

        #region Files

        private IResult GetFile(HttpContext ctx, string path)
        {
            path = path ?? string.Empty;
            lock (gate)
            {
                if (!files.TryGetValue(path, out var file))
                {
                    if (path.StartsWith("images/", StringComparison.OrdinalIgnoreCase) && path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                    {
                        file = files[path] = new ServedFile(Files.Png(path), "image/png");
                    }
                    else
                    {
                        return Results.NotFound();
                    }
                }
                if (IsSigned(path))
                {
                    string se = ctx.Request.Query["se"], sig = ctx.Request.Query["sig"];
                    if (se == null || sig == null || !string.Equals(sig, Sign(path + "|" + se), StringComparison.Ordinal)
                        || !DateTime.TryParseExact(se, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var expiry)
                        || expiry <= DateTime.UtcNow)
                    {
                        return Results.Text("The link has expired or is not valid.", "text/plain", statusCode: 403);
                    }
                }
                return Results.Bytes(file.Data, file.ContentType, enableRangeProcessing: true);
            }
        }

        /// <summary>Lesson documents are served through signed links that expire, as from blob storage.</summary>
        private static bool IsSigned(string path)
        {
            return path.StartsWith("lessons/", StringComparison.OrdinalIgnoreCase) && SignedExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        private string LessonFileUrl(HttpContext ctx, string path)
        {
            var url = FileUrl(ctx, path);
            if (!IsSigned(path))
            {
                return url;
            }
            // Unlike an Azure Storage shared access signature, whose sig is a base64 HMAC-SHA256
            // over a multi-field string-to-sign keyed with the account key and which carries
            // further fields such as sv, sr and sp, these links carry only se and a lowercase hex
            // HMAC-SHA256 of the lowercased path and se. That hash is keyed with bytes drawn
            // afresh for each Backend, so links handed out before a restart no longer verify.
            var se = DateTime.UtcNow.AddMinutes(data.SignedUrlMinutes).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            return url + "?se=" + Uri.EscapeDataString(se) + "&sig=" + Sign(path + "|" + se);
        }

        private string Sign(string text)
        {
            return Convert.ToHexString(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(text.ToLowerInvariant()))).ToLowerInvariant();
        }

        private static string BaseUrl(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host;
        }

        private static string FileUrl(HttpContext ctx, string path)
        {
            return BaseUrl(ctx) + "/files/" + path;
        }

        private static bool IsAbsolute(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A URL from the data file: absolute as it stands, else a file served here.</summary>
        private static string Resolve(HttpContext ctx, string url)
        {
            return string.IsNullOrEmpty(url) ? null : IsAbsolute(url) ? url : FileUrl(ctx, url);
        }

        private static byte[] ReadAll(IFormFile file)
        {
            using (var stream = new MemoryStream())
            {
                file.CopyTo(stream);
                return stream.ToArray();
            }
        }

        #endregion

        #region JSON helpers

        private static async Task<string> ReadBody(HttpContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private static JsonObject ParseObject(string body)
        {
            try
            {
                return JsonNode.Parse(body, null, Lenient) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>A property by name without regard to case (the app's model names vary in case).</summary>
        private static JsonNode Property(JsonObject obj, string name)
        {
            return obj?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static int? ToInt(JsonNode node)
        {
            if (node is JsonValue value)
            {
                if (value.TryGetValue<int>(out var number))
                {
                    return number;
                }
                if (value.TryGetValue<string>(out var text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                if (value.TryGetValue<double>(out var real) && real == Math.Floor(real))
                {
                    return (int)real;
                }
            }
            return null;
        }

        private static IResult NotFound(string what, int id)
        {
            return Results.Json(new { Message = "No " + what + " " + id }, statusCode: 404);
        }

        private static DateTime TruncateToSeconds(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        #endregion
    }
}
