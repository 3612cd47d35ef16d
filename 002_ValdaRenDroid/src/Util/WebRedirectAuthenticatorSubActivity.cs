using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace ValdaRen.Droid.Util
{
    /// <summary>
    /// The activity that shows a WebRedirectAuthenticatorSub's sign-in in an embedded browser. The
    /// authenticator reaches it through StateRepo under the key its intent carries ("StateKey").
    /// </summary>
    [Activity(Label = "Authenticator", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class WebRedirectAuthenticatorSubActivity : Activity
    {
        /// <summary>
        /// What the activity needs from the authenticator that started it.
        /// </summary>
        public class State : Java.Lang.Object
        {
            public global::Xamarin.Auth.WebRedirectAuthenticator Authenticator;
        }

        public static readonly StateRepository StateRepo = new StateRepository();

        internal State state;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            state = StateRepo.Remove(Intent.GetStringExtra("StateKey"));
            if (state == null)
            {
                Finish();
            }
        }

        /// <summary>
        /// States handed from an authenticator to the activity it starts, by key.
        /// </summary>
        public class StateRepository
        {
            readonly Dictionary<string, State> states = new Dictionary<string, State>();
            int nextKey;

            public string Add(State state)
            {
                lock (states)
                {
                    var key = (nextKey++).ToString();
                    states[key] = state;
                    return key;
                }
            }

            public State Remove(string key)
            {
                lock (states)
                {
                    if (key == null || !states.TryGetValue(key, out var state))
                        return null;
                    states.Remove(key);
                    return state;
                }
            }
        }
    }
}
