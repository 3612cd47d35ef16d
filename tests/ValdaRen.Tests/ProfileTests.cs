/*
 * Drives the side menu and the profile screens through the shared "App" fixture's phone. It checks
 * what they show against the server's profile API and the device database. The helpers bring the
 * app to the courses tab, open the menu by setting IsPresented on the MasterDetailPage root, and
 * then tap into the profile. Tests that change profile data put the old value back in a finally
 * block and then assert that the server holds it again, so the next test in the collection starts
 * from the same profile. The connectivity and media plugins are static, and every test that
 * changes them resets them in finally.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Android.Content;
using Plugin.Connectivity;
using Plugin.Media;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>The side menu and what it opens: profile, picture, About, Exit.</summary>
    [Collection("App")]
    public class ProfileTests
    {
        /// <summary>
        /// The fixture is shared across the "App" collection, so the app's static state and the
        /// signed-in user carry over from one test to the next.
        /// </summary>
        readonly AppFixture app;

        public ProfileTests(AppFixture app) { this.app = app; }

        #region Helpers

        /// <summary>The courses tab, once the first start has reached the language list or the courses.</summary>
        internal static string AtCourses(AppFixture app)
        {
            // Polls for up to 90 seconds because the first start may still be loading. The loop
            // ends as soon as either list is on screen, or at the deadline without failing, which
            // leaves app.AtCourses to do its own waiting.
            var until = DateTime.UtcNow.AddSeconds(90);
            string screen;
            while (!(screen = app.Phone.Read()).Contains("#languageslistview") && !screen.Contains("#CourseListView") && DateTime.UtcNow < until)
                app.Phone.Settle(100, 500);
#pragma warning disable CS0618
            // Closes a side menu that an earlier test may have left open, so the courses tab is
            // not read with the menu drawn over it.
            if (Application.Current.MainPage is MasterDetailPage root)
                root.IsPresented = false;
#pragma warning restore CS0618
            return app.AtCourses();
        }

#pragma warning disable CS0618 // the app's root is a MasterDetailPage
        /// <summary>
        /// Unlike AtCourses, this casts without checking, so it throws InvalidCastException if the
        /// main page is any other type.
        /// </summary>
        static MasterDetailPage Root => (MasterDetailPage)Application.Current.MainPage;
#pragma warning restore CS0618

        /// <summary>The courses tab, then the side menu opened as the hamburger opens it.</summary>
        string OpenMenu()
        {
            AtCourses(app);
            // Opens the menu by setting the root's flag rather than tapping the icon; Settle lets
            // the layout update before the screen is read.
            Root.IsPresented = true;
            app.Phone.Settle();
            return app.WaitFor("#listView");
        }

        string OpenProfile()
        {
            OpenMenu();
            // The menu row is found by its localized title, so this follows the current resource
            // culture.
            app.Phone.Tap(AppResource.ProfileMenuTitle);
            return app.WaitFor("#ProviewViewList");
        }

        /// <summary>The profile field values the server holds, by field name.</summary>
        Dictionary<string, JsonNode> ServerProfile()
        {
            // Reads the server's copy with the stored bearer token, independently of anything the
            // app has cached.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            var json = JsonNode.Parse(http.GetStringAsync(app.ServerUrl + "/api/v2/Profile").GetAwaiter().GetResult());
            // Keyed by field Name, so a duplicate name makes ToDictionary throw. A value can be a
            // JSON null, which is why callers use ?.ToString().
            return json["ProfileFields"].AsArray().ToDictionary(f => (string)f["Name"], f => f["Value"]);
        }

        /// <summary>
        /// First throws if no row has the mapping id. The tests pair -1 with First Name, -2 with
        /// Last Name, 11 with Zone and -4 with ProfilePicUrl.
        /// </summary>
        static string DbValue(int mappingId) =>
            DBAbstractionLayer.Instance().GetDefaultDB().GetUserProfileDetailsFromDB().First(x => x.MappingId == mappingId).Value?.ToString();

        /// <summary>On the profile page: taps the field's row, types the text and taps Done.</summary>
        void EditText(string field, string text)
        {
            // The row is found by the value it currently displays. Waiting for Done makes sure the
            // popup's entry exists before typing.
            app.Phone.Tap(field);
            app.WaitFor("#MyProfileUpdateDone");
            app.Phone.Type("MyProfileUpdateNameField", text);
            app.Phone.Tap("MyProfileUpdateDone");
        }

        /// <summary>
        /// Returns null if nothing was started, so a caller reading Data then fails with
        /// NullReferenceException rather than a failed assert.
        /// </summary>
        static Intent LastStarted() => Context.StartedActivities.LastOrDefault();

        #endregion

        [Fact]
        public void SideMenuShowsTheUserAndItsItems()
        {
            var screen = OpenMenu();
            Assert.Contains("Hi Asha!", screen);
            var items = Screen.Rows((ListView)Screen.Find("listView")).Select(r => ((ValdaRen.Model.Menu)r.Item).Title).ToList();
            // Assert.Equal compares the sequences element by element, so the rows must be exactly
            // these four titles in this order. Logout is checked in the screen text instead
            // because it is not one of the list rows.
            Assert.Equal(new[] { AppResource.ProfileMenuTitle, AppResource.DownloadsMenuTitle, AppResource.AboutTitle, AppResource.ExitTitle }, items);
            Assert.Contains(AppResource.LogoutMenuTitle, screen);
            // the header shows the server's picture, else the default icon on its round background
            var picture = ServerProfile()["ProfilePicUrl"]?.ToString();
            // The control that holds the picture depends on the server. A null URL means UserImage
            // showing the bundled resource; otherwise UserCircularImage showing that URL.
            var header = (Image)Screen.Find(picture == null ? "UserImage" : "UserCircularImage");
            Assert.Equal(new Uri(picture ?? "resource://ValdaRen.Images.user.svg"), ((UriImageSource)header.Source).Uri);

            app.Phone.Tap(AppResource.DownloadsMenuTitle);
            // Choosing a menu item must close the menu as well as navigate.
            Assert.False(Root.IsPresented);
            Assert.Equal("DownloadsView", Screen.Top.GetType().Name);
            app.Phone.Back();
        }

        [Fact]
        public void ProfileShowsTheServerFieldsAndSavesAFirstNameEverywhere()
        {
            var screen = OpenProfile();
            // These are the test server's profile values for the signed-in user, plus the
            // localized terms link.
            foreach (var value in new[] { "Asha", "Kumar", "asha@valdaren.local", "E-1002", "South", AppResource.TermsAndConditionsText })
                Assert.Contains(value, screen);
            try
            {
                // The first name's row is tapped by its current text.
                EditText("Asha", "Ashok");
                screen = app.WaitFor("#ProviewViewList");
                Assert.Contains("Ashok", screen);
                // A null dialog means the save raised no error popup.
                Assert.Null(Phone.Dialog);
                Assert.Equal("Ashok", (string)ServerProfile()["First Name"]);
                // The saved name must reach both the server and the device's own copy.
                Assert.Equal("Ashok", DbValue(-1));

                app.Phone.Back();
                Assert.Contains("Hi Ashok!", app.WaitFor("#CourseListView"));
                Root.IsPresented = true;
                Assert.Contains("Hi Ashok!", app.WaitFor("#listView"));
                Root.IsPresented = false;
            }
            finally
            {
                // Runs even after a failed assert, so it reopens the profile from wherever the
                // test stopped and edits the name back by tapping the changed value.
                OpenProfile();
                EditText("Ashok", "Asha");
                app.Phone.Back();
            }
            // Checked after the finally, so a restore that did not reach the server fails this
            // test rather than a later one.
            Assert.Equal("Asha", (string)ServerProfile()["First Name"]);
            Assert.Contains("Hi Asha!", app.WaitFor("#CourseListView"));
        }

        [Fact]
        public void PrivacyTermsLinkOpensTheServersAddress()
        {
            OpenProfile();
            app.Phone.Tap(AppResource.TermsAndConditionsText);
            // The link must start an intent whose Data is the server's PrivacyTerms value,
            // compared as strings.
            Assert.Equal(ServerProfile()["PrivacyTerms"].ToString(), LastStarted().Data.ToString());
            app.Phone.Back();
        }

        [Fact]
        public void DropdownTakesOnlyAListedValue()
        {
            OpenProfile();
            try
            {
                // Tapping the current zone value opens the dropdown popup rather than the text
                // popup.
                app.Phone.Tap("South");
                app.WaitFor("#MyProfileUpdateDropDownField");
                // Done stays disabled for any typed value not in the list. Here "Central" is not
                // listed, and the test expects a lowercase "north" to be refused as well.
                var done = (Button)Screen.Find("MyProfileUpdatePickerDone");
                app.Phone.Type("MyProfileUpdateNameField", "Central");
                Assert.False(done.IsEnabled);
                app.Phone.Type("MyProfileUpdateNameField", "north");
                Assert.False(done.IsEnabled);
                // Tapping the disabled Done must leave the server's zone unchanged.
                app.Phone.Tap("MyProfileUpdatePickerDone");
                Assert.Equal("South", (string)ServerProfile()["Zone"]);

                // Tapping a listed option saves at once and returns to the profile list, without
                // Done.
                app.Phone.Tap("North");
                var screen = app.WaitFor("#ProviewViewList");
                Assert.Contains("North", screen);
                Assert.Equal("North", (string)ServerProfile()["Zone"]);
                Assert.Equal("North", DbValue(11));
            }
            finally
            {
                // Cleanup first leaves the popup if it is still open, so the next taps land on the
                // profile list.
                if (!app.Phone.Read().Contains("#ProviewViewList"))
                    app.Phone.Back();
                // Reverts only if the device shows a changed zone: tapping North reopens the
                // popup, and choosing South saves it.
                if (DbValue(11) != "South")
                {
                    app.Phone.Tap("North");
                    app.WaitFor("#MyProfileUpdateDropDownField");
                    app.Phone.Tap("South");
                }
                app.Phone.Back();
            }
            Assert.Equal("South", (string)ServerProfile()["Zone"]);
        }

        [Fact]
        public void EmptiedMandatoryFieldIsRefusedAndKept()
        {
            OpenProfile();
            // A single space counts as empty for a mandatory field.
            EditText("Kumar", " ");
            // The message is the localized format filled with the last-name label, so it names the
            // field that was refused.
            Assert.Equal(string.Format(AppResource.ProfileMandatoryFields, AppResource.LastName), Phone.Dialog?.Message);
            app.Phone.Tap(AppResource.OKTitle);
            // After OK the edit popup stays open, with Done still showing.
            Assert.Contains("#MyProfileUpdateDone", app.Phone.Read());
            Assert.Equal("Kumar", (string)ServerProfile()["Last Name"]);
            Assert.Equal("Kumar", DbValue(-2));

            // CloseBtn drops the edit, and the old value is still listed.
            app.Phone.Tap("CloseBtn");
            Assert.Contains("Kumar", app.WaitFor("#ProviewViewList"));
            app.Phone.Back();
        }

        [Fact]
        public void RowTapOpensNoPopupOfflineOrOnAFixedField()
        {
            OpenProfile();
            // The email row is fixed, so tapping it opens neither a dialog nor the edit popup.
            app.Phone.Tap("asha@valdaren.local");
            Assert.Null(Phone.Dialog);
            Assert.DoesNotContain("#MyProfileUpdateNameField", app.Phone.Read());
            app.Phone.Back();
            try
            {
                // offline the profile comes from the database
                CrossConnectivity.Current.IsConnected = false;
                var screen = OpenProfile();
                foreach (var value in new[] { "Asha", "Kumar", "asha@valdaren.local", "E-1002" })
                    Assert.Contains(value, screen);
                // Offline, an editable row shows the network error instead of its edit popup.
                app.Phone.Tap("Kumar");
                Assert.Equal(AppResource.NetworkError, Phone.Dialog?.Message);
                app.Phone.Tap(AppResource.OKTitle);
                Assert.DoesNotContain("#MyProfileUpdateNameField", app.Phone.Read());
            }
            finally
            {
                // The plugin's flag is static, so it is reset here even after a failure; otherwise
                // every later test would run offline.
                CrossConnectivity.Current.IsConnected = true;
            }
            // This sits after the finally, so it runs only when the test passed.
            app.Phone.Back();
        }

        [Fact]
        public void PictureIsUploadedAndShownInTheMenu()
        {
            OpenMenu();
            // The URL is kept so the test can show that a Submit with no picture chosen changes
            // nothing on the server.
            var before = ServerProfile()["ProfilePicUrl"]?.ToString();
            app.Phone.Tap("UserBgImage");
            app.WaitFor(AppResource.SubmitBtnString);
            app.Phone.Tap(AppResource.SubmitBtnString);
            Assert.Equal(AppResource.ProfilePictureValidation, Phone.Dialog?.Message);
            app.Phone.Tap(AppResource.OKTitle);
            // Cancel must leave the menu open, as the IsPresented check confirms.
            app.Phone.Tap(AppResource.Cancel);
            app.WaitFor("#listView");
            Assert.True(Root.IsPresented);
            Assert.Equal(before, ServerProfile()["ProfilePicUrl"]?.ToString());

            var photo = Path.Combine(app.Home, "photo.png");
            // The fixed bytes are written to the fixture's home directory; the same file is later
            // compared with what the server serves.
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            try
            {
                // The media plugin hands this path back as the chosen photo. It is cleared in
                // finally so later tests do not pick it up.
                CrossMedia.Current.PhotoPath = photo;
                app.Phone.Tap("UserBgImage");
                app.Phone.Tap(AppResource.ProfileGallery);
                app.Phone.Tap(AppResource.SubmitBtnString);
            }
            finally
            {
                CrossMedia.Current.PhotoPath = null;
            }
            var screen = app.WaitFor("#UserCircularImage");
            Assert.True(Root.IsPresented);
            var url = ServerProfile()["ProfilePicUrl"].ToString();
            // The device row -4 must hold the same URL the server reports.
            Assert.Equal(url, DbValue(-4));
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(photo), http.GetByteArrayAsync(url).GetAwaiter().GetResult());
            var header = (FFImageLoading.Svg.Forms.SvgCachedImage)Screen.Find("UserCircularImage");
            Assert.Equal(url, ((UriImageSource)header.Source).Uri.ToString());
            Root.IsPresented = false;
        }

        [Fact]
        public void AboutShowsTheVersionPrivacyAndLicences()
        {
            OpenMenu();
            app.Phone.Tap(AppResource.AboutTitle);
            var screen = app.WaitFor(AppResource.LicensesText);
            // The version line is the localized format filled from the platform's IAppInformation
            // service.
            Assert.Contains(string.Format(AppResource.AppVersion, DependencyService.Get<IAppInformation>().GetVersionNumber()), screen);

            app.Phone.Tap(AppResource.Privacy);
            Assert.Equal(StringConstants.PrivacyUrl, LastStarted().Data.ToString());

            app.Phone.Tap(AppResource.LicensesText);
            screen = app.WaitFor("(LicenseTermsView)");
            // The label must equal the embedded licence text exactly, read from the app assembly's
            // resource stream.
            using (var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("ValdaRen.Content.ossLicenses.txt")))
                Assert.Equal(reader.ReadToEnd(), ((Label)Screen.Find("licensingTermsLabel")).Text);
            Assert.Contains("Xamarin.Forms", screen);
            app.Phone.Back();
            // Two Backs leave the licence view and then About.
            app.Phone.Back();
        }

        [Fact]
        public void ExitSendsTheAppToTheHomeScreen()
        {
            OpenMenu();
            app.Phone.Tap(AppResource.ExitTitle);
            var home = LastStarted();
            // Exit starts a home-screen intent and closes the menu; IsFinishing stays false, so
            // the activity is not finished.
            Assert.Equal(Intent.ActionMain, home.Action);
            Assert.Contains(Intent.CategoryHome, home.Categories);
            Assert.False(Root.IsPresented);
            Assert.False(app.Phone.Activity.IsFinishing);
        }
    }
}
