// Stand-in for the Android-only members of the MSAL (Microsoft.Identity.Client) and ADAL
// (Microsoft.IdentityModel.Clients.ActiveDirectory) Android builds: PlatformParameters(Activity), which
// names the activity a sign-in shows over, and AuthenticationAgentContinuationHelper, which hands a sign-in
// activity's result back to the library.
using Android.App;
using Android.Content;

namespace Microsoft.Identity.Client
{
    public class PlatformParameters
    {
        public PlatformParameters(Activity callerActivity) { CallerActivity = callerActivity; }

        public Activity CallerActivity { get; }
    }

    public static class AuthenticationAgentContinuationHelper
    {
        /// <summary>Hands a sign-in activity's result to the library. No sign-in activity of the library runs on this machine.</summary>
        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class PlatformParameters
    {
        public PlatformParameters(Activity callerActivity) { CallerActivity = callerActivity; }

        public Activity CallerActivity { get; }
    }

    public static class AuthenticationAgentContinuationHelper
    {
        /// <summary>Hands a sign-in activity's result to the library. No sign-in activity of the library runs on this machine.</summary>
        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Result resultCode, Intent data) { }
    }
}
