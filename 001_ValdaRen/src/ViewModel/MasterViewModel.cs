using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the side menu header: the greeting and the profile picture. Without a
    /// picture the default user icon shows on the round background.
    /// </summary>
    class MasterViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        #region Private Bindable Fields

        private string userName;
        private string profilePicUrl;
        private bool isBgPicVisible;

        #endregion

        #region Public Bindable Properties

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Either the picture URL from the profile or the bundled resource://...user.svg icon.
        /// </summary>
        public string ProfilePicUrl
        {
            get { return profilePicUrl; }
            set
            {
                profilePicUrl = value;
                RaisePropertyChanged(nameof(ProfilePicUrl));
            }
        }

        /// <summary>
        /// True while the default icon is shown on the round background; false once a real
        /// picture is shown in the circle.
        /// </summary>
        public bool IsBgPicVisible
        {
            get { return isBgPicVisible; }
            set
            {
                isBgPicVisible = value;
                RaisePropertyChanged(nameof(IsBgPicVisible));
            }
        }

        #endregion

        #region Constructor

        public MasterViewModel()
        {
            UserName = AppResource.BlankUsername;
            ProfilePicUrl = IconConstantsHelper.UserIcon;
            IsBgPicVisible = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the greeting and the picture of the profile stored on the device. A profile with
        /// no first name keeps the current greeting, and one with no picture shows the default
        /// icon.
        /// </summary>
        public void SetProfileData()
        {
            try
            {
                List<UserProfileItem> profileItems = ClientAbstractionLayer.Instance().GetDefaultClient().GetUserProfileDetailsFromDB();
                if (profileItems == null)
                {
                    return;
                }

                string firstName = profileItems.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.FirstName)?.Value?.ToString();
                if (!string.IsNullOrEmpty(firstName))
                {
                    UserName = string.Format(CultureInfo.InvariantCulture, "{0} {1}!", AppResource.Hi, firstName);
                }

                string pictureUrl = profileItems.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.ProfilePicUrl)?.Value?.ToString();
                if (string.IsNullOrWhiteSpace(pictureUrl))
                {
                    ProfilePicUrl = IconConstantsHelper.UserIcon;
                    IsBgPicVisible = true;
                }
                else
                {
                    ProfilePicUrl = pictureUrl;
                    IsBgPicVisible = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on MasterViewModel.SetProfileData", ex);
            }
        }

        public void OnViewDisappear()
        {
        }

        #endregion
    }
}
