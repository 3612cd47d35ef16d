/*
 * Shows a pre-login screen with the app title and two buttons. Login closes the topmost modal
 * page, if there is one, and then opens a WelcomeView modally, passing it the stored parent page.
 * Register opens a registration URL outside the app.
 */
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreLoginPage : BaseContentView
    {
        /// <summary>
        /// Kept only to hand on to the WelcomeView that login creates.
        /// </summary>
        internal BaseContentView parentPage;
        public PreLoginPage(BaseContentView parentPage)
        {
            InitializeComponent();

            this.parentPage = parentPage;

            LogoName.Text = DeploymentConstants.AppTitle;

            LoginBtn.Text = AppResource.LoginBtnText;
            LoginBtn.Clicked += LoginBtn_Clicked;

            RegisterBtn.Text = AppResource.RegisterBtnText;
            RegisterBtn.Clicked += RegisterBtn_Clicked;
        }
        private async void LoginBtn_Clicked(object sender, EventArgs e)
        {
            // Only the top modal is popped, so logging in from a modal page replaces that page
            // rather than stacking another one on it.
            if (App.NavRootpage.Navigation.ModalStack.Count() > 0)
            {
                await App.NavRootpage.Navigation.PopModalAsync();
            }
            await App.NavRootpage.Navigation.PushModalAsync(new WelcomeView(this.parentPage));
        }
        private void RegisterBtn_Clicked(object sender, EventArgs e)
        {
            // The URL opens externally, and the navigation stack is left untouched.
            Device.OpenUri(new Uri(StringConstants.LinkedInRegisterUrl));
        }
    }
}
