/*
 * Shows courses the user is not registered in, with the course grid built in code on tablets. The
 * constructor binds the view to an UnRegisteredCoursesModel and subscribes to its token-failure
 * event. That event opens a modal WelcomeView with this instance as the update listener, and the
 * listener callback asks the model to reload categories. Course taps and register-button clicks
 * are passed to the model, and a successful registration sets CourseView's static refresh flag.
 */
using CarouselView.FormsPlugin.Abstractions;
using ValdaRen.Behaviours;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View.ContentViews;
using ValdaRen.View.Converters;
using ValdaRen.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnRegisteredTabletCoursesView : BaseContentView, IViewUpdateListener
    {
        private UnRegisteredCoursesModel unRegisteredCoursesModel;
        private CourseView listenerView;
        /// <summary>
        /// The last allocated size, compared in OnSizeAllocated so the grid is rebuilt only when
        /// the size actually changes.
        /// </summary>
        double width;
        double height;
        public UnRegisteredTabletCoursesView(CourseView parentView)
        {
            InitializeComponent();
            listenerView = parentView;
            Title = LocResources.AppResource.FindMoreCourses;
            unRegisteredCoursesModel = new UnRegisteredCoursesModel(parentView);
            unRegisteredCoursesModel.showLoginViewOnTokenFailure += ShowLoginView;
            BindingContext = unRegisteredCoursesModel;
        }
        /// <summary>
        /// Calls made through an IViewUpdateListener reference dispatch to the explicit
        /// implementation below, not to this public method.
        /// </summary>
        public void NavigateViewHandling(string token)
        {
        }
        public async void ShowLoginView(object sender, bool showLoginView)
        {
            // The listener is registered and the token subscription made before the login modal is
            // pushed.
            SetViewUpdateListener(this);
            SubscribeForAuthToken();
            await Navigation.PushModalAsync(new WelcomeView(this));
        }
        public void Category_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var category = (ListView)sender;
            // Clearing the selection lets the same category be tapped again, since ListView raises
            // ItemSelected only when the selection changes.
            category.SelectedItem = null;
        }
        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            unRegisteredCoursesModel.GetUnregisteredCategoriesDataFromService();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            try
            {
                if (width != this.width || height != this.height)
                {
                    this.width = width;
                    this.height = height;
                    // Course progress width is taken from the main page, not this view, minus a
                    // fixed 40.
                    Course.ProgressStackWidth = Application.Current.MainPage.Width - 40;
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        // A fresh CollectionView replaces the previous one on every size change;
                        // its ItemsSource binding resolves against the inherited model
                        // BindingContext.
                        CollectionView CourseCollectionView = new CollectionView()
                        {
                            ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                            BackgroundColor = Color.White,
                            ItemTemplate = new DataTemplate(typeof(CategoryUnregisteredCourseTemplate)),
                            SelectionMode = SelectionMode.Single
                        };
                        CourseCollectionView.SelectionChanged += CourseCollectionView_SelectionChanged;
                        CourseCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "SelectedCategoryCourses");
                        int gridWidth = (int)width;
                        if (unRegisteredCoursesModel.CategorySectionVisible)
                        {
                            gridWidth = (int)(width * 0.75);
                        }
                        // Columns are 200 wide and need 20 of spare width each. At width 1024 with
                        // categories shown, gridWidth is 768 and the count is 3; 168 is left over,
                        // 60 is required, so the padding is 54 per side. Without categories, 5
                        // columns leave 24 < 100, so the count drops to 4 and the padding is 72.
                        int numberOfColumns = gridWidth / 200;
                        while ((gridWidth - numberOfColumns * 200) < numberOfColumns * 20) numberOfColumns--;
                        int availableSpace = gridWidth - (200 * numberOfColumns);
                        int requiredSpace = (numberOfColumns * 20);
                        int remainingSpace = availableSpace - requiredSpace;
                        // Splitting the leftover width between both sides centres the grid.
                        CoursesStack.Padding = new Thickness(remainingSpace / 2, 0);
                        CourseCollectionView.ItemsLayout = new GridItemsLayout(numberOfColumns, ItemsLayoutOrientation.Vertical);
                        CoursesStack.Children.Clear();
                        CoursesStack.Children.Add(CourseCollectionView);
                    }
                }
            }
            catch (Exception ex)
            {
                // Layout errors are reported here instead of propagating out of the size callback.
                ExceptionHandler.HandleException("Error in UnRegisteredTabletCoursesView.OnSizeAllocated(): ", ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus moves to the search bar only when the platform accessibility service reports
            // it is on.
            if (DependencyService.Get<ICheckAccessibility>().IsAccessibilityEnabled())
            {
                UtilityHelper.SetAccessibilityFocusToControl(CourseSearchBar);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            unRegisteredCoursesModel.OnViewDisappear();
        }
        private void CourseCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CollectionView CourseCollectionView = sender as CollectionView;
            // Resetting SelectedItem below raises SelectionChanged again with null; this check
            // stops that second call from reaching the model.
            if (CourseCollectionView.SelectedItem != null)
            {
                unRegisteredCoursesModel.CourseClicked(CourseCollectionView.SelectedItem);
                CourseCollectionView.SelectedItem = null;
            }
        }
        private async void RegistrationBtn_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            // The button's CommandParameter must hold a Course, or this cast throws.
            Course selectedCourse = (Course)btn.CommandParameter;
            int response = (int)await unRegisteredCoursesModel.RegisterCourse(selectedCourse);
            // Any result other than Status.Success is treated as a failed registration.
            if (response != (int)EnumHelper.Status.Success)
            {
                await Application.Current.MainPage.DisplayAlert(selectedCourse.Name, LocResources.AppResource.CourseRegisterFailure, LocResources.AppResource.OKTitle);
            }
            else
            {
                // Only the success path sets the static refresh flag; failures show an alert
                // instead.
                CourseView.IsRefreshCourseList = true;
            }
        }
    }
}
