/*
 * A base Xamarin.Forms page that can report how long each visit lasts through an optional tracking
 * listener, measures the minutes since callTime on each appearance, and passes authentication
 * tokens to a view listener. OnAppearing records the UTC start time and reports 0. OnDisappearing
 * reports the elapsed milliseconds and then drops the listener, so SetTrackEventListener must be
 * called again before the next visit is tracked. SubscribeForAuthToken registers one-time handlers
 * for "messageAuthToken" from four sender types.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager.ClientManager.ExternalAuthenticationProviders;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseContentView : ContentPage
    {
        public IViewUpdateListener viewListener;
        /// <summary>
        /// Stays null until a subclass sets it, and while it is null, DiffTime keeps its previous
        /// value.
        /// </summary>
        protected Nullable<DateTime> callTime;
        /// <summary>
        /// Whole minutes, because the cast truncates toward zero: a gap of 2.9 minutes gives 2.
        /// </summary>
        protected int DiffTime;
        private DateTime pageVisitStartTime;
        private ITrackEventListener trackEventListener;

        public BaseContentView()
        {
            InitializeComponent();
            FlowDirection = StringConstants.FlexDirection;
            callTime = null;
        }
        public void SetViewUpdateListener(IViewUpdateListener viewUpdateListener)
        {
            this.viewListener = viewUpdateListener;
        }

        public void DeleteUpdateListener(IViewUpdateListener viewUpdateListener)
        {
            // Clears whichever listener is currently set; the argument is not compared with it.
            this.viewListener = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (trackEventListener != null)
            {
                pageVisitStartTime = DateTime.UtcNow;
                // Reporting 0 marks the start of a visit, and the real duration is sent when the
                // page disappears.
                trackEventListener.TrackPageVisit(0);
            }
            DateTime CurrentTime = DateTime.Now;
            // TotalMinutes counts the whole span, so a gap of 1 h 5 min gives 65.
            // Both sides must be in the same time kind, as CurrentTime is local.
            if (callTime != null)
                DiffTime = (int)(CurrentTime - (DateTime)callTime).TotalMinutes;
        }
        protected override void OnDisappearing()
        {
            if (trackEventListener != null)
            {
                double totalMilliseconds = DateTime.UtcNow.Subtract(pageVisitStartTime).TotalMilliseconds;
                trackEventListener.TrackPageVisit(totalMilliseconds);
                // Because the listener is dropped after one report, a later OnDisappearing sends
                // nothing until a new listener is set.
                this.trackEventListener = null;
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was removed from its container, so the page lets go of
            // its view model and visual tree.
            if (Parent == null)
            {
                BindingContext = null;
                Content = null;
            }
        }

        internal void SetTrackEventListener(ITrackEventListener trackEventListener)
        {
            this.trackEventListener = trackEventListener;
        }

        public void SendAppearing()
        {
            this.OnAppearing();
        }

        public void SendDisappearing()
        {
            this.OnDisappearing();
        }

        internal void SubscribeForAuthToken()
        {
            // Passing null as the source accepts this message from any sender of the given type.
            MessagingCenter.Subscribe<BaseContentView, string>(this, "messageAuthToken", (sender, token) =>
            {
                if (viewListener != null)
                {
                    viewListener.NavigateViewHandling(token);
                }
                // Unsubscribing inside the handler makes it fire once, while the other three
                // subscriptions remain until their own message arrives.
                MessagingCenter.Unsubscribe<BaseContentView, string>(this, "messageAuthToken");
            }, null);
            MessagingCenter.Subscribe<AadhaarAuthenticationProvider, string>(this, "messageAuthToken", (sender, token) =>
            {
                if (viewListener != null)
                {
                    viewListener.NavigateViewHandling(token);
                }
                MessagingCenter.Unsubscribe<AadhaarAuthenticationProvider, string>(this, "messageAuthToken");
            }, null);
            MessagingCenter.Subscribe<PhoneAuthenticationProvider, string>(this, "messageAuthToken", (sender, token) =>
            {
                if (viewListener != null)
                {
                    viewListener.NavigateViewHandling(token);
                }
                MessagingCenter.Unsubscribe<PhoneAuthenticationProvider, string>(this, "messageAuthToken");
            }, null);
            MessagingCenter.Subscribe<LinkedInAuthenticationProvider, string>(this, "messageAuthToken", (sender, token) =>
            {
                if (viewListener != null)
                {
                    viewListener.NavigateViewHandling(token);
                }
                MessagingCenter.Unsubscribe<LinkedInAuthenticationProvider, string>(this, "messageAuthToken");
            }, null);

        }
    }
}
