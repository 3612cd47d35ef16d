using System.Linq;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Model;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>
    /// The app on a tablet (the device's tablet setting), as AppFixture's phone otherwise. The app keeps its state in
    /// statics, so this needs a process without another phone: tests/run.sh runs each test class in its own.
    /// </summary>
    public sealed class TabletFixture : AppFixture
    {
        public TabletFixture() : base(true) { }

        protected override string CoursesTab => "#NotificationAutomationId";
    }

    [CollectionDefinition("Tablet")]
    public class TabletCollection : ICollectionFixture<TabletFixture> { }

    /// <summary>My courses and the catalogue on a tablet: the course grids CourseView and UnRegisteredTabletCoursesView build for the screen's size.</summary>
    [Collection("Tablet")]
    public class TabletTests
    {
        readonly AppFixture app;

        public TabletTests(TabletFixture app) { this.app = app; }

        /// <summary>The course names the grid on screen shows, in order.</summary>
        static string[] Tiles() =>
            ((CollectionView)Screen.Controls(Screen.Top).Select(c => c.Item1).First(e => e is CollectionView)).ItemsSource.Cast<Course>().Select(c => c.Name).ToArray();

        [Fact]
        public void MyCoursesShowInTheGridAndATileOpensItsLessons()
        {
            app.AtCourses();
            app.WaitFor("Store safety");
            Assert.Equal(new[] { "Customer care basics", "Store safety" }, Tiles());

            Assert.True(app.Phone.TapRow("Store safety"));
            var screen = app.WaitFor("(LessonsView)");
            Assert.Contains("== Store safety", screen);
            Assert.Contains("Safety checklist", screen);
            app.Phone.Back();
            app.AtCourses();
        }

        [Fact]
        public void TheTabletCatalogueAddsACourseAndSearchFiltersIt()
        {
            app.AtCourses();
            Assert.True(app.Phone.Tap(AutomationConstants.FindMoreCourses));
            app.WaitFor("(UnRegisteredTabletCoursesView)");
            app.WaitFor("Spreadsheet skills");
            Assert.Equal(new[] { "Customer care basics", "Spreadsheet skills", "Store safety" }, Tiles());

            // typing filters the grid by name; clearing shows all again
            var search = (Entry)Screen.Find(AutomationConstants.SearchTextEntryAutomationId);
            search.Text = "SHEET";
            app.Phone.Settle();
            Assert.Equal(new[] { "Spreadsheet skills" }, Tiles());
            search.Text = "";
            app.Phone.Settle();
            Assert.Equal(3, Tiles().Length);

            // a tile shows the course's lessons; Add registers it and opens them
            Assert.True(app.Phone.Tap("Office skills"));
            Assert.Equal(new[] { "Spreadsheet skills" }, Tiles());
            Assert.True(app.Phone.TapRow("Spreadsheet skills"));
            var screen = app.WaitFor("(CourseDetailsPopupView)");
            Assert.Contains("Formulas", screen);
            Assert.True(app.Phone.Tap(AppResource.AddTxt));
            screen = app.WaitFor("(LessonsView)");
            Assert.Contains("== Spreadsheet skills", screen);
            Assert.Contains(ClientAbstractionLayer.Instance().GetDefaultClient().GetAllCoursesFromDB(), c => c.Id == 201 && c.RegistrationStatus);
            app.Phone.Back();
            Assert.Contains(AppResource.AddedTxt, app.WaitFor("(UnRegisteredTabletCoursesView)"));
            app.Phone.Back();
            app.AtCourses();
            app.WaitFor("Spreadsheet skills");
            Assert.Contains("Spreadsheet skills", Tiles());
        }
    }
}
