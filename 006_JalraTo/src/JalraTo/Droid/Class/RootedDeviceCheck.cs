using System.IO;
using System.Linq;

namespace JalraTo.Droid.Class
{
    /// <summary>
    /// Signs that the device has been rooted: a test-keys build, or an su binary where root
    /// tools install it.
    /// </summary>
    public static class RootedDeviceCheck
    {
        private static readonly string[] SuPaths =
        {
            "/system/app/Superuser.apk",
            "/system/bin/su",
            "/system/xbin/su",
            "/system/sd/xbin/su",
            "/system/bin/failsafe/su",
            "/data/local/su",
            "/data/local/bin/su",
            "/data/local/xbin/su"
        };

        /// <summary>
        /// True when an su binary is present for root commands to run through.
        /// </summary>
        public static bool canRunRootCommands()
        {
            return SuPaths.Skip(1).Any(File.Exists);
        }

        public static bool IsRooted()
        {
            var buildTags = Android.OS.Build.Tags;
            return (buildTags != null && buildTags.Contains("test-keys")) || SuPaths.Any(File.Exists);
        }
    }
}
