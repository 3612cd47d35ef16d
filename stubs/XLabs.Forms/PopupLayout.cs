// Stand-in for XLabs.Forms (XLabs.Forms.Controls.PopupLayout): a layout holding one content view,
// over which a popup could be shown; the app only uses it as the content's container.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class PopupLayout : ContentView
    {
    }
}
