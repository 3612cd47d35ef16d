// Stand-in for Xam.Plugin.Connectivity (Plugin.Connectivity.CrossConnectivity): whether the device
// has a network connection. Connected by default; a test switches it off (and on) through
// IsConnected to reach the offline paths, which raises ConnectivityChanged.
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
        private bool isConnected = true;

        /// <summary>
        /// Raised when IsConnected changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected == value)
                {
                    return;
                }
                isConnected = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
