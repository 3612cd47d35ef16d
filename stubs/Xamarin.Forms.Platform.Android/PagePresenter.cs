// Stand-in for what Xamarin.Forms' Android platform does to pages when it shows them: the pages on screen
// (the top modal page, or the main page, down through navigation, tabbed and flyout pages) are
// platform-enabled and get Appearing; pages that leave the screen get Disappearing. The page tree on screen
// is laid out at the screen's size (Device.Info), as the platform's renderers do: its elements are
// platform-enabled (so Xamarin.Forms lays out their children when they change) and the outermost page is
// given the screen. A text input on screen takes the focus when asked (Focus, Unfocus), as its renderer's native
// view does, and the one that had it loses it. An element on screen whose type has a renderer registered
// (ExportRenderer) gets it once, as the platform makes it.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PagePresenter
    {
        readonly FormsApplication application;
        readonly Context context;
        readonly HashSet<Page> watched = new HashSet<Page>();
        List<Page> shown = new List<Page>();
        bool refreshPosted;

        public PagePresenter(FormsApplication application, Context context)
        {
            this.application = application;
            this.context = context;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FormsApplication.MainPage)) PostRefresh(); };
            application.DescendantAdded += (s, e) => PostRefresh();
            application.DescendantRemoved += (s, e) => PostRefresh();
            application.ModalPushed += (s, e) => PostRefresh();
            application.ModalPopped += (s, e) => PostRefresh();
            // a popup page, which is not laid out here, too comes on screen with its own renderers
            application.PageAppearing += (s, page) =>
            {
                if (!shown.Contains(page))
                    foreach (var element in page.Descendants().OfType<VisualElement>())
                    {
                        TakeFocusRequests(element);
                        MakeRenderer(element);
                    }
            };
        }

        /// <summary>The pages on screen, outermost first.</summary>
        public IReadOnlyList<Page> Shown => shown;

        void PostRefresh()
        {
            if (refreshPosted)
                return;
            refreshPosted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                refreshPosted = false;
                Refresh();
            });
        }

        /// <summary>Works out the pages on screen and tells those that come and go.</summary>
        public void Refresh()
        {
            var mainPage = application.MainPage;
            var now = new List<Page>();
            if (mainPage != null)
            {
                var modalStack = mainPage.Navigation.ModalStack;
                Collect(modalStack.Count > 0 ? modalStack.Last() : mainPage, now);
            }

            foreach (var page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)).ToList())
                page.SendDisappearing();
            var before = shown;
            shown = now;
            foreach (var page in now)
            {
                page.IsPlatformEnabled = true;
                if (watched.Add(page))
                    page.PropertyChanged += OnPagePropertyChanged;
            }
            foreach (var page in now.Where(p => !before.Contains(p)))
                page.SendAppearing();
            if (now.Count > 0)
                LayOut(now[0]);
        }

        /// <summary>Lays out the page tree at the screen's size; a flyout page's detail fills the screen.</summary>
        void LayOut(Page page)
        {
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            foreach (var element in page.Descendants().Prepend(page).OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
                TakeFocusRequests(element);
                MakeRenderer(element);
                if (element is FlyoutPage flyoutPage)
                    ((IFlyoutPageController)flyoutPage).FlyoutBounds = ((IFlyoutPageController)flyoutPage).DetailBounds = screen;
                else if (element is MasterDetailPage masterDetailPage)
                    ((IMasterDetailPageController)masterDetailPage).MasterBounds = ((IMasterDetailPageController)masterDetailPage).DetailBounds = screen;
            }
            page.Layout(screen);
        }

        void MakeRenderer(VisualElement element)
        {
            if (Platform.GetRenderer(element) == null && Internals.Registrar.Registered.GetHandlerTypeForObject(element) != null)
                Platform.CreateRendererWithContext(element, context);
        }

        static VisualElement focused;

        /// <summary>A text input's renderer answers its focus requests (once, however often it is laid out).</summary>
        static void TakeFocusRequests(VisualElement element)
        {
            if (element is InputView input)
            {
                input.FocusChangeRequested -= OnFocusChangeRequested;
                input.FocusChangeRequested += OnFocusChangeRequested;
            }
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && focused != null && focused != element)
                ((IElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            focused = e.Focus ? element : null;
            e.Result = true;
        }

        void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPage":
                case "Detail":
                case "Flyout":
                case "Master":
                case "IsPresented":
                    PostRefresh();
                    break;
                case "IsGestureEnabled":
                    // the drawer locked closed closes, as Android's DrawerLayout does
                    if (sender is FlyoutPage flyoutPage && !flyoutPage.IsGestureEnabled && flyoutPage.IsPresented)
                        flyoutPage.IsPresented = false;
                    break;
            }
        }

        static void Collect(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyoutPage:
                    if (flyoutPage.IsPresented)
                        Collect(flyoutPage.Flyout, pages);
                    Collect(flyoutPage.Detail, pages);
                    break;
                case IPageContainer<Page> container:
                    Collect(container.CurrentPage, pages);
                    break;
            }
        }
    }
}
