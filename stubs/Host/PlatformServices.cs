// Part of the phone stand-in: the Android platform's services for Xamarin.Forms, its screen
// information, the system resources and the device's language.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DataNirvana.AppHelper;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarveVia.Host
{
    public class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public string RuntimePlatform => Device.Android;
        public bool IsInvokeRequired => !loop.IsMainThread;
        /// <summary>
        /// Always Light in this stub, whereas the Android platform reports the system's light or
        /// dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new LoopTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The app keeps its files through PCLStorage.");

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 0 by 0 in this stub, whereas Android measures the native view
        /// against the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        class LoopTicker : Ticker
        {
            readonly PlatformServices services;
            bool enabled;

            public LoopTicker(PlatformServices services) { this.services = services; }

            protected override void EnableTimer()
            {
                enabled = true;
                services.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
            }

            protected override void DisableTimer() => enabled = false;
        }
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        readonly Size size;

        public PhoneDeviceInfo(Size size) { this.size = size; }

        public override Size PixelScreenSize => size;
        public override Size ScaledScreenSize => size;
        /// <summary>
        /// Fixed at 1 in this stub, so pixel and scaled sizes are equal, whereas on Android the
        /// factor is the display density.
        /// </summary>
        public override double ScalingFactor => 1;
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The device's language: the culture of the machine the host runs on.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentCulture;

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
