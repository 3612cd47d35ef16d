using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Model;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the first-time profile wizard. The view steps through the fields and
    /// collects them in ProfileElementsList; this model saves them and then, through
    /// UserprofilePicViewModel, takes or picks the profile photo and uploads it.
    /// </summary>
    class UserProfileViewModel : UserprofilePicViewModel
    {
        #region Private Bindable Fields

        private double progressPercentage;
        private bool isContinueEnabled;
        private bool showProfilePicSkipBtn;
        private string nextButtonText;

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// Every profile field to save: the ones shown in the wizard with the values entered, and
        /// the hidden or read-only ones as they came.
        /// </summary>
        public ObservableCollection<UserProfileItem> ProfileElementsList { get; } = new ObservableCollection<UserProfileItem>();

        /// <summary>
        /// The choices of each Dropdown or Multiselect field shown, in the order shown.
        /// </summary>
        public List<ObservableCollection<ProfilePossibleValues>> ProfileOptions { get; } = new List<ObservableCollection<ProfilePossibleValues>>();

        /// <summary>
        /// Wizard progress from 0 to 100.
        /// </summary>
        public double ProgressPercentage
        {
            get { return progressPercentage; }
            set
            {
                progressPercentage = value;
                RaisePropertyChanged(nameof(ProgressPercentage));
            }
        }

        public bool IsContinueEnabled
        {
            get { return isContinueEnabled; }
            set
            {
                isContinueEnabled = value;
                RaisePropertyChanged(nameof(IsContinueEnabled));
            }
        }

        /// <summary>
        /// True on the photo step, where Skip and Submit replace Continue.
        /// </summary>
        public bool ShowProfilePicSkipBtn
        {
            get { return showProfilePicSkipBtn; }
            set
            {
                showProfilePicSkipBtn = value;
                RaisePropertyChanged(nameof(ShowProfilePicSkipBtn));
            }
        }

        public string NextButtonText
        {
            get { return nextButtonText; }
            set
            {
                nextButtonText = value;
                RaisePropertyChanged(nameof(NextButtonText));
            }
        }

        #endregion

        #region Constructor

        public UserProfileViewModel()
        {
            NextButtonText = AppResource.Continue;
        }

        #endregion

        #region API Call

        /// <summary>
        /// Saves the profile fields on the server (and, once accepted, on the device) and returns
        /// the status: Success, InternetConnection_Failure, InputValidation_Failure or Failure.
        /// </summary>
        public async Task<EnumHelper.Status> UpdateProfile_clicked(List<UserProfileItem> profileFields)
        {
            IsLoading = true;
            EnumHelper.Status status = await ClientAbstractionLayer.Instance().GetDefaultClient().UpdateUserProfileDetailsAPI(profileFields);
            IsLoading = false;
            return status;
        }

        #endregion
    }
}
