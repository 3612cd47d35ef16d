// Stand-in for the BottomNavigationBar library: a bottom tab bar with its tabs and click listener, the
// members 002's TabPageRenderer calls.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using BottomNavigationBar.Listeners;

namespace BottomNavigationBar
{
    public class BottomBarTab : Java.Lang.Object
    {
        public BottomBarTab(Drawable icon, string title)
        {
            Icon = icon;
            Title = title;
        }

        public Drawable Icon { get; }
        public string Title { get; }
    }

    public class BottomBar : FrameLayout
    {
        IOnTabClickListener listener;

        public BottomBar(Context context) : base(context)
        {
            ItemContainer = new LinearLayout(context);
            AddView(ItemContainer);
        }

        public LinearLayout ItemContainer { get; }
        public BottomBarTab[] Items { get; private set; } = new BottomBarTab[0];
        public int CurrentTabPosition { get; private set; }

        public void SetOnTabClickListener(IOnTabClickListener listener) => this.listener = listener;
        /// <summary>
        /// UseFixedMode and NoTabletGoodness do nothing in this stub; in the library they set how
        /// the tabs are laid out.
        /// </summary>
        public void UseFixedMode() { }
        public void NoTabletGoodness() { }
        /// <summary>
        /// This only stores the tabs, unlike the library, which also builds a tab view for each
        /// one.
        /// </summary>
        public void SetItems(params BottomBarTab[] items) => Items = items;

        public void SelectTabAtPosition(int position, bool animate)
        {
            bool reselected = position == CurrentTabPosition;
            CurrentTabPosition = position;
            if (reselected)
                listener?.OnTabReSelected(position);
            else
                listener?.OnTabSelected(position);
        }
    }
}

namespace BottomNavigationBar.Listeners
{
    public interface IOnTabClickListener
    {
        void OnTabSelected(int position);
        void OnTabReSelected(int position);
    }
}
