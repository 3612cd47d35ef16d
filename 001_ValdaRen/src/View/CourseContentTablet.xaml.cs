using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.LocResources;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.View
{
    public partial class CourseContentTablet : BaseContentView, ITrackEventListener, IViewUpdateListener
    {
        CourseContentModelTablet courseContentModelTablet;
        public int SelectedItemIndex;
        public int lastLessonIndex;
        public int CourseId;
        public string pageEventName;
        public int courseItemId;
        bool isDownloadsView;
        private Model.Course CourseObj;
        private double width = 0;
        private double height = 0;

        /// <summary>
        /// Builds the course view. The course passed in is replaced by the view model's
        /// currentCourse, so the title, CourseId and CourseObj all come from the view model's copy.
        /// </summary>
        public CourseContentTablet(Model.Course course, Model.CourseItem courseItem = null)
        {
            InitializeComponent();
            courseContentModelTablet = new CourseContentModelTablet(course, courseItem);
            BindingContext = courseContentModelTablet;
            course = courseContentModelTablet.currentCourse;

            NavigationPage.SetHasNavigationBar(this, false);
            Title = course.Name;
            CourseObj = course;
            // Makes the soft back button as tall as the title text.
            softBackButton.HeightRequest = courseTitle.FontSize;
            CourseId = course.Id;

            courseTitle.Text = course.Name;
            RegisterEvents();
            CourseLessonsListView.ItemsSource = courseContentModelTablet.courseLessons;
            // Gives the view model a reference to this view so it can call back into it.
            courseContentModelTablet.AttachCourseContentView(this);

            // Certificate Stack GestureRecognizer
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ShowCertificate_clicked;
            CertificateStack.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Builds the downloads view. It has no course, so CourseObj stays null and no certificate
        /// tap is wired. isDownloadsView turns off page tracking and last-lesson saving, and turns
        /// on the delete context action and the appear/disappear calls when lessons are swapped.
        /// </summary>
        public CourseContentTablet()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            courseContentModelTablet = new CourseContentModelTablet();
            BindingContext = courseContentModelTablet;
            RegisterEvents();
            isDownloadsView = true;
            Title = AppResource.DownloadsMenuTitle;
            softBackButton.HeightRequest = courseTitle.FontSize;
            courseTitle.Text = AppResource.DownloadsMenuTitle;
            CourseLessonsListView.ItemsSource = courseContentModelTablet.courseLessons;
            courseContentModelTablet.AttachCourseContentView(this);
        }

        /// <summary>
        /// In the downloads view, each cell gets a Delete menu item. Its command is DeleteCommand
        /// on this view's BindingContext (the view model), and its parameter is the cell's own
        /// item.
        /// </summary>
        private void ViewCellBindingContextChanged(object sender, EventArgs e)
        {
            if (isDownloadsView)
            {
                var deleteAction = new MenuItem { Text = AppResource.Delete };
                deleteAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
                deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                ((ViewCell)sender).ContextActions.Add(deleteAction);
            }
        }

        /// <summary>
        /// Token failure opens the login flow, and lesson data arriving picks the first item to
        /// show. OnParentSet removes these same two handlers, so a new subscription here also needs
        /// an unsubscription there.
        /// </summary>
        private void RegisterEvents()
        {
            courseContentModelTablet.showLoginViewOnTokenFailure += ShowLoginView;
            courseContentModelTablet.lessonViewDataListener += OnLessonsLoaded;
        }


        /// <summary>
        /// Only the course view sets the page event name, registers as the track event listener and
        /// refreshes the certificate status each time it appears.
        /// </summary>
        protected override void OnAppearing()
        {
            if (!isDownloadsView)
            {
                pageEventName = StringConstants.CoursePageViewEvent;
                this.SetTrackEventListener(this);
                courseContentModelTablet.UpdateCertificateStatus();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Saves the last opened lesson's id to the view model. The bounds check skips this when
        /// lastLessonIndex is out of range, for example -1 or an index past the end of the list.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (!isDownloadsView)
            {
                pageEventName = StringConstants.CoursePageViewEvent;
                if (lastLessonIndex >= 0 && lastLessonIndex < courseContentModelTablet.courseLessons.Count)
                {
                    courseContentModelTablet.UpdateLastLessonStatus(courseContentModelTablet.courseLessons[lastLessonIndex].Id);
                }
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// A null Parent means the view has left the visual tree. The handlers are detached so the
        /// view model stops calling into it, and the view model is told the view is gone.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
            {
                courseContentModelTablet.showLoginViewOnTokenFailure -= ShowLoginView;
                courseContentModelTablet.lessonViewDataListener -= OnLessonsLoaded;
                courseContentModelTablet.OnViewDisappear();
            }
        }

        public void UpdateNavigationTitle(bool isShowNavigationBar)
        {
            NavigationPage.SetHasNavigationBar(this, isShowNavigationBar);
        }

        /// <summary>
        /// The soft back button calls OnDisappearing itself first, so the last lesson status is
        /// saved before the page is popped. A pop failure is only written to debug output.
        /// </summary>
        void onTap(object sender, EventArgs args)
        {
            this.OnDisappearing();
            try
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Picks the item to reveal once lessons load: the course's LastLessonId if a loaded item
        /// has that Id, otherwise the first item. For example, with Ids 10, 11, 12 and LastLessonId
        /// 11 the index is 1; with LastLessonId 99 it falls back to index 0. The downloads view has
        /// no CourseObj, so it always uses the first item.
        /// </summary>
        public void OnLessonsLoaded(object sender, bool isLessonDataLoaded)
        {
            if (courseContentModelTablet.courseLessons.FirstOrDefault() != null)
            {
                var firstLesson = courseContentModelTablet.courseLessons.FirstOrDefault();
                if(CourseObj != null)
                {
                    if(CourseObj.LastLessonId!=null)
                    {
                        firstLesson = courseContentModelTablet.courseLessons.ToList().Find(x => x.Id == CourseObj.LastLessonId);
                        if (firstLesson == null)
                        {
                            firstLesson = courseContentModelTablet.courseLessons.FirstOrDefault();
                        }
                    }
                }
                
                SelectedItemIndex = courseContentModelTablet.courseLessons.IndexOf(firstLesson);
                // lastLessonIndex moves only when the chosen item is a lesson, so a quiz is never
                // saved as the last lesson.
                if (firstLesson.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseItemType.Lesson))
                {
                    lastLessonIndex = SelectedItemIndex;
                }
                // Scrolls the chosen item to the centre without animation.
                CourseLessonsListView.ScrollTo(firstLesson, ScrollToPosition.Center, false);
            }
        }

        /// <summary>
        /// Moves the highlight from the previous index to the new one (-1 means nothing was
        /// highlighted). It then puts the view the view model returns for the selected item into
        /// CourseContentLayout.
        /// </summary>
        void CourseLessonsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MasterDetailMenuItem selectedItem = e.SelectedItem as MasterDetailMenuItem;
            if (selectedItem != null && selectedItem.CourseMenuItem != null)
            {
                if (SelectedItemIndex != -1)
                {
                    courseContentModelTablet.courseLessons[SelectedItemIndex].IsHighlightSelectedItem = false;
                }
                SelectedItemIndex = courseContentModelTablet.courseLessons.IndexOf(selectedItem);
                courseContentModelTablet.courseLessons[SelectedItemIndex].IsHighlightSelectedItem = true;
                if (selectedItem.CourseMenuItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Lesson))
                {
                    lastLessonIndex = SelectedItemIndex;
                    var lesson = selectedItem.CourseMenuItem;
                    if (lesson != null && lesson.LessonData != null)
                    {
                        CourseId = lesson.ServerCourseId;
                        courseItemId = lesson.Id;
                        // The view model's selection handler returns the detail view, which is
                        // cast here to LessonDetailsView.
                        LessonDetailsView lessonDetailsView = (LessonDetailsView)courseContentModelTablet.CourseItemsListView_ItemSelected(sender, e);

                        // In the downloads view, the current child at index 0 is cast to
                        // LessonDetailsView and told it is disappearing, and the new view is told
                        // it is appearing, before the swap.
                        if (isDownloadsView)
                        {
                            ((LessonDetailsView)CourseContentLayout.Children.ElementAt(0)).OnViewDisAppearing();
                            lessonDetailsView.OnViewAppearing();
                        }
                        RemoveChildLayout();
                        CourseContentLayout.Children.Add(lessonDetailsView);
                        pageEventName = StringConstants.LessonPageViewEvent;
                        TrackPageVisit();
                    }
                }
                else if (selectedItem.CourseMenuItem.ItemType == ConversionHelper.ConvertValue<int>(EnumHelper.CourseModuleType.Quiz))
                {
                    var quiz = selectedItem.CourseMenuItem;
                    if (quiz != null && quiz.QuizData != null)
                    {
                        CourseId = quiz.ServerCourseId;
                        courseItemId = quiz.Id;
                        // Practice quizzes replace the content area and are tracked like lessons.
                        // Any other quiz type is passed to ShowExaminationView with the course
                        // name and index, and the content area is left unchanged.
                        if (selectedItem.CourseMenuItem.QuizData.QuizType == ConversionHelper.ConvertValue<int>(EnumHelper.QuizType.Practice))
                        {
                            TabletQuizDetailsView tabletQuizDetailsView = (TabletQuizDetailsView)courseContentModelTablet.CourseItemsListView_ItemSelected(sender, e);
                            RemoveChildLayout();
                            CourseContentLayout.Children.Add(tabletQuizDetailsView);
                            pageEventName = StringConstants.QuizPageViewEvent;
                            TrackPageVisit();
                        }
                        else
                        {
                            courseContentModelTablet.ShowExaminationView(quiz.QuizData, CourseObj.Name, SelectedItemIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every Add to CourseContentLayout in this class comes right after this call, so the area
        /// holds at most one detail view, at index 0.
        /// </summary>
        void RemoveChildLayout()
        {
            if (CourseContentLayout.Children.Count > 0)
            {
                CourseContentLayout.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// Layout can run many times at the same size. Sizes are pushed to the view model and the
        /// layout parameters recomputed only when the size really changes, for example when
        /// 1024x768 becomes 768x1024 on rotation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            if (width != this.width || height != this.height)
            {
                this.width = width; this.height = height;

                courseContentModelTablet.deviceHeight = height;
                courseContentModelTablet.deviceWidth = width;
                courseContentModelTablet.setLayoutParameters();
            }
        }

        /// <summary>
        /// Builds the page-view analytics record. The course page reports a course item id of 0,
        /// while lesson and quiz pages report courseItemId.
        /// </summary>
        public void TrackPageVisit(double pageVisitDurationInMilliseconds = 0)
        {
            var properties = new Dictionary<string, object>();

            properties.Add(StringConstants.CourseIdProperty, CourseId);
            if(pageEventName.Equals(StringConstants.CoursePageViewEvent))
            {
                properties.Add(StringConstants.CourseItemIdProperty, 0);
            } else
            {
                properties.Add(StringConstants.CourseItemIdProperty, courseItemId);
            }

            // A call with no duration counts as a visit: NumOfVisit is 1 and the time is 0. A call
            // with a duration reports only the time spent, with NumOfVisit 0.
            if(pageVisitDurationInMilliseconds == 0)
            {
                properties.Add(StringConstants.NumOfVisit, 1);
            } else
            {
                properties.Add(StringConstants.NumOfVisit, 0);
            }

            properties.Add(StringConstants.PageViewEventProperty, pageEventName);
            properties.Add(StringConstants.PageVisitTimeSpent, pageVisitDurationInMilliseconds);
            properties.Add(StringConstants.PageVisitDateStamp, UtilityHelper.GetCurrentDate(StringConstants.PageAnalyticsCurrentDateFormat));

            AnalyticsTrackLogger.LogPageViewData(properties);
        }

        /// <summary>
        /// If the highlighted item is in range and has lesson data, the file extension is taken
        /// after the last '.' of its content file name ("intro.mp4" gives "mp4"). When
        /// CheckFileFormat rejects that extension the video is paused. The certificate popup then
        /// opens with the view model's completion flag and the course.
        /// </summary>
        public async void ShowCertificate_clicked(object sender, EventArgs e)
        {
            var currentLesson = (SelectedItemIndex >= 0 && SelectedItemIndex < courseContentModelTablet.courseLessons.Count)
                ? courseContentModelTablet.courseLessons[SelectedItemIndex].CourseMenuItem.LessonData
                : null;
            if (currentLesson != null)
            {
                string url = currentLesson.LessonContentUrl;
                string fileName = UtilityHelper.GetFilename(currentLesson.LessonContentUrl);

                if (!UtilityHelper.CheckFileFormat(fileName.Substring(fileName.LastIndexOf(".") + 1)))
                {
                    DependencyService.Get<Manager.IOpenUrl>().PauseVideo();
                }
            }
            await Navigation.PushPopupAsync(new CertificateView(courseContentModelTablet.CourseCompleted, CourseObj));
        }

        /// <summary>
        /// Registers as the view update listener and subscribes for the auth token before showing
        /// the welcome screen, so that a new token later reaches NavigateViewHandling.
        /// </summary>
        public async void ShowLoginView(object sender, bool showLoginView)
        {
            this.SetViewUpdateListener(this);
            SubscribeForAuthToken();
            await Navigation.PushModalAsync(new WelcomeView(this));
        }

        /// <summary>
        /// After a new token arrives, the course content is fetched from the service again.
        /// </summary>
        void IViewUpdateListener.NavigateViewHandling(string token)
        {
            courseContentModelTablet.GetCourseContentFromService();
        }

        protected override bool OnBackButtonPressed()
        {
            //check if popup page is wainting for removal. 
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
            {
                //close the top popup.
                Navigation.PopPopupAsync(true);
                // Back closes the top popup first and reports the press as handled, so the page
                // stays open.
                return true;
            }
            else
            {
                //if popup not waiting to destroy call default go back button action.
                return base.OnBackButtonPressed();
            }
        }
    }
}
