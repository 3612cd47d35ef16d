/*
 * Refreshes LinkedIn tokens by running the interactive web login again instead of exchanging a
 * refresh token.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders
{
    class LinkedInAuthenticationProvider : ExternalAuthenticationProvider
    {
        public override bool IsTokenValid()
        {
            return true;
        }


        public override async System.Threading.Tasks.Task RefreshToken()
        {
            // Picks the language key whose value matches the saved language.
            var currentLanguageKey = StringConstants.localizationLanguagesAndCodes?.FirstOrDefault(x => x.Value.Equals(Settings.LocalizedLanguage)).Key;
            var result = await Login(null, currentLanguageKey);
            // Null or empty clears the tokens, but "BackPressed" or "1379" are non-empty and keep
            // them.
            if (string.IsNullOrWhiteSpace(result))
            {
                AccountStoreHelper.GetAccountStoreHelper().RemoveUserTokenFromAccount();
            }

        }
    }
}
