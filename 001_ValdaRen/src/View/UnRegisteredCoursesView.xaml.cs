/*
 * Lists courses the user can register for, bound to an UnRegisteredCoursesModel built from the
 * parent CourseView. Tapping an item calls RegisterCourse, and a Success result flags CourseView's
 * course list for refresh. When the model raises showLoginViewOnTokenFailure, the view sets itself
 * as update listener, calls SubscribeForAuthToken and pushes a modal WelcomeView.
 * NavigateViewHandling then reloads the categories from the service. Size changes switch the
 * list's item template between portrait and landscape layouts.
 */
using System;
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnRegisteredCoursesView : BaseContentView, IViewUpdateListener
    {
        UnRegisteredCoursesModel unRegisteredCoursesModel;
        /// <summary>
        /// Last allocated size. Both start at 0, so the first positive allocation always differs
        /// and sets the template.
        /// </summary>
        double width;
        double height;

        DataTemplate portraitCourseDataTemplate;
        DataTemplate landscapeCourseDataTemplate;


        private CourseView listenerView;
        public UnRegisteredCoursesView(CourseView parentView)
        {
            InitializeComponent();
            listenerView = parentView;

            Title = LocResources.AppResource.FindMoreCourses;
            unRegisteredCoursesModel = new UnRegisteredCoursesModel(parentView);
            BindingContext = unRegisteredCoursesModel;
            unRegisteredCoursesModel.showLoginViewOnTokenFailure += ShowLoginView;
            portraitCourseDataTemplate = new DataTemplate(typeof(ContentViews.CourseItemFindMore));
            landscapeCourseDataTemplate = new DataTemplate(typeof(ContentViews.CourseItemFindMoreLandscape));

            UnRegCourseList.ItemTemplate = portraitCourseDataTemplate;
            UnRegCourseList.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection keeps the tapped row from staying highlighted.
                UnRegCourseList.SelectedItem = null;

                // The cast assumes every list item is a Course; any other item type throws
                // InvalidCastException.
                var c = (Course)e.Item;
                var result = await unRegisteredCoursesModel.RegisterCourse(c);
                if (result == EnumHelper.Status.Success)
                {
                    // Only a Success result flags the course list for refresh; any other result
                    // leaves the flag as it was.
                    CourseView.IsRefreshCourseList = true;
                }
            };
        }

        /// <summary>
        /// Explicit implementation, so it is reachable only through IViewUpdateListener. The token
        /// argument is not used, and the call only reloads categories.
        /// </summary>
        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            unRegisteredCoursesModel.GetUnregisteredCategoriesDataFromService();
        }

        public async void ShowLoginView(object sender, bool showLoginView)
        {
            // The listener and the subscription are set up before the modal WelcomeView is pushed
            // with this view passed in.
            SetViewUpdateListener(this);
            SubscribeForAuthToken();
            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        protected override bool OnBackButtonPressed()
        {
            // The registration popup is closed before base handling decides whether the back press
            // is consumed.
            unRegisteredCoursesModel.CloseRegisterationPopup();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            unRegisteredCoursesModel.OnViewDisappear();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            bool isAccessibilityEnabled = DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled();
            if (isAccessibilityEnabled)
            {
                await Task.Delay(500);
                UtilityHelper.SetAccessibilityFocusToControl(CourseSearchBar);
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Non-positive sizes are ignored, and an unchanged size skips resetting the template.
            if (width > 0 && height > 0)
            {
                if (width != this.width || height != this.height)
                {
                    this.width = width;
                    this.height = height;

                    //Change ListView ItemTemplate Layout if screen is Landscape to
                    //Display course items in 2 column format

                    UnRegCourseList.ItemTemplate = width > height ? landscapeCourseDataTemplate
                                                                 : portraitCourseDataTemplate;
                }
            }
        }
    }
}
