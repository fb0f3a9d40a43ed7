// Stand-in for Xam.Plugin.Connectivity: IsConnected and ConnectivityChanged follow this machine's
// network state; the stand-in device's network switch (SetNetworkSwitch) can turn it off.
using System;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        private bool _switchOn = true;

        public ConnectivityImplementation()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) => Raise();
        }

        public bool IsConnected => _switchOn && NetworkInterface.GetIsNetworkAvailable();

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        /// <summary>The device's network switch: off makes the device offline whatever the machine's state.</summary>
        public void SetNetworkSwitch(bool on)
        {
            _switchOn = on;
            Raise();
        }

        private void Raise() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
    }
}
