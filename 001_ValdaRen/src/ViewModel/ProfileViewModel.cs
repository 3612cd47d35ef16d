using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.Connectivity;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the profile page. It lists the user's profile fields from the device and,
    /// when online, refreshes them from the server. The picture URL and the privacy-terms
    /// address are not listed; the latter drives the privacy link instead.
    /// </summary>
    class ProfileViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        #region Private Bindable Fields

        private ObservableCollection<UserProfileItem> profileElementsList;
        private string listItemCountHelpText;
        private bool isPrivacyTermsVisible;

        #endregion

        #region Public Properties

        /// <summary>
        /// Raised with true when the server no longer accepts the sign-in, so the view shows the
        /// login page.
        /// </summary>
        public event CoursesViewModel.ShowLoginView ShowLoginViewOnTokenFailure;

        public ObservableCollection<UserProfileItem> ProfileElementsList
        {
            get { return profileElementsList; }
            set
            {
                profileElementsList = value;
                RaisePropertyChanged(nameof(ProfileElementsList));
            }
        }

        public string ListItemCountHelpText
        {
            get { return listItemCountHelpText; }
            set
            {
                listItemCountHelpText = value;
                RaisePropertyChanged(nameof(ListItemCountHelpText));
            }
        }

        public bool IsPrivacyTermsVisible
        {
            get { return isPrivacyTermsVisible; }
            set
            {
                isPrivacyTermsVisible = value;
                RaisePropertyChanged(nameof(IsPrivacyTermsVisible));
            }
        }

        /// <summary>
        /// The privacy-terms address carried by the profile item with MappingId -5; null when
        /// there is none.
        /// </summary>
        public string PrivacyUrl { get; set; }

        private IClientConfigurationManager ClientConfigurationManager { get; set; }

        #endregion

        #region Constructor

        public ProfileViewModel()
        {
            ProfileElementsList = new ObservableCollection<UserProfileItem>();
            ClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lists the stored profile at once, then, when online, fetches it from the server (which
        /// stores it) and lists it again.
        /// </summary>
        public void GetUserProfileDetails()
        {
            RefreshProfileElementsList();
            if (CrossConnectivity.Current.IsConnected)
            {
                GetUserProfileDetailsFromService();
            }
        }

        /// <summary>
        /// Rebuilds the list from the profile stored on the device, in display order.
        /// </summary>
        public void RefreshProfileElementsList()
        {
            try
            {
                List<UserProfileItem> profileItems = ClientConfigurationManager.GetUserProfileDetailsFromDB();
                ProfileElementsList.Clear();
                if (profileItems == null)
                {
                    return;
                }

                PrivacyUrl = profileItems.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.PrivacyTerms)?.Value?.ToString();
                IsPrivacyTermsVisible = !string.IsNullOrWhiteSpace(PrivacyUrl);

                int[] profileElementsToHide = { (int)EnumHelper.ProfileFields.ProfilePicUrl, (int)EnumHelper.ProfileFields.PrivacyTerms };
                foreach (UserProfileItem profileItem in profileItems.Where(x => !profileElementsToHide.Contains(x.MappingId)).OrderBy(x => x.DisplayOrder))
                {
                    ProfileElementsList.Add(profileItem);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on ProfileViewModel.RefreshProfileElementsList", ex);
            }
        }

        /// <summary>
        /// A refused sign-in raises ShowLoginViewOnTokenFailure; other failures keep the stored
        /// list.
        /// </summary>
        private async void GetUserProfileDetailsFromService()
        {
            try
            {
                IsLoading = true;
                Tuple<List<UserProfileItem>, EnumHelper.Status> result = await ClientConfigurationManager.GetUserProfileDetailsFromService((status) =>
                {
                    if (status == EnumHelper.Status.RefreshTokenFailure)
                    {
                        Device.BeginInvokeOnMainThread(() => ShowLoginViewOnTokenFailure?.Invoke(this, true));
                    }
                });
                if (result.Item1 != null)
                {
                    Device.BeginInvokeOnMainThread(RefreshProfileElementsList);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on ProfileViewModel.GetUserProfileDetailsFromService", ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void OnViewDisappear()
        {
        }

        #endregion
    }
}
