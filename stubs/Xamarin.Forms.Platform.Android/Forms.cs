// Stand-in for Xamarin.Forms' Android platform (Xamarin.Android can't be had here): Forms.Init and
// the activity that loads the app, with the platform services Xamarin.Forms needs. What Android would
// draw is shown on the text screen (TextScreen).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static string[] _flags = new string[0];

        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags)
        {
            _flags = flags;
        }

        /// <summary>
        /// The calling thread becomes the UI thread.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            TextScreen.Current = new TextScreen();
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetFlags(_flags);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            TextScreen.Current.Application = application;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
            {
                _application?.SendResume();
            }
            else
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _application?.SendSleep();
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Client = new HttpClient();

        public bool IsInvokeRequired => !TextScreen.Current.IsUiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub; on Android it follows the phone's dark theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => TextScreen.Current.Post(action);

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's text sizes, in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Client.GetAsync(uri, cancellationToken);
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Throws in this stub, where Android's platform services hand back the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => TextScreen.Current.Show($"(opens {uri} in the browser)");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => TextScreen.Current.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => TextScreen.Current.Quit();

        /// <summary>
        /// A fixed height of 40 for every view in this stub, unlike Android, which measures the
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(widthConstraint, 40));
    }

    internal class TimerTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => TextScreen.Current.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// A phone screen 360 by 640 units at three pixels a unit.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed here, where Android reads these sizes from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, so the device styles Android supplies, such as the one
        /// behind Device.Styles.TitleStyle, are not found.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
