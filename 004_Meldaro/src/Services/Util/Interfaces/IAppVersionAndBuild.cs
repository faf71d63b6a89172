/*
 * Declares reads of version, build, their combined text and an ID, plus an async fetch of the
 * latest app version.
 */
namespace Meldaro.Services.Util.Interfaces
{
    using System.Threading.Tasks;

    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();

        string GetBuildNumber();

        string GetBuildAndVersionText();

        string GetId();

        Task<string> GetLatestAppVersionAsync();
    }
}
