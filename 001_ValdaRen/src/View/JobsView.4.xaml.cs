/*
 * Creates the jobs content view, whose constructor builds its layout from XAML markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using ValdaRen.Database;
using static ValdaRen.GeneralEnum;
using ValdaRen.Helper;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using ValdaRen.HttpManager;

namespace ValdaRen.View
{
    public partial class JobsView : BaseContentView
    {
        public JobsView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
