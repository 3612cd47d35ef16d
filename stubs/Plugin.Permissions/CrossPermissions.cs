// Stand-in for Plugin.Permissions (Plugin.Permissions.CrossPermissions): the device's runtime
// permissions. On this device stand-in every permission is granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static readonly PermissionsImplementation current = new PermissionsImplementation();

        public static PermissionsImplementation Current
        {
            get { return current; }
        }
    }

    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// A rationale is due only after the user has denied a permission, which never happens here.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }

        /// <summary>
        /// There is no settings screen on this device stand-in: false, nothing opened.
        /// </summary>
        public bool OpenAppSettings()
        {
            return false;
        }
    }
}
