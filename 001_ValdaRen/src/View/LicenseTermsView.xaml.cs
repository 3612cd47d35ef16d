/*
 * Page that shows license text read from a resource embedded in the assembly defining App, filling
 * a label once the XAML is built.
 */
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValdaRen.Resource;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseTermsView : ContentPage
    {
        public LicenseTermsView()
        {
            // Must run first, since it creates licensingTermsLabel, which is assigned below.
            InitializeComponent();

            // Takes the device's layout direction, so right-to-left locales mirror the page.
            FlowDirection = Device.FlowDirection;

            // The resource name must match exactly; an unmatched name yields a null stream, which
            // StreamReader rejects by throwing.
            using (var reader = new StreamReader(IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("ValdaRen.Content.ossLicenses.txt")))
            {
                licensingTermsLabel.Text = reader.ReadToEnd();
            }
        }
    }
}
