/*
 * Page header view whose title, user name and back-button visibility properties write straight
 * through to named XAML controls. Its back button notifies the top page of the navigation stack
 * and then pops it.
 */
using ValdaRen.Helpers;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        public HeaderView()
        {
            InitializeComponent();
            // Goes through the setter so the UserName label is also set, which needs
            // InitializeComponent to have run first.
            this.userName = "";
            BackBtn.BackgroundColor = Color.Transparent;
        }

        private string _headerTitle,_userName;
        private bool _setHasBackButton;
        
        public string headerTitle
        {
            get => _headerTitle;
            set
            {
                _headerTitle = value;
                HeaderTitle.Text = _headerTitle;
            }
        }

        public string userName
        {
            get => _userName;
            set
            {
                _userName = value;
                UserName.Text = _userName;
            }
        }

        public bool setHasBackButton
        {
            get => _setHasBackButton;
            set
            {
                _setHasBackButton = value;
                BackBtn.IsVisible = _setHasBackButton;
            }
        }

        private void BackBtn_Clicked(object sender, EventArgs args)
        {
            Page page = Navigation.NavigationStack.LastOrDefault();
            if (page != null)
                page.SendBackButtonPressed();

            // The pop runs whatever SendBackButtonPressed returns, and its task is not awaited, so
            // the handler returns before navigation finishes.
            Navigation.PopAsync();
        }
    }
}
