// Stands in for the phone platform (Forms.Init and a platform head): the services Forms.Init
// hands Xamarin.Forms through Device.PlatformServices, and the system resources it registers.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhonePlatform
{
    /// <summary>
    /// Device.PlatformServices of the phone: main-thread calls and timers go to the
    /// <see cref="MainThread"/>, the runtime platform is the phone's setting.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly Phone _phone;

        public PlatformServices(Phone phone)
        {
            _phone = phone;
        }

        public bool IsInvokeRequired => !_phone.MainThread.IsCurrent;

        public string RuntimePlatform => _phone.RuntimePlatform;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            _phone.MainThread.Post(_ => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _phone.MainThread.StartTimer(interval, callback);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker(_phone.MainThread);
        }

        /// <summary>
        /// Xamarin.Forms, the app and the stand-ins it references: DependencyService, routes and
        /// export attributes are looked up in these.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            return new[] { typeof(Xamarin.Forms.Application).Assembly, typeof(Architect.MobileApp.App).Assembly, typeof(PlatformServices).Assembly }
                .Concat(typeof(Architect.MobileApp.App).Assembly.GetReferencedAssemblies().Select(Assembly.Load))
                .Distinct()
                .ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Sizes of the named font sizes, as on an Android phone.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        /// <summary>
        /// The app's isolated storage: a folder in the local data folder.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IsolatedStorage"));
        }

        /// <summary>
        /// Device.OpenUri: the system opens the address, shown as a launcher request.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            _phone.ShowLaunch(uri);
        }

        public void QuitApplication()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// No native view measures anything here: every view asks for no room of its own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Animation ticker: while enabled, signals about sixty times a second on the main thread.
    /// </summary>
    internal sealed class PhoneTicker : Ticker
    {
        private readonly MainThread _mainThread;
        private Timer _timer;

        public PhoneTicker(MainThread mainThread)
        {
            _mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => _mainThread.Post(__ => SendSignals(-1), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The platform's system resources: none beyond the app's own.
    /// </summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
