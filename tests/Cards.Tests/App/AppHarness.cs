using System;
using System.IO;
using System.Threading.Tasks;
using Cards.Tests.Server;
using CardsPCL.Database;
using DeviceStandIn;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;

namespace Cards.Tests.App
{
    /// <summary>
    /// A job's test setting: the replacement server on a free loopback port, a fresh device folder, and
    /// the app started on the device stand-in as the launcher starts it.
    /// </summary>
    internal sealed class AppHarness : IAsyncDisposable
    {
        private readonly string _savedDataDir = Device.DataDir;
        public CardsServerHost Server { get; private set; }
        public DeviceConsole Console { get; private set; }
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "cards-app-" + Guid.NewGuid().ToString("N"));

        public static async Task<AppHarness> Start(Action<string> serverSetup = null, params string[] serverArgs)
        {
            var harness = new AppHarness { Server = await CardsServerHost.Start(serverSetup, serverArgs) };
            Device.DataDir = harness.DataDir;
            Environment.SetEnvironmentVariable("ApiSettings__Url", harness.Server.Url);
            return harness;
        }

        /// <summary>Signs the e-mail in on the server and leaves in the app's database what a sign-in leaves.</summary>
        public async Task<(HttpService http, AuthorizeRootObject auth)> SignedIn(string email)
        {
            var (http, auth) = await Server.SignIn(email);
            var db = new DatabaseMethods();
            db.InsertLoginAfter(auth.AccessJwt, auth.AccountUrl, auth.Subscriptions[^1].Id);
            db.InsertAccountEmail(email);
            return (http, auth);
        }

        public DeviceConsole Launch() => Console = DeviceConsole.Start(typeof(CardsAndroid.App).Assembly, DataDir);

        /// <summary>Runs console commands in order and returns all they printed.</summary>
        public string Run(params string[] commands)
        {
            var printed = "";
            foreach (var command in commands)
                printed += Console.Execute(command) + "\n";
            return printed;
        }

        public async ValueTask DisposeAsync()
        {
            // The user leaves the app: it saves its state into this test's device folder and goes quiet.
            Console?.Execute("quit");
            Environment.SetEnvironmentVariable("ApiSettings__Url", null);
            Device.IsConnected = true;
            Device.Missing.Clear();
            Device.Denied.Clear();
            Device.Ungranted.Clear();
            Device.FlashModes = null;
            Device.SdkInt = Android.OS.BuildVersionCodes.UpsideDownCake;
            Device.DataDir = _savedDataDir;
            await Server.DisposeAsync();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
