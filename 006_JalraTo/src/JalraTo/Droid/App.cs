/*
 * Android application class that hides the shared Initialize and builds the Ninject container from
 * the device binding module.
 */
using Android.App;
using Android.Runtime;
using Ninject;

namespace JalraTo.Droid
{
    [Application(Icon = "@mipmap/icon", Label = "@string/app_name")]
    public class App : JalraTo.App
    {
        public new static void Initialize()
        {
            Container = new StandardKernel(new DeviceBindings());
        }
    }
}
