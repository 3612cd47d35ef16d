// Stand-in for the ViewPagerIndicator library's namespace Com.ViewPagerIndicator. 002 imports the namespace
// (CheckAccessibility, JSEnabledWebViewRenderer) and calls none of its members.
namespace Com.ViewPagerIndicator
{
    public class CirclePageIndicator : Android.Views.View
    {
        public CirclePageIndicator(Android.Content.Context context) : base(context) { }
    }
}
