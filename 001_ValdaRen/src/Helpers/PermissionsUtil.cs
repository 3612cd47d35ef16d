/*
 * Checks a runtime permission and requests it if needed, returning true only when it ends up
 * granted. A one-slot semaphore lets only one check or prompt run at a time. When a rationale
 * should be shown, the user is offered the app settings instead. The status isn't re-read
 * afterwards, so that path returns false. Errors are logged and also give false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValdaRen.Manager.ErrorManager;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace ValdaRen.Helpers
{
    public class PermissionsUtil
    {
        static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);

        public static async Task<bool> CheckPermissionAsync(Permission permission)
        {
            await semaphoreSlim.WaitAsync();
            var permitted = false;
            try
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                if (status == PermissionStatus.Granted)
                {
                    // The early return still runs the finally block, so the semaphore is released.
                    return true;
                }

                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                {
                    if (await Application.Current.MainPage.DisplayAlert(LocResources.AppResource.PermissionAlertText, LocResources.AppResource.OpenSettingsAlertMessage, LocResources.AppResource.OpenSettingsText, LocResources.AppResource.Cancel))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }   
                else
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                    // The request result is a map keyed by permission; only the asked one is read.
                    status = results[permission];
                }

                permitted = (status == PermissionStatus.Granted);
            }
            catch (Exception e)
            {
                // permitted keeps its initial false here.
                ExceptionHandler.HandleException("Error in PermissionsUtil.CheckPermissionAsync: ", e);
            }
            finally
            {
                semaphoreSlim.Release();
            }

            return permitted;
        }
       
    }
}
