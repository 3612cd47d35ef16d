/*
 * Sets up the app's master-detail page, building its XAML layout and then taking its title from a
 * deployment constant.
 */
using ValdaRen.Helpers;
using Xamarin.Forms;
using static ValdaRen.Helpers.StringConstants;

namespace ValdaRen.View
{
    public partial class MasterDetailsView : MasterDetailPage
    {
        public MasterDetailsView()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so it replaces any title set in the XAML.
            Title = DeploymentConstants.AppTitle;
        }
    }
}
