// Stand-in for Xam.Plugin.Connectivity (Plugin.Connectivity.CrossConnectivity): whether the device
// has a network connection. Connected by default; a test switches it off (and on) through
// IsConnected to reach the offline paths, which raises ConnectivityChanged. As on Android, it is the phone's
// network (Android.Net.ConnectivityManager): while it is off, no request reaches the server.
using System;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly ConnectivityImplementation current = new ConnectivityImplementation();

        public static ConnectivityImplementation Current
        {
            get { return current; }
        }
    }

    public class ConnectivityImplementation
    {
        /// <summary>
        /// Raised when IsConnected changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public bool IsConnected
        {
            get { return Android.Net.ConnectivityManager.NetworkEnabled; }
            set
            {
                if (Android.Net.ConnectivityManager.NetworkEnabled == value)
                {
                    return;
                }
                Android.Net.ConnectivityManager.NetworkEnabled = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
