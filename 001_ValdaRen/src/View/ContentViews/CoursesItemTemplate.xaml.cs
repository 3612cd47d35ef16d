/*
 * Sizes a course tile by binding its width request to TileSize on the view model held by
 * CoursesViewModelLocator.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoursesItemTemplate : StackLayout
    {
        public CoursesItemTemplate()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates CourseTile from the XAML.
            CourseTile.SetBinding(WidthRequestProperty, new Binding("TileSize", source: CoursesViewModelLocator.CoursesViewModel));
        }
    }
}
