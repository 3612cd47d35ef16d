/*
 * Draws a TabbedView as a custom layout: a BottomBar along the bottom edge and the current page's
 * renderer view above it. A tab tap travels OnTabSelected → LoadPageContent(int) → ShowPage →
 * LoadPageContent(Page). That path hides the previous page's renderer and creates or reuses the
 * renderer for the new one. Page renderers are kept as children and switched between Visible and
 * Gone rather than rebuilt. A CurrentPage change from the Forms side selects the matching bar tab.
 * _lastSelectedTabIndex stops a repeat of the same index from reloading the page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BottomNavigationBar;
using BottomNavigationBar.Listeners;
using Android.Content;
using Android.Views;
using Android.Widget;
using ValdaRen.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content.Res;
using ValdaRen.Helpers;
using ValdaRen.Droid;

namespace ValdaRen.Droid.CustomRenderers
{
    class TabPageRenderer : Xamarin.Forms.Platform.Android.VisualElementRenderer<View.TabbedView>
      , IOnTabClickListener

    {
        private BottomBar _bottomBar;
        private Page _currentPage;
        /// <summary>
        /// -1 means nothing is selected, so the first ShowPage(0) always loads.
        /// </summary>
        private int _lastSelectedTabIndex = -1;

        public TabPageRenderer(Context context) : base(context)
        {
            // Turns off the base class's automatic child packaging; this renderer adds page views
            // itself.
            AutoPackage = false;
        }

        public TabPageRenderer(Context context, IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(context)
        {
            AutoPackage = false;
        }

        public void OnTabSelected(int position)
        {
            LoadPageContent(position);
        }

        /// <summary>
        /// Tapping the active tab again does nothing.
        /// </summary>
        public void OnTabReSelected(int position) { }

        protected override void OnElementChanged(ElementChangedEventArgs<View.TabbedView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                ClearElement(e.OldElement);
            if (e.NewElement != null)
                InitializeElement(e.NewElement);
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentPage") && _bottomBar != null)
            {
                var page = sender as View.TabbedView;
                if (page != null)
                {
                    // If CurrentPage is not among Children, IndexOf returns -1.
                    var index = page.Children.IndexOf(page.CurrentPage);
                    _bottomBar.SelectTabAtPosition(index, true);
                }
            }
            // The last child takes the NoticeBoardICon icon, and all bar items are rebuilt so the
            // change shows.
            if (e.PropertyName.Equals("NoticeBoardICon") && _bottomBar != null)
            {
                var page = sender as View.TabbedView;
                var navPage = page.Children.LastOrDefault();
                if (navPage != null)
                {
                    navPage.Icon = page.NoticeBoardICon;
                    this.PopulateBottomBarItems(_bottomBar, page.Children);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Teardown runs only on managed disposal.
            if (disposing)
                ClearElement(Element);
            base.Dispose(disposing);
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (Element == null)
                return;
            var width = r - l;
            var height = b - t;
            // The first pass lets the bar find its natural height, with at most the full height.
            // The second pass fixes the bar to exactly its item container's height.
            _bottomBar.Measure(
                            MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                            MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            _bottomBar.Measure(
                            MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                            MeasureSpec.MakeMeasureSpec(_bottomBar.ItemContainer.MeasuredHeight, MeasureSpecMode.Exactly));
            var tabHeight = _bottomBar.ItemContainer.MeasuredHeight;
            // The bar is pinned to the bottom. For example, b = 2000 with a tab height of 150
            // places it from 1850 to 2000.
            _bottomBar.Layout(0, b - tabHeight, width, b);

            // Pixels are converted to Forms units. For example, width 1080, height 2000, tab 150
            // and density 2.5 give 432 × 740.
            var scale = Resources.System.DisplayMetrics.Density;
            var screenWidth = (double)(width) / scale;
            var screenHeight = (double)(height - tabHeight) / scale;

            if (_currentPage != null)
            {
                var currentPageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(_currentPage);
                currentPageRenderer.Element.Measure(screenWidth, screenHeight, MeasureFlags.None);
                currentPageRenderer.Element.Layout(new Rectangle(0, 0, screenWidth, screenHeight));

                currentPageRenderer.UpdateLayout();
            }
        }
        private void InitializeElement(View.TabbedView element)
        {
            PopulateChildren(element);
        }

        private void PopulateChildren(View.TabbedView element)
        {
            // Any earlier bar is detached before a new one is created, so only one bar is ever a
            // child.
            _bottomBar?.RemoveFromParent();

            _bottomBar = CreateBottomBar(element.Children);
            AddView(_bottomBar);

            //Set first page as default page to startup
            LoadPageContent(0);
        }

        private void ClearElement(View.TabbedView element)
        {
            // The current page's renderer and view are disposed. The bar is torn down only inside
            // this branch, when a current page exists.
            if (_currentPage != null)
            {
                var currentPageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(_currentPage);
                if (currentPageRenderer != null)
                {
                    currentPageRenderer.View.RemoveFromParent();

                    currentPageRenderer.View.Dispose();
                    currentPageRenderer.Dispose();
                    _currentPage = null;
                }

                if (_bottomBar != null)
                {
                    _bottomBar.RemoveFromParent();
                    _bottomBar.Dispose();
                    _bottomBar = null;
                }
            }
        }
        private BottomBar CreateBottomBar(System.Collections.Generic.IEnumerable<Page> pageIntents)
        {
            var bar = new BottomBar(Context);
            bar.SetOnTabClickListener(this);

            bar.UseFixedMode();
            bar.NoTabletGoodness();

            // Items are filled before the bar is returned and added as a child.
            PopulateBottomBarItems(bar, pageIntents);
            bar.ItemContainer.SetBackgroundColor(Android.Graphics.Color.White);
            return bar;
        }
        private void PopulateBottomBarItems(BottomBar bar, System.Collections.Generic.IEnumerable<Page> pages)
        {
            // Each page's Icon is cast to a string and used as a drawable resource name, with the
            // page Title as the tab label.
            var tabs =
                pages
                    .Select(x => new BottomBarTab(
                                    this.Resources.GetDrawable((string)x.Icon),
                                    x.Title));
            bar.SetItems(tabs.ToArray());
        }
        private void LoadPageContent(int position)
        {
            ShowPage(position);
        }
        private void ShowPage(int position)
        {
            // Reselecting the same position loads nothing, but the index is still recorded.
            if (position != _lastSelectedTabIndex)
            {
                // A position outside Children throws.
                Element.CurrentPage = Element.Children[position];

                //Loads and shows the selected page
                if (Element.CurrentPage != null)
                    LoadPageContent(Element.CurrentPage);
            }
            _lastSelectedTabIndex = position;
        }

        private void LoadPageContent(Page page)
        {
            // The old page is hidden before _currentPage is replaced; after that call the old
            // reference is gone.
            UnloadCurrentPage();
            _currentPage = page;
            LoadCurrentPage();
            Element.CurrentPage = _currentPage;
        }
        private void LoadCurrentPage()
        {
            var currentPageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(_currentPage);
            if (currentPageRenderer == null)
            {
                // The first visit creates the renderer with MainActivity.Instance as context,
                // registers it on the page and adds its view once. Later visits find it through
                // GetRenderer.
                currentPageRenderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(_currentPage, MainActivity.Instance);
                Xamarin.Forms.Platform.Android.Platform.SetRenderer(_currentPage, currentPageRenderer);
                AddView(currentPageRenderer.View);
            }
            else
            {
                (_currentPage as BaseContentView)?.SendAppearing();
            }

            currentPageRenderer.View.Visibility = ViewStates.Visible;
        }

        private void UnloadCurrentPage()
        {
            if (_currentPage != null)
            {
                (_currentPage as BaseContentView)?.SendDisappearing();

                var currentPageRenderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(_currentPage);
                if (currentPageRenderer != null)
                    currentPageRenderer.View.Visibility = ViewStates.Gone;
            }
        }
    }
}
