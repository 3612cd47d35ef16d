/*
 * URL helpers for the sign-in flow: reading pairs from a URL fragment, checking a callback against
 * an expected address, and building endpoints from the deployment base address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static ValdaRen.Helpers.StringConstants;

namespace ValdaRen.Helpers
{
    public static class WebUtils
    {
        /// <summary>
        /// Reads the part after the first '#', not the query. Each piece splits on its first '='
        /// only, so 'a#t=x=y&amp;n' gives t = 'x=y' and drops 'n'; later duplicates overwrite
        /// earlier ones, and nothing is URL-decoded.
        /// </summary>
        public static IDictionary<string, string> ParseQueryString(string url)
        {
            var parameters = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(url) || !url.Contains("#"))
            {
                return parameters;
            }
            int hashIndex = url.IndexOf('#');
            if (url.Length - 1 < hashIndex + 1)
            {
                return parameters;
            }
            string[] urlParameters = url.Substring(hashIndex + 1).Split('&');

            if (urlParameters == null || !urlParameters.Any())
            {
                return parameters;
            }

            foreach (string item in urlParameters)
            {
                string[] elements = item.Split(new[] { '=' }, 2);
                if (elements != null && elements.Length == 2)
                {
                    parameters[elements[0]] = elements[1];
                }
            }

            return parameters;
        }

        /// <summary>
        /// Compares scheme and host only, ignoring case; an empty expected host accepts any host,
        /// and port, path and query are never checked.
        /// </summary>
        public static bool CanHandleCallback(Uri expectedUrl, Uri callbackUrl)
        {
            if (!callbackUrl.Scheme.Equals(expectedUrl.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(expectedUrl.Host)
                && !callbackUrl.Host.Equals(expectedUrl.Host, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        public static string GetLoginEndpoint()
        {
            return string.Format(LoginEndpoint, DeploymentConstants.BaseUrl);
        }

        public static string GetRedirectUrl()
        {
            return string.Format(RedirectUrl, DeploymentConstants.BaseUrl);
        }
    }



}
