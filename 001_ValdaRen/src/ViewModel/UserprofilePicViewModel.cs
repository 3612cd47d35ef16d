/*
 * View model behind a profile-picture screen: it holds a bindable picture source, lets the user
 * replace it from the camera or the gallery, and uploads the chosen image. Each pick command
 * stores the picked media file and shows its path. UpdateProfilePicture then sends that stored
 * file's stream together with an extension taken from the displayed path. A photo has to be picked
 * before the upload, otherwise the method only shows a validation alert and returns false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace ValdaRen.ViewModel
{
    class UserprofilePicViewModel : ActivityIndicatorBase, IBaseViewModel
    {

        #region Private Bindable Fields

        private string profilePicture;
        

        /// <summary>
        /// Bound picture source; every assignment raises a change notification so the view reloads
        /// the image.
        /// </summary>
        public string ProfilePicture
        {
            get { return profilePicture; }
            set {
                profilePicture = value;
                RaisePropertyChanged("ProfilePicture");
            }
        }

        #endregion

        #region Public Command

        public ICommand TakePhoto { get; set; }
        public ICommand ChoosePhoto { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Last picked file, kept so the upload can read its stream after the pick command has
        /// finished.
        /// </summary>
        private MediaFile ProfileImageFile
        {
            get;
            set;
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Initialise Event and Command
        /// </summary>
        public UserprofilePicViewModel()
        {
            // An embedded resource image is shown until a pick or an upload replaces it.
            ProfilePicture = "resource://ValdaRen.Images.user_fallback_circle.svg";
            TakePhoto = new Command(() => TakePhoto_Clicked());
            ChoosePhoto = new Command(() => ChoosePhoto_Clicked());

        }


        #endregion

        #region Command Function

        /// <summary>
        /// method to pick profile picture from Camera
        /// </summary>
        public async void TakePhoto_Clicked()
        {

            ProfileImageFile = await CrossMediaPluginUtil.PickPhoto(EnumHelper.PickPhotoMode.Camera);

            // A null result from the picker clears the stored file, but ProfilePicture keeps its
            // previous value.
            if (ProfileImageFile == null)
                return;


            ProfilePicture = ProfileImageFile.Path;
            
        }


        /// <summary>
        /// method to pick profile picture from Gallery
        /// </summary>
        public async void ChoosePhoto_Clicked()
        {
            ProfileImageFile = await CrossMediaPluginUtil.PickPhoto(EnumHelper.PickPhotoMode.Gallery);

            if (ProfileImageFile == null)
                return;


            ProfilePicture = ProfileImageFile.Path;


        }


        #endregion

        #region API Call

        
        /// <summary>
        /// method calls API to update user profile picture 
        /// </summary>
        public async Task<bool> UpdateProfilePicture()
        {
            // Without a picked file there is nothing to upload, so the user is alerted and no
            // service call is made.
            if (ProfileImageFile == null)
            {
                await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ProfilePictureValidation, AppResource.OKTitle, null);
                return false;
            }

            IsLoading = true;
            // For example, a path of "/photos/img_01.jpg" yields "jpg". A path without a dot gives
            // LastIndexOf -1, so the whole string becomes the extension.
            var ext = ProfilePicture.Substring(ProfilePicture.LastIndexOf('.') + 1);
            var imageBody = new ProfilePicture()
            {
                profileImage = ProfileImageFile.GetStream(),
                extension = ext
            };


            ClientConfigurationManager configurationClient = (ClientConfigurationManager)
                                                             ClientAbstractionLayer.Instance().GetDefaultClient();
            try
            {
                var str = await configurationClient.UpdateProfilePictureAPI(imageBody);
                IsLoading = false;
                // An empty or null reply counts as a failed upload even though no exception was
                // thrown.
                if (string.IsNullOrEmpty(str))
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ServiceFailureError, AppResource.OKTitle, null);
                    return false;
                }

                // The service's returned string replaces the local file path as the shown picture.
                ProfilePicture = str;
                return true;
            }
            catch (ServiceManagerError exception)
            {
                // Each exit path clears IsLoading before the alert so the busy indicator does not
                // stay on.
                IsLoading = false;
                var errorInfo = exception.GetErrorInfo();
                // The service error's two parts are mapped to a user-facing message.
                await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, ErrorHelper.GetErrorMessage(errorInfo.Item1, errorInfo.Item2), AppResource.OKTitle, null);
                return false;
            }
            catch (Exception)
            {
                IsLoading = false;
                await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ServiceFailureError, AppResource.OKTitle, null);
                return false;
            }

            
        }



        #endregion

        public void OnViewDisappear()
        {
          
        }
    }
}
