/*
 * Builds the about page: a list of two menu entries, a tap handler that opens the privacy link or
 * pushes the license page, and a version label filled from a platform service. All setup after
 * InitializeComponent runs in one try block, so any failure goes to the shared exception handler.
 */
using System;
using System.Collections.Generic;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentPage
    {
        public AboutView()
        {
            InitializeComponent();

            try
            {
                listView.ItemsSource = GetMenuItems();
                listView.ItemTapped += (sender, e) =>
                {
                    // Clearing the selection removes the row highlight after each tap.
                    listView.SelectedItem = null;

                    var Item = e.Item as Model.Menu;

                    // Entries are matched by their localized title, so the two titles must differ;
                    // only the privacy entry carries a Url.
                    if (Item.Title == LocResources.AppResource.Privacy)
                    {
                        Device.OpenUri(new Uri(Item.Url));
                    }
                    else if(Item.Title == LocResources.AppResource.LicensesText)
                    {
                        Navigation.PushAsync(new LicenseTermsView());
                    }
                };

                VersionLabel.Text = string.Format(LocResources.AppResource.AppVersion, DependencyService.Get<IAppInformation>().GetVersionNumber());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in AboutView: ", ex);
            }
        }

        List<Model.Menu> MenuItems { get; set; }

        private List<Model.Menu> GetMenuItems()
        {
            // A new list is built and stored in MenuItems on each call.
            MenuItems = new List<Model.Menu>() {
                new Model.Menu() { Title = LocResources.AppResource.Privacy, Url = Helpers.StringConstants.PrivacyUrl },
                new Model.Menu() { Title = LocResources.AppResource.LicensesText }
            };

            return MenuItems;
        }
    }
}
