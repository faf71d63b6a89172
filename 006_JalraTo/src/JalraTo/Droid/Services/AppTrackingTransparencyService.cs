using System;
using System.Threading.Tasks;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Essentials;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// App tracking transparency is an iOS prompt; Android asks nothing, so tracking is granted.
    /// </summary>
    public class AppTrackingTransparencyService : IAppTrackingTransparencyService
    {
        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task RequestAsync(Action<PermissionStatus> completionAction)
        {
            completionAction?.Invoke(PermissionStatus.Granted);
            return Task.CompletedTask;
        }
    }
}
