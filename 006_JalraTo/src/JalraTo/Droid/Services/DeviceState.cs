/*
 * Turns Xamarin.Essentials connectivity changes into a ConnectionStatusChange event whose argument
 * is whether the device has internet access, the same test IsNetworkReachable makes on demand.
 */
using System;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Essentials;

namespace JalraTo.Droid.Services
{
    public class DeviceState : IDeviceState
    {
        public event EventHandler<bool> ConnectionStatusChange;

        public DeviceState()
        {
            Connectivity.ConnectivityChanged += (sender, args) => ConnectionStatusChange?.Invoke(this, IsNetworkReachable());
        }

        public bool IsNetworkReachable()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
