// Stand-in for Xamarin.Auth (Xamarin.Auth.AuthenticatorCompletedEventArgs,
// AuthenticatorErrorEventArgs): what a sign-in ends with.
using System;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        /// <param name="account">The signed-in account, or null when the user did not sign in.</param>
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public bool IsAuthenticated
        {
            get { return Account != null; }
        }

        public Account Account { get; private set; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
