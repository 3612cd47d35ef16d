// Stand-in for Xamarin.Auth (Xamarin.Auth.WebRedirectAuthenticator): a web sign-in that starts at
// InitialUrl and ends when the browser reaches RedirectUrl, whose fragment carries the tokens. The
// browser a phone would show is the device's part; its plain stand-in here (Run, started by
// OAuthLoginPresenter.Login) loads the pages with HttpClient and follows the server's redirects; a page
// with none waits for the user, and the device's back key there (SendBackPressed) leaves the sign-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class WebRedirectAuthenticator
    {
        /// <summary>
        /// The browser's cookies, kept from one sign-in to the next unless ClearCookiesBeforeLogin is set.
        /// </summary>
        private static CookieContainer cookies = new CookieContainer();

        /// <summary>The sign-in whose page shows, waiting for the user; null when none does.</summary>
        private static volatile WebRedirectAuthenticator showing;

        /// <summary>True while a sign-in page shows in front of the app.</summary>
        public static bool IsShowing => showing != null;

        private const int MaxPages = 50;

        /// <summary>A phone raises every sign-in's events on its one UI thread; without its context they still come one at a time.</summary>
        private static readonly object RaiseLock = new object();
        private SynchronizationContext context;
        private bool finished;

        public WebRedirectAuthenticator(Uri initialUrl, Uri redirectUrl)
        {
            InitialUrl = initialUrl;
            RedirectUrl = redirectUrl;
        }

        /// <summary>
        /// Raised once the sign-in ends: with an account when the redirect page was reached with tokens,
        /// without one when the user did not sign in or cancelled.
        /// </summary>
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public Uri InitialUrl { get; private set; }

        public Uri RedirectUrl { get; private set; }

        /// <summary>
        /// Whether the browser shows errors to the user itself (the device's part).
        /// </summary>
        public bool ShowErrors { get; set; } = true;

        public bool ClearCookiesBeforeLogin { get; set; } = true;

        /// <summary>
        /// Ends the sign-in as cancelled.
        /// </summary>
        public void OnCancelled()
        {
            Finish(() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null)));
        }

        public void OnSucceeded(Account account)
        {
            Finish(() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account)));
        }

        /// <summary>
        /// Ends the sign-in with an error message, such as "BackPressed" when the user leaves the sign-in
        /// screen with Back.
        /// </summary>
        public void OnError(string message)
        {
            Finish(() => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message)));
        }

        /// <summary>
        /// The device's back key: while a sign-in page shows, it leaves the sign-in screen, which ends that
        /// sign-in with "BackPressed"; false when no sign-in page shows.
        /// </summary>
        public static bool SendBackPressed()
        {
            var authenticator = showing;
            if (authenticator == null)
            {
                return false;
            }
            authenticator.OnError("BackPressed");
            return true;
        }

        /// <summary>
        /// Loads InitialUrl and follows each redirect (HTTP, or a page's meta refresh) until RedirectUrl
        /// is reached or a page waits for the user; the events are raised on the context Run was called on
        /// (the UI thread).
        /// </summary>
        internal async Task Run()
        {
            context = SynchronizationContext.Current;
            if (ClearCookiesBeforeLogin)
            {
                cookies = new CookieContainer();
            }
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies, UseCookies = true }))
                {
                    var url = InitialUrl;
                    for (int page = 0; page < MaxPages && !finished; page++)
                    {
                        if (IsRedirectUrl(url))
                        {
                            OnRedirectPageReached(url);
                            return;
                        }
                        using (var response = await client.GetAsync(url).ConfigureAwait(false))
                        {
                            var next = response.Headers.Location;
                            if (next == null && response.IsSuccessStatusCode)
                            {
                                next = MetaRefresh(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                            }
                            if (next == null && response.IsSuccessStatusCode)
                            {
                                // the page shows and waits for the user
                                showing = this;
                                return;
                            }
                            if (next == null)
                            {
                                OnError($"The sign-in stopped at {url}: {(int)response.StatusCode} {response.ReasonPhrase}");
                                return;
                            }
                            url = new Uri(url, next);
                        }
                    }
                    OnError($"The sign-in did not reach {RedirectUrl}");
                }
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        private bool IsRedirectUrl(Uri url)
        {
            return string.Equals(url.Host, RedirectUrl.Host, StringComparison.OrdinalIgnoreCase)
                && url.Port == RedirectUrl.Port
                && url.AbsolutePath.TrimEnd('/') == RedirectUrl.AbsolutePath.TrimEnd('/');
        }

        /// <summary>
        /// The redirect page: an "error" in its query or fragment ends the sign-in with that error; else
        /// the fragment's values (access_token, refresh_token, ...) make the account.
        /// </summary>
        private void OnRedirectPageReached(Uri url)
        {
            var values = Pairs(url.Query).Concat(Pairs(url.Fragment))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
            if (values.TryGetValue("error", out var error))
            {
                OnError("OAuth Error = " + (values.TryGetValue("error_description", out var description) ? description : error));
            }
            else if (Pairs(url.Fragment).Any())
            {
                OnSucceeded(new Account(string.Empty, Pairs(url.Fragment).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value)));
            }
            else
            {
                OnCancelled();
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Pairs(string part)
        {
            return part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty));
        }

        private static Uri MetaRefresh(string html)
        {
            var match = Regex.Match(html, "<meta[^>]+http-equiv=[\"']?refresh[\"']?[^>]+content=[\"'][^\"']*url=([^\"']+)[\"']", RegexOptions.IgnoreCase);
            return match.Success ? new Uri(WebUtility.HtmlDecode(match.Groups[1].Value.Trim()), UriKind.RelativeOrAbsolute) : null;
        }

        private void Finish(Action raise)
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (showing == this)
            {
                showing = null;
            }
            if (context != null && context != SynchronizationContext.Current)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                lock (RaiseLock)
                {
                    raise();
                }
            }
        }
    }
}
