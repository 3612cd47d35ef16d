/*
 * Lets the user pick a language from the view model's list and then announces the choice to the
 * rest of the app. Tapping a row moves the highlight flag from the previously tracked index to the
 * tapped item. Continue either shows an alert when the email identity provider is configured and
 * Chrome is not enabled, or sends "languageSelected" through MessagingCenter with the chosen name,
 * falling back to the first entry.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Model;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.View;
using ValdaRen.ViewModel;
using System.Globalization;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageSelectionView : ContentView
    {
        string SelectedLanguage { get; set; }
        /// <summary>
        /// Index of the highlighted row; it starts at 0, so the first tap clears the flag on the
        /// first entry.
        /// </summary>
        int selectedItemIndex = 0;
        MainPage mainPage;

        LanguageSelectionViewModel LanguageModel
        {
            get;
            set;
        }

        public LanguageSelectionView(MainPage mainPage)
        {
            InitializeComponent();
            this.mainPage = mainPage;
            LanguageModel = new LanguageSelectionViewModel();
            BindingContext = LanguageModel;
            ContinueBtn.Text = AppResource.LoginBtnText;
            WelcomeLbl.Text = string.Format(CultureInfo.InvariantCulture, AppResource.WelcomeTo, Environment.NewLine + mainPage.Title);
            PrefferedLangLbl.Text = AppResource.ChooseLanguage;
            // With one language the list and prompt are hidden, so no tap can occur and Continue
            // uses the first entry.
            languageslistview.IsVisible = PrefferedLangLbl.IsVisible = LanguageModel.languages.Count > 1;

            //Event on selecting an item in the list
            languageslistview.ItemTapped += (sender, e) =>
            {
                LanguageModel.languages[selectedItemIndex].IsHighlightSelectedItem = false;
                LanguageMenu item = (LanguageMenu)e.Item;
                SelectedLanguage = item.languageName;
                // Stored so the next tap can clear this row's highlight.
                selectedItemIndex = LanguageModel.languages.IndexOf(item);
                LanguageModel.languages[selectedItemIndex].IsHighlightSelectedItem = true;
                ((ListView)sender).SelectedItem = null;
            };
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The configured string is upper-cased before parsing, so it must match an
                // IdentityProvider member name; a non-matching string throws and is handled below.
                if ((EnumHelper.IdentityProvider)Enum.Parse(typeof(EnumHelper.IdentityProvider), DeploymentConstants.IdentityProviderString.ToUpperInvariant()) == EnumHelper.IdentityProvider.EMAIL && !DependencyService.Get<IAuthenticator>().IsChromeEnabled())
                {
                    await mainPage.DisplayAlert(string.Empty, AppResource.EnableChromeText, AppResource.OKTitle);
                }
                else
                {
                    if (SelectedLanguage == null)
                    {
                        // No row was tapped, so the first language is the default.
                        SelectedLanguage = LanguageModel.languages.FirstOrDefault().languageName;
                    }
                    MessagingCenter.Send(mainPage, "languageSelected", SelectedLanguage);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on languages continue clicked: ", ex);
            }
        }
    }
}
