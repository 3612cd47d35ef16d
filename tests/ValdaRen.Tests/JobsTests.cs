using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Android.Content;
using Plugin.Connectivity;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.View;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>The Jobs tab, with ViewJobs turned on and LinkedIn's calls pointed at stubs/Server.</summary>
    [Collection("App")]
    public class JobsTests
    {
        readonly AppFixture app;

        public JobsTests(AppFixture app) { this.app = app; }


#pragma warning disable CS0618 // the app's root is a MasterDetailPage
        static TabbedPage Tabs => (TabbedPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).RootPage;
#pragma warning restore CS0618

        /// <summary>Turns ViewJobs on, signs in anew to a TabbedView built with it, runs the body, and turns it off again.</summary>
        void WithJobsTab(Action<Page> body)
        {
            string recommended = StringConstants.RecommendedJobUrl, linkedIn = StringConstants.LinkedInApiUrl;
            ProfileTests.AtCourses(app);
            try
            {
                PCLAppConfig.ConfigurationManager.AppSettings["ViewJobs"] = "true";
                StringConstants.ViewJobs = true;
                StringConstants.RecommendedJobUrl = app.ServerUrl + "/v2/recommendedJobs?q=byMember&start={0}&count={1}";
                StringConstants.LinkedInApiUrl = app.ServerUrl + "/";
                App.MoveToCoursesViewAfterLogin();
                app.Phone.Settle();
                app.WaitFor("#CourseListView");
                Assert.True(app.Phone.Tap("JobsPage"));
                body(Tabs.CurrentPage);
            }
            finally
            {
                PCLAppConfig.ConfigurationManager.AppSettings["ViewJobs"] = "false";
                StringConstants.ViewJobs = false;
                StringConstants.RecommendedJobUrl = recommended;
                StringConstants.LinkedInApiUrl = linkedIn;
                App.MoveToCoursesViewAfterLogin();
                app.Phone.Settle();
                app.WaitFor("#CourseListView");
            }
        }

        static List<ValdaRen.Model.Job> DbJobs() => DBAbstractionLayer.Instance().GetDefaultDB().GetAllJobs();

        /// <summary>What stubs/Server's LinkedIn stand-in lists for the user.</summary>
        JsonArray ServerJobs()
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.AuthData);
            return JsonNode.Parse(http.GetStringAsync(app.ServerUrl + "/v2/recommendedJobs?q=byMember&start=0&count=20").GetAwaiter().GetResult())["elements"].AsArray();
        }

        /// <summary>
        /// Waits for the job on the list, then for the server's list that follows the stored one (it may
        /// replace the job's row, folding an opened description).
        /// </summary>
        string WaitForJob(string name)
        {
            app.WaitFor(name);
            app.Phone.Settle(2000);
            return app.WaitFor(name);
        }

        /// <summary>Shows the Jobs tab of a TabbedView built anew, as after the next sign-in, and waits for the list.</summary>
        void ReloadJobsTab(string text)
        {
            App.MoveToCoursesViewAfterLogin();
            app.Phone.Settle();
            app.WaitFor("#CourseListView");
            Assert.True(app.Phone.Tap("JobsPage"));
            app.WaitFor(text);
        }

        /// <summary>Taps the Apply button of the open description: the applied marks of the jobs above it read the same, so it is the nth Apply on screen.</summary>
        Button TapApply()
        {
            var lines = app.Phone.Read().Split('\n').Select(l => l.Trim()).ToList();
            int nth = lines.Take(lines.IndexOf("[button " + AppResource.ApplyBtnText + "]")).Count(l => l == AppResource.ApplyBtnText) + 1;
            var apply = Assert.IsType<Button>(Screen.Find(AppResource.ApplyBtnText, nth));
            Assert.True(app.Phone.Tap(AppResource.ApplyBtnText, nth));
            return apply;
        }

        [Fact]
        public void RecommendedJobsAreListedExpandedAndAppliedFor()
        {
            WithJobsTab(page =>
            {
                var server = ServerJobs();
                var job = server.First(j => !(bool)j["IsApplied"]);
                string name = (string)job["JobName"];
                var screen = WaitForJob(name);
                foreach (var j in server)
                    foreach (var field in new[] { "JobName", "CompanyName", "Location", "Salary" })
                        Assert.Contains((string)j[field], screen);
                Assert.Equal(server.Select(j => (int)j["Id"]).OrderBy(i => i), DbJobs().Select(j => j.Id).OrderBy(i => i));

                app.Phone.Tap(name);
                Assert.Contains((string)job["JobDescription"], app.Phone.Read());
                app.Phone.Tap(AppResource.KnowMoreBtnText);
                Assert.Equal((string)job["JobLink"], Context.StartedActivities.Last().Data.ToString());

                TapApply();
                screen = app.WaitFor(AppResource.AppliedJobMessage);
                Assert.Equal(AppResource.JobApplyStatusUpdateSuccess, app.Phone.Toast);
                Assert.DoesNotContain("[button " + AppResource.ApplyBtnText + "]", screen);
                Assert.True((bool)ServerJobs().First(j => (int)j["Id"] == (int)job["Id"])["IsApplied"]);
                Assert.Equal((int)EnumHelper.JobApplyStatus.Applied, DbJobs().Single(j => j.Id == (int)job["Id"]).ApplyStatus);

                // a second tap on the applied job's header folds its description away
                app.Phone.Tap(name);
                Assert.DoesNotContain((string)job["JobDescription"], app.Phone.Read());

                // the applied mark stays when the list is loaded again
                ReloadJobsTab(name);
                WaitForJob(name);
                app.Phone.Tap(name);
                screen = app.Phone.Read();
                Assert.Contains(AppResource.AppliedJobMessage, screen);
                Assert.DoesNotContain("[button " + AppResource.ApplyBtnText + "]", screen);
            });
        }

        [Fact]
        public void ApplyIsRefusedOfflineAndWhenAlreadyApplied()
        {
            WithJobsTab(page =>
            {
                var job = ServerJobs().Last(j => !(bool)j["IsApplied"]);
                string name = (string)job["JobName"];
                WaitForJob(name);
                app.Phone.Tap(name);
                Button apply;
                try
                {
                    CrossConnectivity.Current.IsConnected = false;
                    apply = TapApply();
                    Assert.Equal(ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.None, ErrorHelper.StatusCodes.No_Internet_Connectivity), app.Phone.Toast);
                }
                finally
                {
                    CrossConnectivity.Current.IsConnected = true;
                }
                Assert.False((bool)ServerJobs().First(j => (int)j["Id"] == (int)job["Id"])["IsApplied"]);

                // online it applies; the same button tapped again once it has (a quick second tap) is refused
                TapApply();
                Assert.Equal(AppResource.JobApplyStatusUpdateSuccess, app.Phone.Toast);
                app.Phone.Toast = null;
                apply.SendClicked();
                app.Phone.Settle();
                Assert.Equal(AppResource.JobAlreadyApplied, app.Phone.Toast);
            });
        }

        [Fact]
        public void NoRecommendedJobsShowsJobsNotFound()
        {
            WithJobsTab(page =>
            {
                StringConstants.RecommendedJobUrl = app.ServerUrl + "/v2/recommendedJobs?q=byMember&start={0}&count=0";
                ReloadJobsTab(AppResource.JobsNotFound);
                Assert.DoesNotContain("#JobsList", app.Phone.Read());
                Assert.Empty(DbJobs());
            });
        }
    }
}
