/*
 * Hosts the Android entry activity for the Xamarin.Forms app. On creation it ends the process when
 * the device looks rooted, debugged or emulated. Otherwise it wires crash handlers, initialises
 * Xamarin.Essentials, Forms, image caching, media playback and the current-activity plugin, loads
 * App and registers platform services with DependencyService. The static Instance lets other code
 * reach the running activity, for example to start an image picker whose result comes back through
 * OnActivityResult and completes PickImageTaskCompletionSource. Lifecycle overrides keep the
 * screen awake only while the activity is in the foreground and pass permission results to the
 * Permissions plugin. Unhandled and unobserved exceptions are written to Fatal.log and the Android
 * log, and also echoed to the console.
 */
using JalraTo.Droid.Services;
using JalraTo.Services.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Content.PM;
using FFImageLoading.Forms.Platform;
using MediaManager;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using JalraTo.Droid.Class;

namespace JalraTo.Droid
{
    [Activity(
        Label = "JalraTo.Droid",
        Icon = "@drawable/icon",
        Theme = "@style/MainTheme",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate before any other setup, so it is non-null once an activity has been
        /// created; it points at the most recently created instance.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        /// <summary>
        /// Request code for starting the picker; OnActivityResult ignores results that carry any
        /// other code.
        /// </summary>
        public static readonly int PickImageId = 1000;

        /// <summary>
        /// Must hold an uncompleted source before the picker is launched, because OnActivityResult
        /// completes it once per matching result and SetResult throws InvalidOperationException on
        /// a source that is already completed.
        /// </summary>
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Instance = this;

            // Because && binds tighter than ||, root counts only when both root checks pass, while
            // a debugger or an emulator match alone is enough to kill the process.
            if (RootedDeviceCheck.canRunRootCommands() && RootedDeviceCheck.IsRooted() || IsDebuggerAttached() || IsRunningOnEmulator())
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }

            // Both handler pairs stay subscribed, so each crash is saved to Fatal.log and also
            // written to the console.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // Essentials and Forms must be initialised before LoadApplication builds the App, and
            // the experimental flags must be set before Forms.Init reads them.
            Xamarin.Essentials.Platform.Init(this, bundle);
            Forms.SetFlags("SwipeView_Experimental", "Shapes_Experimental", "Brush_Experimental", "RadioButton_Experimental");
            Forms.Init(this, bundle);

            App.Initialize();
            CachedImageRenderer.Init(true);
            CrossMediaManager.Current.Init();
            LoadApplication(new App());
            CrossCurrentActivity.Current.Init(Application);

            DependencyService.Register<IDeviceOrientationService, DeviceOrientationService>();
            DependencyService.Register<IUtilityService, UtilityService>();
            DependencyService.Register<IThumbnailService, ThumbnailService>();
            DependencyService.Register<IAudioRecorderService, AudioRecorderService>();
            DependencyService.Register<IWebViewService, WebViewService>();
            DependencyService.Register<IBioMetricService, BioMetricService>();

            // Opaque pure blue: alpha 255, red 0, green 0, blue 255.
            Window.SetStatusBarColor(Android.Graphics.Color.Argb(255, 0,0,255));
            }

        static bool IsRunningOnEmulator()
        {
            string fingerprint = Android.OS.Build.Fingerprint;
            string model = Android.OS.Build.Model;
            string product = Android.OS.Build.Product;
            string manufacturer = Android.OS.Build.Manufacturer;
            string brand = Android.OS.Build.Brand;
            string device = Android.OS.Build.Device;
            // These string checks are case-sensitive, so a product such as "sdk_gphone_x86"
            // matches through "sdk" while "SDK" alone would not match any product check.
            if (
                fingerprint.Contains("generic") ||
                fingerprint.Contains("unknown") ||
                model.Contains("google_sdk") ||
                model.Contains("Emulator") ||
                model.Contains("Android SDK built for x86") ||
                product.Contains("sdk_gphone") ||
                product.Contains("sdk") ||
                product.Contains("google_sdk") ||
                product.Contains("sdk_x86") ||
                product.Contains("vbox86p") ||
                product.Contains("emulator") ||
                manufacturer.Contains("Genymotion") ||
                (brand.StartsWith("generic") && device.StartsWith("generic")) ||
                (Android.OS.Build.Product == "google_sdk"))
            {
                return true;
            }
            return false;
        }

        static bool IsDebuggerAttached()
        {
            return System.Diagnostics.Debugger.IsAttached;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                // A cancelled pick or a missing intent completes the task with null, so awaiting
                // callers must handle a null stream.
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    // The opened stream is handed to the awaiting caller, which then owns it and
                    // must dispose it.
                    Stream stream = ContentResolver.OpenInputStream(uri);

                    // Set the Stream as the completion of the Task
                    PickImageTaskCompletionSource.SetResult(stream);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Essentials.Platform.OnResume(null);
            // Keeps the display awake only while visible; OnPause clears the flag so it does not
            // outlive the foreground activity.
            DeviceDisplay.KeepScreenOn = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            DeviceDisplay.KeepScreenOn = false;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            foreach (var permission in permissions)
            {

            }

            foreach (var grantResult in grantResults)
            {

            }

            // Forwarding lets the Permissions plugin complete its pending permission requests
            // before the base handling runs.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wraps the original exception as the inner exception, with the handler name as the
            // message, so the log shows which hook caught it.
            LogUnhandledException(new Exception(nameof(TaskSchedulerOnUnobservedTaskException),
              unobservedTaskExceptionEventArgs.Exception));
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            LogUnhandledException(new Exception(nameof(CurrentDomainOnUnhandledException),
                unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                // The timestamp is UTC, and WriteAllText replaces any existing file, so Fatal.log
                // holds only the most recent crash.
                var exceptionMessage = $"Time: {DateTime.UtcNow}\r\nError: Unhandled Exception\r\n{exception}";

                // On Android, Personal resolves to the app's private files directory.
                var errorFile = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                    "Fatal.log");

                File.WriteAllText(errorFile, exceptionMessage);
                global::Android.Util.Log.Error("Crash Report", exceptionMessage);
            }
            catch (Exception e)
            {
                // just suppress any error logging exceptions
                System.Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Console echo only; it runs alongside CurrentDomainOnUnhandledException for the same
        /// event.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Console.WriteLine("OnUnhandledException");
            System.Console.WriteLine(e.ExceptionObject as Exception);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            System.Console.WriteLine("OnUnobservedTaskException");
            // Prints each inner exception of the AggregateException on its own.
            foreach (var ie in e.Exception.InnerExceptions)
            {
                System.Console.WriteLine(ie);
            }
        }
    }
}
