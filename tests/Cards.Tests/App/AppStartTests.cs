using System;
using System.IO;
using System.Threading.Tasks;
using Cards.Tests.Server;
using CardsAndroid.Activities;
using CardsPCL.Database;
using DeviceStandIn;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.App
{
    /// <summary>
    /// The app started on the device stand-in as the launcher starts it, each time on a fresh data
    /// folder.
    /// </summary>
    [Collection("Device")]
    public class AppStartTests : IDisposable
    {
        private readonly string _savedDataDir = Device.DataDir;
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "cards-app-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void FreshDevice_RoutesToOnboarding()
        {
            var console = DeviceConsole.Start(typeof(CardsAndroid.App).Assembly, _dataDir);

            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
            var screen = console.Screen();
            Assert.Contains("#emailForm", screen);
            Assert.Contains("#termsCheckbox", screen);
            Assert.Contains("#nextBn", screen);
        }

        [Fact]
        public async Task StoredSignedInUser_RoutesToTheCardsTab()
        {
            await using var server = await CardsServerHost.Start();
            var (http, auth) = await server.SignIn("anna@example.com");
            await http.CardPostAsync(new PostCardModel { Name = "Work card", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });
            // What a sign-in leaves in the app's database.
            Device.DataDir = _dataDir;
            new DatabaseMethods().InsertLoginAfter(auth.AccessJwt, auth.AccountUrl, auth.Subscriptions[^1].Id);
            Environment.SetEnvironmentVariable("ApiSettings__Url", server.Url);

            var console = DeviceConsole.Start(typeof(CardsAndroid.App).Assembly, _dataDir);

            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            var screen = console.Screen();
            Assert.Matches("#cards \"[^\"]*\" \\[checked\\]", screen);
            Assert.Contains("#header_tv TextView \"Work card\"", screen);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ApiSettings__Url", null);
            Device.DataDir = _savedDataDir;
            try { Directory.Delete(_dataDir, true); } catch (IOException) { }
        }
    }
}
