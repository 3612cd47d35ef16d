using System.IO;
using ValdaRen.Droid.Helpers;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    [Collection("App")]
    public class SignInTests
    {
        readonly AppFixture app;

        public SignInTests(AppFixture app) { this.app = app; }

        [Fact]
        public void FirstRunChoosesTheLanguageThenSignsInToTheCourses()
        {
            var screen = AtLanguages();
            Assert.Contains("English", screen);
            Assert.Contains("Français", screen);

            Assert.True(app.Phone.Tap("ContinueBtn"));
            app.WaitFor("#CourseListView");
            app.WaitFor("Hi Asha!");

            Assert.Equal("English", Settings.LocalizedLanguage);
            Assert.True(Settings.IsLoggedIn);
        }

        [Fact]
        public void SignOutFromTheSideMenuClearsTheUserAndShowsTheLanguagesAgain()
        {
            app.AtCourses();
            // a lesson downloaded to the folder the downloads are written to
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DroidConstants.PrivateFolderName);
            Directory.CreateDirectory(downloads);
            File.WriteAllText(Path.Combine(downloads, "lesson.pdf"), "%PDF");

            TapSignOut();
            Assert.Contains(AppResource.LogoutAlertMessage, app.Phone.Read());
            Assert.True(app.Phone.Tap(AppResource.NoTitle));
            Assert.True(Settings.IsLoggedIn);
            Assert.NotEmpty(Settings.AuthData);

            TapSignOut();
            Assert.True(app.Phone.Tap(AppResource.YesTitle));
            app.WaitFor("#languageslistview");
            Assert.False(Settings.IsLoggedIn);
            Assert.Equal(string.Empty, Settings.LocalizedLanguage);
            Assert.Null(AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            Assert.Empty(DBAbstractionLayer.Instance().GetDefaultDB().GetAllCourses());
            Assert.False(Directory.Exists(downloads));

            app.AtCourses();
        }

        /// <summary>The language screen of a first run: signs out first when a user is signed in.</summary>
        string AtLanguages()
        {
            app.Phone.Settle();
            if (!app.Phone.Read().Contains("#languageslistview"))
            {
                app.AtCourses();
                TapSignOut();
                app.Phone.Tap(AppResource.YesTitle);
            }
            return app.WaitFor("#languageslistview");
        }

        /// <summary>Opens the side menu as the hamburger does and taps Logout.</summary>
        void TapSignOut()
        {
            ((MasterDetailPage)App.NavRootpage).IsPresented = true;
            app.Phone.Settle();
            Assert.True(app.Phone.Tap("LogoutMenu"));
            Assert.NotNull(Phone.Dialog);
        }
    }
}
