using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Device;
using Melrivik.Server;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using Xunit;

namespace Melrivik.Tests
{
    /// <summary>
    /// One run of the app for a test: the server replacement on the process's loopback address with a fresh seed, a fresh
    /// data folder ($HOME/Documents) and, when asked, the app booted through Droid's Setup into a fresh IoC container.
    /// The container is static, so tests that boot belong to the "app" collection.
    /// </summary>
    public sealed class TestApp : IAsyncDisposable
    {
        /// <summary>Constants.SERVER_URL reads this once per process, so every test's server listens here.</summary>
        public static readonly string ServerUrl = "http://127.0.0.1:" + FreePort();

        public string Home { get; }
        public WebApplication Server { get; }
        private readonly bool _booted;

        /// <summary>Runs when the test assembly loads, before any test can touch Core's Constants.</summary>
        [ModuleInitializer]
        internal static void SetServerUrl() => Environment.SetEnvironmentVariable("MELRIVIK_SERVER_URL", ServerUrl);

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private TestApp(bool boot)
        {
            Home = Directory.CreateTempSubdirectory("melrivik-home-").FullName;
            // SpecialFolder.Personal is $HOME/Documents on Linux, and only when that folder exists.
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Server = ServerHost.Start(ServerUrl);
            if (_booted = boot)
            {
                new Droid.Setup().Initialize();
            }
        }

        public static TestApp Start(bool boot = true) => new TestApp(boot);

        public static T Get<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        public async ValueTask DisposeAsync()
        {
            await Server.StopAsync();
            await Server.DisposeAsync();
            if (_booted)
            {
                Get<IDatabaseService>().Connection.Close();
            }
            Directory.Delete(Home, true);
        }
    }

    /// <summary>A test on the phone, started on a fresh TestApp; SignIn signs tester in and returns Main's screen.</summary>
    public abstract class PhoneTest : IAsyncLifetime
    {
        private TestApp _app;
        private readonly Phone _phone = new Phone();

        public Task InitializeAsync()
        {
            _app = TestApp.Start(boot: false);
            _phone.Start();
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            _phone.Stop();
            await _app.DisposeAsync();
        }

        protected string Run(string command) => _phone.Run(command);

        protected string SignIn()
        {
            Run("type loginEmailEditText tester@example.com");
            Run("type loginPasswordEditText haslo123");
            var screen = Run("tap loginButton");
            Assert.Contains("== MainActivity ==", screen);
            return screen;
        }
    }
}
