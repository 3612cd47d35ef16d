/*
 * View model for a two-button confirmation popup, where the popup state given to the constructor
 * picks both the texts shown and what the positive button does. Callers construct it and then call
 * InitializeUI to fill the four bound texts. For StartCourseDownload, confirming queues the whole
 * course, sends the show-snackbar message, closes the popup and starts a background sync. For
 * CancelCourseDownload, confirming removes the course from the download queue, cancels the
 * platform download task, hides the snackbar and closes the popup.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.View;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ValdaRen.Helpers.EnumHelper;

namespace ValdaRen.ViewModel
{
    class DoubleActionCustomPopUpViewModel : Helpers.ActivityIndicatorBase, IBaseViewModel
    {
        private readonly DoubleActionCustomPopUp popupView;
        private readonly DoubleActionDialogEnum popupState;
        /// <summary>
        /// Defaults to -1, which DownloadAllLessonsFromCourse treats as "no course", so a
        /// start-download popup built without an id never queues anything.
        /// </summary>
        private readonly int courseId;
        private string popupTitle, secondaryMessage, negativeBtnLabel, positiveBtnLabel;
        public string PopupTitle
        {
            get { return popupTitle; }
            set { popupTitle = value; RaisePropertyChanged("PopupTitle"); }
        }

        public string SecondaryMessage
        {
            get { return secondaryMessage; }
            set { secondaryMessage = value; RaisePropertyChanged("SecondaryMessage"); }
        }

        public string NegativeBtnLabel
        {
            get { return negativeBtnLabel; }
            set { negativeBtnLabel = value; RaisePropertyChanged("NegativeBtnLabel"); }
        }
        public Command PositiveBtnCommand { get; private set; }

        public Command NegativeBtnCommand { get; private set; }

        public string PositiveBtnLabel
        {
            get { return positiveBtnLabel; }
            set { positiveBtnLabel = value; RaisePropertyChanged("PositiveBtnLabel"); }
        }

        public void OnViewDisappear()
        {
        }

        /// <summary>
        /// Only the commands are wired here; the four texts stay null until InitializeUI runs.
        /// </summary>
        public DoubleActionCustomPopUpViewModel(DoubleActionCustomPopUp doubleActionPopupView, DoubleActionDialogEnum popupState, int courseId = -1)
        {
            popupView = doubleActionPopupView;
            this.popupState = popupState;
            this.courseId = courseId;
            PositiveBtnCommand = new Command(PositiveBtnClicked);
            NegativeBtnCommand = new Command(NegativeBtnClicked);
        }

        /// <summary>
        /// A popup state other than these two leaves title, message and both labels null.
        /// </summary>
        public void InitializeUI()
        {
            switch (popupState)
            {
                case DoubleActionDialogEnum.StartCourseDownload:
                    PopupTitle = LocResources.AppResource.DownloadCourseConfirmTitle;
                    SecondaryMessage = LocResources.AppResource.DownloadCourseConfirmMessage;
                    PositiveBtnLabel = LocResources.AppResource.DownloadCourse;
                    NegativeBtnLabel = LocResources.AppResource.Cancel;
                    break;
                case DoubleActionDialogEnum.CancelCourseDownload:
                    PopupTitle = LocResources.AppResource.CancelDownloadTitle;
                    SecondaryMessage = LocResources.AppResource.CancelDownloadMsg;
                    PositiveBtnLabel = LocResources.AppResource.YesTitle;
                    NegativeBtnLabel = LocResources.AppResource.NoTitle;
                    break;
            }
        }

        /// <summary>
        /// The negative button never changes any queue; it only closes the popup, and does nothing
        /// if no view was passed in.
        /// </summary>
        private void NegativeBtnClicked(object obj)
        {
            popupView?.ClosePopup();
        }

        /// <summary>
        /// Any other popup state makes the positive button do nothing, not even close the popup.
        /// </summary>
        private void PositiveBtnClicked(object obj)
        {
            switch (popupState)
            {
                case DoubleActionDialogEnum.StartCourseDownload:
                    DownloadAllLessonsFromCourse();
                    break;
                case DoubleActionDialogEnum.CancelCourseDownload:
                    CancelCourseDownload();
                    break;
            }
        }

        /// <summary>
        /// The DownloadQueue built here only describes the entry to remove, marked as a full-course
        /// entry. The platform task is cancelled and the snackbar hidden only when removal reports
        /// success, but the popup closes in both cases.
        /// </summary>
        private void CancelCourseDownload()
        {
            var iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
            var downloadQueue = new DownloadQueue { CourseId = courseId, DownloadFullCourse = true };
            var removingSuccess = iClientConfigurationManager.RemoveCourseEntryFromDownloadQueue(downloadQueue);
            if (removingSuccess)
            {
                DependencyService.Get<Manager.IOpenUrl>().CancelDownloadingTask();
                MessagingCenter.Send("HideSnackBar", "AddCourseForDownload");
            }
            popupView?.ClosePopup();
        }

        /// <summary>
        /// If courseId is -1 or queuing returns false, the popup stays open and nothing else
        /// happens.
        /// </summary>
        private void DownloadAllLessonsFromCourse()
        {
            if (courseId != -1 && ClientAbstractionLayer.Instance().GetDefaultClient().AddCourseToDownloadQueue(courseId))
            {
                MessagingCenter.Send("ShowSnackBar", "AddCourseForDownload");
                popupView?.ClosePopup();
                // The sync runs on the thread pool and is not awaited, so this click handler
                // returns right after the popup is asked to close.
                Task.Run(async () => await SyncManager.StartBackgroundTask());
            }
        }

    }
}
