using ValdaRen.Helpers;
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
            var screen = app.WaitFor("#languageslistview");
            Assert.Contains("English", screen);
            Assert.Contains("Français", screen);

            Assert.True(app.Phone.Tap("ContinueBtn"));
            screen = app.WaitFor("#CourseListView");
            Assert.Contains("Hi Asha!", screen);

            Assert.Equal("English", Settings.LocalizedLanguage);
            Assert.True(Settings.IsLoggedIn);
        }
    }
}
