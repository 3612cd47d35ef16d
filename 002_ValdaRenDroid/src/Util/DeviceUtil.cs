/*
 * Guesses whether the device is rooted. It first checks for the Superuser.apk file, then tries
 * launching su with three which-su command variants in turn. It stops at the first check that
 * succeeds.
 */
using Android.Content;
using Java.Lang;
using Java.Util;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ValdaRen.Droid.Util
{
    public static class DeviceUtil
    {
        public static async Task<bool> IsDeviceRootedAsync(Context context)
        {
            bool isRooted = File.Exists("/system/app/Superuser.apk");

            if (!isRooted)
            {
                isRooted = await CanExecuteSystemCommands();
            }

            return isRooted;
        }
        private static async Task<bool> CanExecuteSystemCommands()
        {
            bool executeCommand = await CanExecuteCommand("/system/xbin/which su");

            if (!executeCommand)
            {
                executeCommand = await CanExecuteCommand("/system/bin/which su");
            }

            if (!executeCommand)
            {
                executeCommand = await CanExecuteCommand("which su");
            }
            return executeCommand;
        }
        private static async Task<bool> CanExecuteCommand(string command)
        {
            bool executedSuccessfully = false;
            try
            {

                // Success here only means Exec started a process without throwing; the exit code
                // and output are never read.
                Java.Lang.Runtime.GetRuntime().Exec("su -c" + command);
                executedSuccessfully = true;
            }
            catch (System.Exception)
            {
                executedSuccessfully = false;
            }


            return executedSuccessfully;
        }
    }

}
