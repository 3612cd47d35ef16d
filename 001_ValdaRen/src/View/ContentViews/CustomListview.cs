using Xamarin.Forms;

namespace ValdaRen.View.ContentViews
{
    /// <summary>
    /// A ListView whose platform view keeps no saved state of its own, so a recreated page does
    /// not restore stale rows.
    /// </summary>
    public class CustomListview : ListView
    {
    }
}
