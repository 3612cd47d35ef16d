// Stand-in for Plugin.Permissions (Plugin.Permissions.Abstractions): the permissions the app asks for
// and their states.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
