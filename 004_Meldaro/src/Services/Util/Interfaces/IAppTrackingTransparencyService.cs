/*
 * Declares async checking and requesting of tracking permission, with the request reporting the
 * PermissionStatus through a callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IAppTrackingTransparencyService
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task RequestAsync(Action<PermissionStatus> completionAction);
    }
}
