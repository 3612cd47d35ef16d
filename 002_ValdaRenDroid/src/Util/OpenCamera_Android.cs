using System;
using System.Collections.ObjectModel;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using ValdaRen.Droid.Helpers;
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Model;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValdaRen.Droid.Util.OpenCamera_Android))]
namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// Takes the user's picture for an audited exam with the device camera and keeps it in the
    /// camerapics folder, from where ClientQuizManager uploads it with the answers.
    /// </summary>
    internal class OpenCamera_Android : IOpenCamera
    {
        /// <summary>
        /// Calls back with Success and the stored file's path, or with Failure when the camera
        /// cannot be used or no picture was taken.
        /// </summary>
        public async void TakePicture(ClientConstants.IsUserImageTakenForExamQuiz callBack)
        {
            var eventArgs = new ViewEventArgs<string> { Status = EnumHelper.Status.Failure };
            try
            {
                await CrossMedia.Current.Initialize();
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported
                    && await PermissionsUtil.CheckPermissionAsync(Permission.Camera))
                {
                    MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        CompressionQuality = DroidConstants.CompressionQuality,
                        PhotoSize = PhotoSize.Small
                    });
                    if (photo != null)
                    {
                        string path = ((OpenUrl_Android)DependencyService.Get<IOpenUrl>()).GetPrivateStorageFolderPathForCamera("userimage" + DateTime.Now.Ticks + ".jpg");
                        using (Stream source = photo.GetStream())
                        using (FileStream target = File.Create(path))
                        {
                            source.CopyTo(target);
                        }
                        eventArgs.Status = EnumHelper.Status.Success;
                        eventArgs.Result = new ObservableCollection<string> { path };
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenterSDK_Android.Instance.TrackCustomException(ex);
            }
            callBack?.Invoke(this, eventArgs);
        }
    }
}
