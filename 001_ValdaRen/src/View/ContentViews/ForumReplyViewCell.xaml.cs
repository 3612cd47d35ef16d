/*
 * A Xamarin.Forms list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View.ContentViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForumReplyViewCell : ViewCell {

        public ForumReplyViewCell() {
            // Builds the views declared in XAML.
            this.InitializeComponent();
        }
    }
}
