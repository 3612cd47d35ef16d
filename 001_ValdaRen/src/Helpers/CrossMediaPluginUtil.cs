/*
 * Gets one photo from the camera or the gallery through the Media plugin, returning null whenever
 * no photo is taken. The camera is first checked for being present and supported, with an alert
 * shown if it is not. Access is then gated on the matching runtime permission: Camera for capture,
 * Storage for picking. Both paths ask the plugin for a small image at compression quality 90.
 */
using ValdaRen.LocResources;
using ValdaRen.Manager.ErrorManager;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaRen.Helpers
{
    public class CrossMediaPluginUtil
    {
        public static async Task<MediaFile> PickPhoto(EnumHelper.PickPhotoMode mode)
        {
            // The plugin must be initialised before its availability flags are read. This call
            // sits outside the try, so a failure here reaches the caller.
            await CrossMedia.Current.Initialize();
            try
            {
                // Checked before any permission prompt, so a device without a usable camera gets
                // the alert and never sees a permission request.
                if (mode == EnumHelper.PickPhotoMode.Camera && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.CameraFailureHeader, AppResource.CameraFailureMsg, AppResource.OKTitle, null);
                    return null;
                }

                switch (mode)
                {
                    case EnumHelper.PickPhotoMode.Camera:
                        // A denied permission breaks out of the switch and falls through to the
                        // null return.
                        if (await PermissionsUtil.CheckPermissionAsync(Permission.Camera))
                        {
                            return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                CompressionQuality = 90,
                                PhotoSize = PhotoSize.Small
                            });
                        }

                        break;
                    case EnumHelper.PickPhotoMode.Gallery:
                        if (await PermissionsUtil.CheckPermissionAsync(Permission.Storage))
                        {
                            return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                CompressionQuality = 90,
                                PhotoSize = PhotoSize.Small
                            });
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to the shared handler rather than rethrown, so callers see
                // null, the same as a cancelled or refused pick.
                ExceptionHandler.HandleException("Error on Profile Pictrue update ", ex);
            }

            return null;
        }
    }

}
