/*
 * Page that starts token acquisition in its constructor and keeps retrying until a token is
 * delivered. A token closes this modal page and goes through MessagingCenter to the page given to
 * the constructor. A "BackPressed" result sets the exit flag and sends the exit message, and the
 * result "1379" shows an unauthorized alert, signs the user out and starts again.
 */
using System;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using Xamarin.Forms;


using System.Linq;


using ValdaRen.Model;

namespace ValdaRen.View
{
    public partial class WelcomeView : ContentPage
    {
        /// <summary>
        /// Set only once a token has been delivered; the null-token and exception paths check it
        /// before retrying.
        /// </summary>
        bool AcquireTokenStatus = false;
        BaseContentView mainPage;
        public object PlatformParameters { get; set; }
        #region Constructor, Events
        public WelcomeView(BaseContentView mainPage)
        {
            InitializeComponent();
            FlowDirection = StringConstants.FlexDirection;
            NavigationPage.SetHasNavigationBar(this, false);
            this.mainPage = mainPage;
            if (!AcquireTokenStatus)
            {
                acquireToken();
            }
        }

        /// <summary>
        /// async void, so the constructor cannot await it; every retry calls it again without
        /// awaiting, after the alert before it has been dismissed.
        /// </summary>
        async void acquireToken()
        {
            try
            {
              
                // Finds the code whose language name equals the stored setting; with no collection
                // or no match the code is null or the default key.
                string clientLangCode = StringConstants.localizationLanguagesAndCodes?.FirstOrDefault(x => x.Value.Equals(Settings.LocalizedLanguage)).Key;
                string token = await ClientAbstractionLayer.Instance().GetDefaultClient().Login(PlatformParameters, clientLangCode);
                if (token != null)
                {
                    if (token.Equals("BackPressed"))
                    {
                        MainPage.ShouldExitApp = true;
                        MessagingCenter.Send(string.Empty, StringConstants.ExitAppMsg);
                          OnBackButtonPressed();
                        return;
                    }
                    else if (token.Equals("1379"))
                    {
                        await DisplayAlert(AppResource.UnauthorizedTitle, AppResource.UnauthorizedMessage, AppResource.OKTitle);
                      
                        await App.SignoutUser();
                        // This retry runs after sign-out without checking AcquireTokenStatus.
                        acquireToken();
                    }
                    else
                    {
                        // The modal page is closed before the token is sent, and the flag is set
                        // after both.
                        await Navigation.PopModalAsync();
                        MessagingCenter.Send<BaseContentView, string>(mainPage, "messageAuthToken", token);
                        AcquireTokenStatus = true;
                    }

                }
                else
                {
                    // A null token shows an error, then retries while no token has been delivered.
                    await UtilityHelper.ShowErrorAlert(AppResource.ErrorOccuredText, AppResource.LoginFailureText, AppResource.DismissText);
                       if (!AcquireTokenStatus)
                    {
                        acquireToken();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception's message is appended to the alert text before the same retry rule
                // applies.
                await UtilityHelper.ShowErrorAlert(AppResource.ErrorOccuredText, AppResource.ExceptionMessageText + ex.Message, AppResource.DismissText);
                if (!AcquireTokenStatus)
                {
                    acquireToken();
                }
            }
        }
        #endregion

        #region Implicit Event Methods
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        #endregion
    }
}
