/*
 * Shows downloaded lessons grouped by course, with one-at-a-time expand and collapse, opening a
 * lesson, confirmed deletion and pull-to-refresh. LoadDownloadedCoursesCommand calls
 * GetAllDownloadedCourses, which asks the client manager for all downloaded items and passes
 * OnDownloadsResult as the callback. That callback rebuilds the grouped list on the main thread.
 * The reloadDownloadedCourses flag decides whether a load actually fetches. It is set at
 * construction, when a refresh starts and before opening a lesson, and cleared once a result
 * contains at least one usable lesson. OnViewDisappear unregisters the callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View;
using ValdaRen.View.ContentViews;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.ViewModel
{
    class DownloadsViewModel : Helpers.ActivityIndicatorBase, IBaseViewModel
    {
        /// <summary>
        /// The course most recently passed to ExecuteRefreshItemsCommand, so that expanding another
        /// course can collapse this one.
        /// </summary>
        private DownloadedCourse oldCourse;
        private readonly INavigation Navigation;
        public bool isExpanded;
        private ObservableCollection<DownloadedCourse> downloadedCourseList;
        /// <summary>
        /// Gate for GetAllDownloadedCourses: when false, a load request does nothing.
        /// </summary>
        private bool reloadDownloadedCourses;
        private bool errorMessageVisible;
        public ObservableCollection<DownloadedCourse> DownloadedCourseList
        {
            get { return downloadedCourseList; }
            set { downloadedCourseList = value; RaisePropertyChanged("DownloadedCourseList"); }
        }

        public bool ErrorMessageVisible
        {
            get { return errorMessageVisible; }
            set { errorMessageVisible = value; RaisePropertyChanged("ErrorMessageVisible"); }
        }
        internal IClientConfigurationManager iClientConfigurationManager { get; set; }

        public Command ListItemTappedCommand { get; set; }

        public Command LoadDownloadedCoursesCommand { get; set; }

        public Command<DownloadedCourse> ExpandCollapseCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        public bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            // Starting a pull-to-refresh sets the reload flag so the next load really fetches.
            // OnDownloadsResult writes the field directly to stop the spinner without touching
            // this flag.
            set { isRefreshing = value; reloadDownloadedCourses = isRefreshing; RaisePropertyChanged("IsRefreshing"); }
        }

        public DownloadsViewModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.reloadDownloadedCourses = true;
            // The collection is created once here; later results clear and refill it rather than
            // replacing it.
            this.DownloadedCourseList = this.downloadedCourseList = new ObservableCollection<DownloadedCourse>();
            ExpandCollapseCommand = new Command<DownloadedCourse>((DownloadedCourse item) => { ExecuteRefreshItemsCommand(item); });
            this.ErrorMessageVisible = false;
            // The loading indicator is on from the start, so it shows until the first result
            // arrives.
            IsLoading = true; IsEnabled = true;
            DeleteCommand = new Command(DeleteLessonClicked);
            ListItemTappedCommand = new Command(async (sender) => { await ViewLessonClicked(sender); });
            LoadDownloadedCoursesCommand = new Command(GetAllDownloadedCourses);
            iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
        }

        /// <summary>
        /// The file type comes from LessonData.FileType, or else from the text after the last dot
        /// of the file name taken from LessonContentUrl; for example, "notes.docx" gives "docx".
        /// Supported non-pdf files are first opened through the platform ViewFile. If that fails,
        /// an alert is shown and navigation is skipped. In every other case, including after a
        /// successful external open, the course's LessonsView is pushed with LastLessonId set to
        /// this lesson.
        /// </summary>
        private async Task ViewLessonClicked(object sender)
        {
            try
            {
                CourseItem courseItem = sender as CourseItem;
                var fileType = courseItem?.LessonData?.FileType;
                if (String.IsNullOrWhiteSpace(fileType))
                {
                    var fileNameWithExtension = UtilityHelper.GetFilename(courseItem?.LessonData?.LessonContentUrl);
                    // If the name has no dot, LastIndexOf returns -1, so the substring starts at 0
                    // and the whole name is kept.
                    fileType = fileNameWithExtension?.Substring(fileNameWithExtension.LastIndexOf(".") + 1); // get only extension of the file
                }
                var localPath = courseItem?.LessonData?.LocalPath;
                // A null sender or a null Course throws here and ends in the catch below.
                var selectedCourse = courseItem.Course;
                selectedCourse.LastLessonId = courseItem.LessonData?.Id;
                if (UtilityHelper.CheckFileFormat(fileType) && !fileType.Equals(FileType.pdf.ToString()))
                {
                    var isSuccessful = await DependencyService.Get<Manager.IOpenUrl>().ViewFile(localPath, fileType);
                    if (!isSuccessful)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResource.ErrorTitle, AppResource.NoAppToOpenFileMsg, AppResource.OKTitle);
                        return;
                    }
                }
                // Marks the list stale so coming back to this page fetches it again.
                reloadDownloadedCourses = true;
                await Navigation.PushAsync(new LessonsView(selectedCourse));
            }
            catch (Exception ex) { ExceptionHandler.HandleException("Error in DownloadsViewModel.ViewLessonClicked", ex); }
        }

        /// <summary>
        /// Accordion toggle: tapping the same course flips it, while tapping another collapses the
        /// previous one and expands the new one. Tapping A expands A; tapping B then collapses A
        /// and expands B; tapping B again collapses B.
        /// </summary>
        private void ExecuteRefreshItemsCommand(DownloadedCourse item)
        {
            try
            {
                if (oldCourse == item)
                    item.Expanded = !item.Expanded;
                else
                {
                    if (oldCourse != null)
                        oldCourse.Expanded = false;
                    item.Expanded = true;
                }
                oldCourse = item;
            }
            catch (Exception ex) { ExceptionHandler.HandleException("Error in DownloadsViewModel.ExecuteRefreshItemsCommand", ex); }
        }

        public void OnDownloadsResult(object sender, ViewEventArgs<CourseItem> viewEventArgs)
        {
            // Marshalled to the main thread because it mutates the bound collection and bound
            // flags.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    DownloadedCourseList?.Clear();
                    foreach (var courseItem in viewEventArgs.Result)
                    {
                        // Only lesson items with LessonData are listed, and of those only ones
                        // whose content URL is non-empty and does not contain "iframe".
                        if (courseItem.LessonData != null && courseItem.ItemType == ConversionHelper.ConvertValue<int>(CourseItemType.Lesson))
                        {
                            var lesson = courseItem.LessonData;
                            // Copies the item's display data onto its LessonData so the lesson
                            // object carries its own title, thumbnail and id.
                            lesson.Title = courseItem.Title;
                            lesson.ThumbUrl = courseItem.ThumbUrl;
                            lesson.Id = courseItem.Id;
                            if (!(String.IsNullOrEmpty(lesson.LessonContentUrl) || lesson.LessonContentUrl.Contains("iframe")))
                            {
                                var course = courseItem.Course;
                                // The first accepted lesson of a course creates its group; later
                                // lessons of the same course are appended to that group.
                                if (course != null && !(DownloadedCourseList.Any(p => p.Id == course.Id)))
                                {
                                    var courseData = new DownloadedCourse(false)
                                    {
                                        Id = course.Id,
                                        Name = course.Name,
                                        ThumbUrl = course.Logo,
                                    };
                                    courseData.CourseItems = new ObservableCollectionExtended<CourseItem> { courseItem };
                                    DownloadedCourseList.Add(courseData);
                                }
                                else
                                    DownloadedCourseList.FirstOrDefault(p => p.Id == course?.Id)?.CourseItems.Add(courseItem);
                                // The reload flag is cleared only when at least one lesson was
                                // accepted, so an empty result lets the next load fetch again.
                                reloadDownloadedCourses = false;
                            }
                        }
                    }
                    ErrorMessageVisible = DownloadedCourseList.Count == 0;
                }
                catch (Exception ex) { IsLoading = false; isRefreshing = false; RaisePropertyChanged("IsRefreshing"); ExceptionHandler.HandleException("Error in DownloadsViewModel.OnDownloadsResult", ex); }
                // Runs after both the try and the catch, so loading and refreshing always end. The
                // field is written directly so the reload flag keeps its value.
                IsLoading = false; isRefreshing = false; RaisePropertyChanged("IsRefreshing");
            });
        }

        public void OnViewDisappear()
        {
            iClientConfigurationManager.UnRegisterDownloadLessonResponseListener(OnDownloadsResult);
        }

        internal void GetAllDownloadedCourses()
        {
            try
            {
                if (reloadDownloadedCourses)
                {
                    // Pull-to-refresh has its own spinner, so the loading indicator is shown only
                    // for non-refresh loads.
                    IsLoading = !isRefreshing;
                    iClientConfigurationManager.GetAllDownloadedCourseItems(OnDownloadsResult);
                }
            }
            catch (Exception ex) { IsLoading = IsRefreshing = false; ExceptionHandler.HandleException("Error in DownloadsViewModel.GetAllDownloadedCourses", ex); }
        }

        /// <summary>
        /// Deletion runs only after the user confirms the alert; a course item without LessonData
        /// is ignored.
        /// </summary>
        private void DeleteLessonClicked(object sender)
        {
            CourseItem courseItem = (CourseItem)sender;
            if (courseItem != null && courseItem.LessonData != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var confirmDeletion = await Application.Current.MainPage.DisplayAlert(AppResource.DeleteLessonAlertTitle,
                        AppResource.DeleteDownloadLessonAlertMessage, AppResource.Delete, AppResource.Cancel);
                    if (confirmDeletion)
                        DeleteDownloadedLesson(courseItem);
                });

            }
        }

        public void DeleteDownloadedLesson(CourseItem courseItem)
        {
            // On success, the lesson is removed from its course group, and the group is dropped
            // once empty. On failure, an alert shows the lesson title and the returned error text.
            iClientConfigurationManager.DeleteDownloadedLesson(courseItem.LessonData, (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (e.Status == EnumHelper.Status.Success)
                    {
                        var selectedCourse = DownloadedCourseList.FirstOrDefault(p => p.Id == courseItem?.Course?.Id);
                        if (selectedCourse != null && selectedCourse.CourseItems?.Count > 0)
                        {
                            selectedCourse?.CourseItems.Remove(courseItem);
                            if (selectedCourse != null && selectedCourse.CourseItems?.Count == 0)
                                DownloadedCourseList?.Remove(selectedCourse);
                            else
                            {
                                // If this course was the last one toggled, the two calls set
                                // Expanded twice and end where it started (true to false to true).
                                // Otherwise the first call collapses the previously toggled course
                                // and expands this one, the second collapses it again, and
                                // oldCourse ends up pointing here.
                                ExecuteRefreshItemsCommand(selectedCourse);
                                ExecuteRefreshItemsCommand(selectedCourse);
                            }
                        }
                        // The empty-list message shows when the list is null or has no courses
                        // left.
                        ErrorMessageVisible = !(DownloadedCourseList?.Count > 0);
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert(courseItem.Title, e.ErrorText, AppResource.OKTitle);
                });
            });
        }
    }
}
