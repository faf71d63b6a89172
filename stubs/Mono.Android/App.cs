// Stand-in for Mono.Android (Xamarin.Android can't be had here): the android.app types the app's
// Android head uses. The host plays Android's part and starts activities through Instrumentation.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Label { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : ContextWrapper
    {
        /// <summary>
        /// The application context, set when the first activity starts.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        public Application Application { get; } = new Application();
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            // Application.Context stays null until some activity's base OnCreate runs; in
            // Xamarin.Android it is set before any activity starts.
            Application.Context = Application;
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// How the system drives an activity's lifecycle callbacks.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
    }

    public class Dialog : IDisposable
    {
        public bool IsShowing { get; private set; }

        /// <summary>
        /// Show and Dismiss only flip IsShowing, and nothing is drawn, while Android puts the
        /// dialog on screen.
        /// </summary>
        public void Show() => IsShowing = true;

        public void Dismiss() => IsShowing = false;

        public void Dispose() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            /// <summary>
            /// Text and handler are dropped, so no button exists and no click is reported; Android
            /// adds the button and calls the handler when it is tapped.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => _dialog;
        }
    }
}
