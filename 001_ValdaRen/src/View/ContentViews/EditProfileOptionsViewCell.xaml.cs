/*
 * Code-behind for a list cell whose layout lives in compiled XAML; the constructor only loads that
 * markup.
 */
using ValdaRen.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfileOptionsViewCell : ViewCell
    {
        public EditProfileOptionsViewCell()
        {
            InitializeComponent();
        }
    }
}
