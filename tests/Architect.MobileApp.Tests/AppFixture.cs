using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Architect.MobileApp.Views;
using Newtonsoft.Json;
using PhonePlatform;
using Xunit;

// Xamarin.Forms keeps Application.Current, DependencyService and MessagingCenter in statics, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The tests that run the app. A test class joins with [Collection(AppCollection.Name)] and
    /// takes an <see cref="AppFixture"/> in its constructor.
    /// </summary>
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        /// <summary>
        /// The collection's name.
        /// </summary>
        public const string Name = "App";
    }

    /// <summary>
    /// Starts the portal API stand-in once for the whole collection (HttpClient's proxy points at
    /// it, so the app's connectors reach it under their own addresses) and starts the app on the
    /// phone platform stand-in, each time on its own temporary data folder.
    /// </summary>
    /// <example>
    /// <code>
    /// using Phone phone = await _app.StartAppAsync();
    /// var home = (HomePage)phone.Screen;
    /// Element row = await phone.WaitFor(() => phone.FindByText(home, "Президент"));
    /// await phone.Tap((View)row);
    /// BlockPage block = await phone.WaitForScreen&lt;BlockPage&gt;();
    /// </code>
    /// </example>
    public sealed class AppFixture : IAsyncLifetime
    {
        private readonly string _dataRoot = Path.Combine(Path.GetTempPath(), "architect-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The portal API stand-in.
        /// </summary>
        public PortalApiServer Server { get; private set; }

        /// <summary>
        /// Starts the portal API stand-in.
        /// </summary>
        public async Task InitializeAsync()
        {
            Server = await PortalApiServer.StartAsync();
        }

        /// <summary>
        /// Stops the portal API stand-in and deletes the data folders.
        /// </summary>
        public Task DisposeAsync()
        {
            Server?.Dispose();
            if (Directory.Exists(_dataRoot))
            {
                Directory.Delete(_dataRoot, true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// What the portal API stand-in answers at <paramref name="address"/> (through the proxy),
        /// read as <typeparamref name="T"/>: the expected values of a test.
        /// </summary>
        public static async Task<T> AskPortalAsync<T>(string address)
        {
            using var client = new HttpClient();
            return JsonConvert.DeserializeObject<T>(await client.GetStringAsync(address));
        }

        /// <summary>
        /// Makes the requests that <paramref name="fails"/> picks fail (their proxy becomes a closed
        /// loopback port) while the others still reach the stand-in, and gives the proxy to
        /// restore.
        /// </summary>
        public static IWebProxy FailRequests(Func<Uri, bool> fails)
        {
            IWebProxy online = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new FailingProxy(online, fails);
            return online;
        }

        /// <summary>
        /// A new, empty local data folder (deleted when the collection ends).
        /// </summary>
        public string NewDataFolder()
        {
            return Path.Combine(_dataRoot, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Starts the app on a new phone whose local data folder (database, preferences, log) is
        /// <paramref name="dataFolder"/>, a new empty one when null, and waits until the splash
        /// screen has done its work and the Home page is on the screen. <paramref name="setUp"/>
        /// changes the phone before the start (RuntimePlatform, Idiom, NotificationsAllowed,
        /// OpenFromNotification). Dispose the phone at the end of the test.
        /// </summary>
        public async Task<Phone> StartAppAsync(string dataFolder = null, Action<Phone> setUp = null)
        {
            var phone = new Phone(dataFolder ?? NewDataFolder());
            try
            {
                setUp?.Invoke(phone);
                await phone.StartApp();
                await phone.WaitForScreen<HomePage>(TimeSpan.FromSeconds(30));
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        private sealed class FailingProxy : IWebProxy
        {
            private static readonly Uri Closed = new Uri("http://127.0.0.1:9/");
            private readonly IWebProxy _online;
            private readonly Func<Uri, bool> _fails;

            public FailingProxy(IWebProxy online, Func<Uri, bool> fails)
            {
                _online = online;
                _fails = fails;
            }

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination) => _fails(destination) ? Closed : _online.GetProxy(destination);

            public bool IsBypassed(Uri host) => false;
        }
    }
}
