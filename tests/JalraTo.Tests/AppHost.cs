using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using JalraTo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// Starts the app as the host does (MainActivity, OnCreate, OnResume) in a temporary home
    /// folder, and drives it through the text screen.
    /// </summary>
    public abstract class AppHost : TempHome
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        protected readonly TextScreen Screen;

        protected AppHost()
        {
            var activity = new MainActivity();
            var instrumentation = new Instrumentation();
            instrumentation.CallActivityOnCreate(activity, new Bundle());
            instrumentation.CallActivityOnResume(activity);
            Screen = TextScreen.Current;
            Screen.Output = new System.IO.StringWriter();
        }

        protected Page Top => Screen.TopPage;

        /// <summary>
        /// Runs the app until the page of type T is on top.
        /// </summary>
        protected T WaitFor<T>() where T : Page
        {
            Assert.True(Screen.RunUntil(() => Top is T, TimeSpan.FromSeconds(10)), $"{typeof(T).Name} did not appear; the screen shows:\n{Screen.Render()}");
            return (T)Top;
        }

        /// <summary>
        /// Carries out a command on the element whose line on the screen contains the text.
        /// </summary>
        protected void Do(string verb, string text, string argument = null)
        {
            var screen = Screen.Render();
            var line = screen.Split('\n').FirstOrDefault(l => l.Contains(text) && int.TryParse(l.Substring(0, 3), out _));
            Assert.True(line != null, $"'{text}' is not on the screen:\n{screen}");
            Screen.Execute($"{verb} {line.Substring(0, 3).Trim()} {argument}");
            Screen.RunPending();
        }

        public override void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            base.Dispose();
        }
    }
}
