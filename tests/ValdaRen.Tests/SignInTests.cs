/*
 * Drives the app's sign-in paths end to end against the fixture's local server: the first-run
 * language choice, first-time profile entry, sign-out, token refresh after the server restarts,
 * refused or unreachable sign-ins, the store update prompt and a newly mandatory profile field.
 * Every test shares one app and one server, so a test that changes the server's user, the identity
 * provider or the signed-in state puts them back in a finally block, usually SignOutNow and then
 * StartServer with the default user. AtLanguages brings the app to the language screen, and
 * TapSignOut raises the logout dialog. ServerProfile reads what the server saved, using the app's
 * current token.
 */
using System.IO;
using ValdaRen.Droid.Helpers;
using ValdaRen.Example;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.View;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xunit;

namespace ValdaRen.Tests
{
    /// <summary>
    /// Tests in the "App" collection share one AppFixture, and xUnit runs them one at a time. Each
    /// test here depends on that, because they all drive the same phone and server.
    /// </summary>
    [Collection("App")]
    public class SignInTests
    {
        readonly AppFixture app;

        public SignInTests(AppFixture app) { this.app = app; }

        [Fact]
        public void FirstRunChoosesTheLanguageThenSignsInToTheCourses()
        {
            // AtLanguages returns the screen text, so the two language rows can be checked without
            // reading the screen again.
            var screen = AtLanguages();
            Assert.Contains("English", screen);
            Assert.Contains("Français", screen);

            // The default server user has a complete profile, so Continue leads straight to the
            // course list. The greeting is awaited on its own because it can show after the list.
            Assert.True(app.Phone.Tap("ContinueBtn"));
            app.WaitFor("#CourseListView");
            app.WaitFor("Hi Asha!");

            // No language was tapped, yet one is still stored by the sign-in.
            Assert.Equal("English", Settings.LocalizedLanguage);
            Assert.True(Settings.IsLoggedIn);
        }

        [Fact]
        public void ATappedLanguageIsStoredAndSetsTheCulture()
        {
            AtLanguages();
            // Runs inside try/finally so the French culture and the signed-in user are cleared by
            // SignOutNow even when an assert fails.
            try
            {
                Assert.True(app.Phone.Tap("Français"));
                app.Phone.Tap("ContinueBtn");
                app.WaitFor("#CourseListView");
                Assert.Equal("Français", Settings.LocalizedLanguage);
                // The setting keeps the language's display name, while the UI culture is checked
                // by its two-letter code.
                Assert.Equal("fr", System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName);
            }
            finally
            {
                SignOutNow();
            }
        }

        [Fact]
        public void SignOutFromTheSideMenuClearsTheUserAndShowsTheLanguagesAgain()
        {
            app.AtCourses();
            // a lesson downloaded to the folder the downloads are written to
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DroidConstants.PrivateFolderName);
            Directory.CreateDirectory(downloads);
            File.WriteAllText(Path.Combine(downloads, "lesson.pdf"), "%PDF");

            // The first logout dialog is answered No: the side menu stays on screen and the
            // sign-in and token are kept.
            TapSignOut();
            var screen = app.Phone.Read();
            Assert.Contains(AppResource.LogoutAlertMessage, screen);
            Assert.Contains("[button NO]", screen);
            Assert.True(app.Phone.Tap(AppResource.NoTitle));
            Assert.Contains("(MasterView)", app.Phone.Read());
            Assert.True(Settings.IsLoggedIn);
            Assert.NotEmpty(Settings.AuthData);

            // The second logout dialog is answered Yes, which clears the settings, the stored
            // account token, the stored courses and the downloads folder.
            TapSignOut();
            Assert.True(app.Phone.Tap(AppResource.YesTitle));
            app.WaitFor("#languageslistview");
            Assert.False(Settings.IsLoggedIn);
            Assert.Equal(string.Empty, Settings.LocalizedLanguage);
            Assert.False(Settings.IsProfileCompleted);
            Assert.Null(AccountStoreHelper.GetAccountStoreHelper().GetUserTokenFromAccount());
            Assert.Empty(DBAbstractionLayer.Instance().GetDefaultDB().GetAllCourses());
            Assert.False(Directory.Exists(downloads));

            // Signs in again so the tests that follow start at the courses.
            app.AtCourses();
        }

        [Fact]
        public void FirstTimeProfileIsAskedFieldByFieldSavedAndThePhotoTaken()
        {
            AtLanguages();
            try
            {
                // The "demo" user has no completed profile, so Continue opens the registration
                // flow field by field rather than the course list.
                app.StartServer("--user", "demo");
                app.Phone.Tap("ContinueBtn");
                app.WaitFor("#RegistrationFlowFirstName");
                Assert.False(Enabled("ContinueBtn"));
                app.Phone.Type("RegistrationFlowFirstName", "Dev");
                Assert.True(Enabled("ContinueBtn"));
                app.Phone.Tap("ContinueBtn");

                // The last name is typed and then emptied, which brings up the mandatory-field
                // message and turns Continue off.
                app.Phone.Type("RegistrationFlowLastName", "Rao");
                app.Phone.Type("RegistrationFlowLastName", "");
                Assert.Contains(string.Format(AppResource.ProfileMandatoryFields, AppResource.LastName), app.Phone.Read());
                Assert.False(Enabled("ContinueBtn"));
                // typed key by key: the text is valid again from the second key
                app.Phone.Type("RegistrationFlowLastName", "R");
                app.Phone.Type("RegistrationFlowLastName", "Rao");
                Assert.DoesNotContain(string.Format(AppResource.ProfileMandatoryFields, AppResource.LastName), app.Phone.Read());
                app.Phone.Tap("ContinueBtn");
                // This field takes free text, so a single Type is enough before Continue.
                app.Phone.Type("RegistrationFlowEntryType", "E-7");
                app.Phone.Tap("ContinueBtn");

                // the dropdown opens its popup on focus; Done only on one of its values
                Assert.True(app.Phone.Tap("RegistrationFlowDropDownType"));
                Assert.IsType<ProfileEditPopupView>(Screen.Top);
                app.Phone.Type("DropdownEntry", "north");
                // Typed text alone does not enable Done. Typing "No" narrows the popup's list so
                // the North row can be tapped, and that tap is enough to reach the photo step.
                Assert.False(Enabled("DonePickerBtn"));
                app.Phone.Type("DropdownEntry", "No");
                Assert.True(app.Phone.Tap("North"));

                // saved with PUT v1/Profile, then the photo step
                app.WaitFor("#RegistrationFlowTakePhoto");
                // The saved fields are checked in the server's own JSON, so the test proves the
                // save reached the server and not just the screen.
                var profile = ServerProfile();
                Assert.Contains("\"Value\":\"Rao\"", profile);
                Assert.Contains("\"Value\":\"North\"", profile);
                // The camera call hands back the file at PhotoPath, so the inline bytes are
                // written there before Take Photo is tapped.
                Plugin.Media.CrossMedia.Current.PhotoPath = Path.Combine(app.Home, "me.png");
                File.WriteAllBytes(Plugin.Media.CrossMedia.Current.PhotoPath, Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
                app.Phone.Tap("RegistrationFlowTakePhoto");
                app.Phone.Tap("RegistrationFlowSubmitButton");
                app.WaitFor("#CourseListView");
                app.WaitFor("Hi Dev!");
                Assert.True(Settings.IsProfileCompleted);
                // After Submit, the server's profile refers to the uploaded photo under its
                // profile files path.
                Assert.Contains("/files/profile/", ServerProfile());
            }
            finally
            {
                // PhotoPath is reset so later tests are not given this photo, and the "demo" user
                // is replaced by the default one.
                Plugin.Media.CrossMedia.Current.PhotoPath = null;
                SignOutNow();
                app.StartServer("--user", "asha");
            }
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheCallRetried()
        {
            app.AtCourses();
            app.WaitFor("Store safety"); // the first load from the server is over before the server goes
            try
            {
                // a new server knows no token of the app's; there the user is also enrolled in course 201
                app.StartServerWith(data => AppFixture.Asha(data)["Registered"].AsArray().Add(201));
                // The old token is kept so the test can prove that the refresh replaced it.
                var expired = Settings.AuthData;

                // pull to refresh: GET v1/Courses answers 401, the provider signs in anew, the call is made again
                Assert.True(app.Phone.Pull("CourseListView"));
                // Course 201 exists only on the new server, so its title shows that the retried
                // call reached the new server with a working token.
                app.WaitFor("Spreadsheet skills");
                Assert.NotEqual(expired, Settings.AuthData);
                // Reading the profile with the new token confirms the server accepts it.
                Assert.Contains("\"Value\":\"Asha\"", ServerProfile());
            }
            finally
            {
                SignOutNow();
                app.StartServer("--user", "asha");
            }
        }

        [Fact]
        public void AFailedRefreshBringsTheSignInBackWhichRetriesANullTokenThenReloadsThePage()
        {
            app.AtCourses();
            try
            {
                // a new server knows no token of the app's, and its user cancels on the sign-in page
                app.StartServer("--user", "cancel");
                Assert.True(app.Phone.Pull("CourseListView"));
                // The failed refresh leaves the token null and shows the error dialog over the
                // welcome page.
                var screen = app.WaitFor("-- dialog: " + AppResource.ErrorOccuredText);
                Assert.Contains(AppResource.LoginFailureText, screen);
                Assert.Contains("(WelcomeView)", screen);
                Assert.Null(Settings.AuthData);

                // signed in again, the courses page asks the server anew: Asha is now in course 201 too
                app.StartServerWith(data => AppFixture.Asha(data)["Registered"].AsArray().Add(201));
                // Dismiss retries the sign-in, this time against a server whose user signs in. The
                // courses page then reloads with course 201.
                app.Phone.Tap(AppResource.DismissText);
                app.WaitFor("Spreadsheet skills");
                Assert.DoesNotContain("(WelcomeView)", app.Phone.Read());
                Assert.NotNull(Settings.AuthData);
            }
            finally
            {
                // Phone.Dialog is still set only if the test stopped while the error dialog was
                // showing. In that case the default server is started and Dismiss is tapped so a
                // sign-in can finish before SignOutNow.
                if (Phone.Dialog != null)
                {
                    app.StartServer("--user", "asha");
                    app.Phone.Tap(AppResource.DismissText);
                }
                SignOutNow();
                app.StartServer("--user", "asha");
            }
        }

        [Fact]
        public void EmailSignsInThroughTheBrowserAndAgainWhenItsRefreshIsRefused()
        {
            app.AtCourses();
            try
            {
                // The provider is switched to EMAIL and the app relaunched. AtCourses then signs
                // in with it before the sign-out and fresh sign-in below.
                StartAppWith(EnumHelper.IdentityProvider.EMAIL);
                app.AtCourses();
                TapSignOut();
                app.Phone.Tap(AppResource.YesTitle);
                app.WaitFor("#languageslistview");
                // Activities started so far are counted, so the browser launch made by Continue
                // can be told apart from earlier ones.
                var opened = Android.Content.Context.StartedActivities.Count;
                app.Phone.Tap("ContinueBtn");
                app.WaitFor("Hi Asha!");
                Assert.True(Settings.IsLoggedIn);
                Assert.NotNull(Settings.AuthData);
                Assert.True(Android.Content.Context.StartedActivities.Count > opened);
                var browser = Android.Content.Context.StartedActivities.Last();
                Assert.Equal(Android.Content.Intent.ActionView, browser.Action);
                // The browser is opened with a VIEW intent at the server's external login page,
                // and the request names the en-US language.
                Assert.StartsWith(app.ServerUrl + "/ExternalAuthentication/Login?language=en-US", browser.Data.ToString());

                // a new server knows neither token: the refresh is refused, the browser signs in again, the courses reload
                app.StartServerWith(data => AppFixture.Asha(data)["Registered"].AsArray().Add(201));
                Assert.True(app.Phone.Pull("CourseListView"));
                app.WaitFor("Spreadsheet skills");
                // A second browser launch beyond the first shows that the refused refresh led to a
                // new browser sign-in, not an error.
                Assert.True(Android.Content.Context.StartedActivities.Count > opened + 1);
                // Settling for a second gives a late error dialog or welcome page time to appear
                // before the screen is checked.
                app.Phone.Settle(1000);
                var screen = app.Phone.Read();
                Assert.DoesNotContain("-- dialog", screen);
                Assert.DoesNotContain("(WelcomeView)", screen);
            }
            finally
            {
                // The default server comes first, so the relaunch with the LINKEDIN provider can
                // sign in.
                app.StartServer("--user", "asha");
                StartAppWith(EnumHelper.IdentityProvider.LINKEDIN);
            }
        }

        [Fact]
        public void BackOnTheSignInPageShowsTheExitPromptAndBackAgainExits()
        {
            AtLanguages();
            try
            {
                // nobody signs in: the sign-in page stays in front of the welcome page
                app.StartServer("--user", "none");
                app.Phone.Tap("ContinueBtn");
                app.WaitFor("-- sign-in page");
                // The first Back shows the exit prompt and keeps the activity alive. The second
                // Back finishes it.
                app.Phone.Back();
                var screen = app.WaitFor(AppResource.PressBackToExit);
                Assert.DoesNotContain("(WelcomeView)", screen);
                Assert.False(app.Phone.Activity.IsFinishing);
                app.Phone.Back();
                Assert.True(app.Phone.Activity.IsFinishing);
                Assert.False(Settings.IsLoggedIn);
            }
            finally
            {
                app.StartServer("--user", "asha");
                // The activity has finished, so the app is relaunched for the tests that follow.
                app.Phone.Relaunch();
            }
        }

        [Fact]
        public void ANewerVersionInTheStoreAsksToUpdateAfterSignInNoClosesTheAppYesOpensTheStorePage()
        {
            app.AtCourses();
            try
            {
                // the dialog can't be cancelled
                Android.Content.Store.Version = "2.0";
                app.Phone.Relaunch();
                app.WaitFor("-- dialog: " + StringConstants.NewUpdate);
                // Back leaves the dialog in place, so No can still be tapped and closes the app.
                app.Phone.Back();
                Assert.True(app.Phone.Tap(StringConstants.NoTitle));
                Assert.True(app.Phone.Activity.IsFinishing);

                // the store app can't take it (the intent names this app): the store's web page
                app.Phone.Relaunch();
                app.WaitFor("-- dialog: " + StringConstants.NewUpdate);
                Assert.True(app.Phone.Tap(StringConstants.YesTitle));
                Assert.True(app.Phone.Activity.IsFinishing);
                // The screen log shows that a VIEW intent was started for the store's web page for
                // this app's package.
                Assert.Contains("-- started: VIEW https://play.google.com/store/apps/details?id=com.valdaren.app&hl=en\n", app.Phone.Read());

                // A store version that is not newer brings no dialog after sign-in.
                Android.Content.Store.Version = "1.0";
                app.Phone.Relaunch();
                Assert.DoesNotContain("-- dialog:", app.AtCourses());
            }
            finally
            {
                // Clearing the store version and relaunching stops the prompt from showing up in
                // later tests.
                Android.Content.Store.Version = null;
                app.Phone.Relaunch();
            }
        }

        [Fact]
        public void AnUnknownUserIsToldSoAndCanSignInAgain()
        {
            AtLanguages();
            // The flag records whether the default server was already restored before OK was
            // tapped, so the finally block only does this when the test stopped earlier.
            var known = false;
            try
            {
                // the sign-in service answers #error=1379 for a user it does not know
                app.StartServer("--user", "nobody");
                app.Phone.Tap("ContinueBtn");
                var screen = app.WaitFor("-- dialog: " + AppResource.UnauthorizedTitle);
                Assert.Contains(AppResource.UnauthorizedMessage, screen);
                Assert.Null(Settings.AuthData);

                app.StartServer("--user", "asha");
                known = true;
                // OK retries the sign-in, which now reaches the default user.
                app.Phone.Tap(AppResource.OKTitle);
                app.WaitFor("Hi Asha!");
                Assert.True(Settings.IsLoggedIn);
                Assert.NotNull(Settings.AuthData);
            }
            finally
            {
                if (!known)
                {
                    app.StartServer("--user", "asha");
                    app.Phone.Tap(AppResource.OKTitle);
                }
            }
        }

        [Fact]
        public void ASignInThatCannotReachTheServiceIsToldSoAndTriedAgain()
        {
            AtLanguages();
            try
            {
                // With the server stopped, the sign-in cannot reach the service at all.
                app.StopServer();
                app.Phone.Tap("ContinueBtn");
                var screen = app.WaitFor("-- dialog: " + AppResource.ErrorOccuredText);
                Assert.Contains(AppResource.LoginFailureText, screen);
                Assert.Null(Settings.AuthData);

                app.StartServer("--user", "asha");
                app.Phone.Tap(AppResource.DismissText);
                app.WaitFor("Hi Asha!");
                Assert.NotNull(Settings.AuthData);
            }
            finally
            {
                if (Phone.Dialog != null)
                {
                    app.StartServer("--user", "asha");
                    app.Phone.Tap(AppResource.DismissText);
                }
            }
        }

        [Fact]
        public void ANewlyMandatoryFieldIsAskedUntilSaved()
        {
            AtLanguages();
            try
            {
                // the server now asks every user for a Zone, which Asha has not given
                app.StartServerWith(data =>
                {
                    // Zone becomes mandatory for every user and is removed from the default user's
                    // profile, so the app must ask for it after sign-in.
                    data["ProfileFields"].AsArray().First(f => (string)f["Name"] == "Zone")["Mandatory"] = true;
                    AppFixture.Asha(data)["Profile"].AsObject().Remove("Zone");
                });
                app.Phone.Tap("ContinueBtn");
                app.WaitFor("(MandatoryProfileFieldsPopupView)");
                // Back does not close the mandatory-fields popup, which stays on top.
                app.Phone.Back();
                Assert.IsType<MandatoryProfileFieldsPopupView>(Screen.Top);

                // Typing "so" narrows the list, but Done stays off until South is chosen from it.
                app.Phone.Type("DropdownEntry", "so");
                Assert.False(Enabled("DoneBtn"));
                app.Phone.Tap("South");
                Assert.True(Enabled("DoneBtn"));
                app.Phone.Tap("DoneBtn");
                app.WaitFor("#CourseListView");
                Assert.Contains("\"Value\":\"South\"", ServerProfile());
            }
            finally
            {
                SignOutNow();
                app.StartServer("--user", "asha");
            }
        }

        /// <summary>The language screen of a first run: signs out first when a user is signed in.</summary>
        string AtLanguages()
        {
            // Settling first lets pending navigation finish before the screen is read.
            app.Phone.Settle();
            if (!app.Phone.Read().Contains("#languageslistview"))
            {
                // AtCourses makes sure a user is signed in, so the side menu and its Logout entry
                // are there to tap.
                app.AtCourses();
                TapSignOut();
                app.Phone.Tap(AppResource.YesTitle);
            }
            return app.WaitFor("#languageslistview");
        }

        /// <summary>The app as a new install reads it: app.config's IdentityProvider, the provider chosen from it, the app started.</summary>
        void StartAppWith(EnumHelper.IdentityProvider provider)
        {
            // Sets both the config setting and the cached constant, so each place the app reads
            // the provider sees the new one.
            PCLAppConfig.ConfigurationManager.AppSettings["IdentityProvider"] = provider.ToString();
            StringConstants.identityProviders = provider;
            // The private defaultClient of the ClientAbstractionLayer singleton is swapped for a
            // new Lazy. The client is then built on first use after the relaunch; without this,
            // the Lazy would keep returning the client it already built for the previous provider.
            typeof(ClientAbstractionLayer).GetField("defaultClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(ClientAbstractionLayer.Instance(), new Lazy<ClientConfigurationManager>(() => new ClientConfigurationManager(StringConstants.loginFlowType)));
            app.Phone.Relaunch();
        }

        /// <summary>Opens the side menu with its button, unless it shows, and taps Logout.</summary>
        void TapSignOut()
        {
            // If the side menu is already showing, the hamburger is not tapped again before
            // Logout.
            if (!app.Phone.Read().Contains("(MasterView)"))
                Assert.True(app.Phone.Tap(AutomationConstants.HamburgerAutomationID));
            Assert.True(app.Phone.Tap("LogoutMenu"));
            // Logout must raise its confirmation dialog; the callers answer it Yes or No.
            Assert.NotNull(Phone.Dialog);
        }

        /// <summary>Signs out as the side menu's Yes does, from wherever the app is, and shows the language screen.</summary>
        void SignOutNow()
        {
            // Each open popup is removed without animation first, so none is left over the
            // language screen. The list is copied because the removals change the stack.
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList())
                popup.Navigation.RemovePopupPageAsync(popup, false);
            // The sign-out task is awaited by settling the phone in short steps until it
            // completes.
            var done = App.SignoutUser();
            while (!done.IsCompleted)
                app.Phone.Settle(100, 500);
            // The login page is shown directly, and the test waits for its language list before
            // returning.
            App.SetMainPageToLogin();
            app.WaitFor("#languageslistview");
        }

        /// <summary>
        /// Returns whether the control found by its automation id is enabled.
        /// </summary>
        static bool Enabled(string id) => ((VisualElement)Screen.Find(id)).IsEnabled;

        /// <summary>The profile the server holds for the signed-in user (GET v2/Profile).</summary>
        string ServerProfile()
        {
            // Uses a new HttpClient on each call with the app's current bearer token, so the
            // result reflects whatever token the app holds right now. It blocks on Result.
            using (var http = new System.Net.Http.HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.AuthData);
                return http.GetStringAsync(app.ServerUrl + "/api/v2/Profile").Result;
            }
        }
    }
}
