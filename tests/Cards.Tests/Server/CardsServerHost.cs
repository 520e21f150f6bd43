using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CardsServer;
using Microsoft.AspNetCore.Builder;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;

namespace Cards.Tests.Server
{
    /// <summary>
    /// The card server started in-process on a free loopback port, with its state and outbox in a
    /// temporary folder, and the client built the way the app builds it.
    /// </summary>
    internal sealed class CardsServerHost : IAsyncDisposable
    {
        public static readonly HttpClient Browser = new HttpClient();
        private readonly string[] _args;
        public string Dir { get; }
        public WebApplication App { get; private set; }
        public string Url => App.Urls.First() + "/";

        private CardsServerHost(string dir, string[] extra)
        {
            Dir = dir;
            _args = new[]
            {
                // The outbox (and the forms file beside it) default to the state file's folder.
                "--urls", "http://127.0.0.1:0", "--state", Path.Combine(dir, "state.json"), "--Logging:LogLevel:Default", "Warning"
            }.Concat(extra).ToArray();
        }

        /// <summary>Starts a server; extra settings may name files that setup writes into Dir first.</summary>
        public static async Task<CardsServerHost> Start(Action<string> setup = null, params string[] extra)
        {
            var dir = Directory.CreateTempSubdirectory("cards-server-").FullName;
            setup?.Invoke(dir);
            var host = new CardsServerHost(dir, extra.Select(x => x.Replace("{dir}", dir)).ToArray());
            await host.Restart();
            return host;
        }

        /// <summary>Stops the running server (if any) and starts a new one on the same state file.</summary>
        public async Task Restart()
        {
            if (App != null)
            {
                await App.StopAsync();
                await App.DisposeAsync();
            }
            App = CardsServerApp.Create(_args);
            await App.StartAsync();
        }

        public HttpService NewClient()
        {
            var http = new HttpService(Url, new HttpClient(), Serilog.Core.Logger.None);
            http.SetCulture(new CultureInfo("en"));
            return http;
        }

        /// <summary>The link of the last confirmation mail the server sent to this e-mail.</summary>
        public string MailLink(string email) =>
            File.ReadLines(Path.Combine(Dir, "outbox.txt")).Last(l => l.StartsWith($"[mail] to={email} link=")).Split("link=")[1];

        /// <summary>Verification, the mail link opened, polling and authorize, as the app signs in.</summary>
        public async Task<(HttpService http, AuthorizeRootObject auth)> SignIn(string email)
        {
            var http = NewClient();
            var action = await http.AccountActionsVerificationAsync(email, Guid.NewGuid().ToString(), new AccountVerificationRequestModel());
            (await Browser.GetAsync(MailLink(email))).EnsureSuccessStatusCode();
            var done = await http.AccountActionsGetAsync(action.ActionJwt, null, CancellationToken.None);
            return (http, await http.AccountAuthorizeAsync(done.AccountClientJwt, null));
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
            Directory.Delete(Dir, true);
        }
    }
}
