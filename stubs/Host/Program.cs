// Stand-in for Android's part in running the app: like the system, it gives the app its files
// folder, creates the launcher activity (MainActivity), calls OnCreate and OnResume, then shows
// the screen until the user quits, and pauses the activity as the app goes away.
using System;
using Android.App;
using Android.OS;
using JalraTo.Droid;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            // The app's documents folder is the home folder, as the files folder is on a phone.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // On a phone the app's console output goes to the device log, not to the screen.
            var screen = Console.Out;
            Console.SetOut(Console.Error);

            var activity = new MainActivity();
            var instrumentation = new Instrumentation();
            instrumentation.CallActivityOnCreate(activity, new Bundle());
            instrumentation.CallActivityOnResume(activity);

            TextScreen.Current.Output = screen;
            TextScreen.Current.Run(Console.In);

            instrumentation.CallActivityOnPause(activity);
        }
    }
}
