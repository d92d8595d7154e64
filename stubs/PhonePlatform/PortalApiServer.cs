// Stands in for the phone platform (Forms.Init and a platform head): the phone's network route to
// the portal. It starts the portal API stand-in (stubs/PortalApi) as a child process on a free
// loopback port and makes it the proxy that HttpClient uses, so the app's connectors keep their
// addresses (http://docs-portal.example/, http://docs-test.example/).
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace PhonePlatform
{
    /// <summary>
    /// The portal API stand-in, running as a child process until disposed.
    /// </summary>
    public sealed class PortalApiServer : IDisposable
    {
        private readonly Process _process;

        private PortalApiServer(Process process, Uri address)
        {
            _process = process;
            Address = address;
        }

        /// <summary>
        /// Where the server listens: http://127.0.0.1:PORT/.
        /// </summary>
        public Uri Address { get; }

        /// <summary>
        /// Starts the built PortalApi.dll on a free loopback port, waits until it listens and
        /// points HttpClient.DefaultProxy at it.
        /// </summary>
        public static async Task<PortalApiServer> StartAsync()
        {
            string dll = typeof(PortalApiServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(attribute => attribute.Key == "PortalApiDll").Value;
            var address = new Uri($"http://127.0.0.1:{FreePort()}/");

            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(address.ToString().TrimEnd('/'));

            var listening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var process = new Process { StartInfo = start, EnableRaisingEvents = true };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains("Now listening on"))
                {
                    listening.TrySetResult(true);
                }
            };
            process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    Console.Error.WriteLine("[portal api] " + e.Data);
                }
            };
            process.Exited += (sender, e) => listening.TrySetException(new InvalidOperationException("PortalApi завершился с кодом " + process.ExitCode));
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var server = new PortalApiServer(process, address);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Dispose();
            try
            {
                await listening.Task.WaitAsync(TimeSpan.FromSeconds(60));
            }
            catch
            {
                server.Dispose();
                throw;
            }
            HttpClient.DefaultProxy = new WebProxy(address);
            return server;
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit();
                }
            }
            catch (InvalidOperationException)
            {
                // Already gone.
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
