using System.Threading.Tasks;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Essentials;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// The installed app's version name, build number and package id.
    /// </summary>
    public class AppVersionAndBuild : IAppVersionAndBuild
    {
        public string GetVersionNumber()
        {
            return AppInfo.VersionString;
        }

        public string GetBuildNumber()
        {
            return AppInfo.BuildString;
        }

        public string GetBuildAndVersionText()
        {
            return $"Version {GetVersionNumber()} ({GetBuildNumber()})";
        }

        public string GetId()
        {
            return AppInfo.PackageName;
        }

        /// <summary>
        /// No app store is reachable from this build, so the installed version is the latest known.
        /// </summary>
        public Task<string> GetLatestAppVersionAsync()
        {
            return Task.FromResult(GetVersionNumber());
        }
    }
}
