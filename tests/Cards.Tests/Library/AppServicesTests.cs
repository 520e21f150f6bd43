using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardsPCL;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Services;
using CommonServiceLocator;
using DeviceStandIn;
using Microsoft.Extensions.Configuration;
using SolroBex.Common.HTTP.Interfaces;
using Xamarin.Essentials;
using Xunit;

namespace Cards.Tests.Library
{
    public class AppServicesTests : LibraryTest
    {
        [Fact]
        public void BootstrapperRegistersServicesWithDefaultLogging()
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ApiSettings:Url"] = "http://127.0.0.1:5080" }).Build();
            // Calls Initialize without a logger configuration, unlike the LibraryTest base, so the
            // default logging set up by the bootstrapper is what gets checked.
            CommonBootstrapper.Initialize(configuration);

            Assert.IsType<SubscriptionService>(ServiceLocator.Current.GetInstance<ISubscriptionService>());
            // Asking twice returns the same object, so the HTTP service is registered as a single
            // shared instance.
            Assert.Same(ServiceLocator.Current.GetInstance<IHttpService>(), ServiceLocator.Current.GetInstance<IHttpService>());
            ServiceLocator.Current.GetInstance<Serilog.ILogger>().Error("boot");
            // The logged error must produce at least one file under the app data logs folder.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(FileSystem.AppDataDirectory, "logs")));
        }

        [Fact]
        public async Task SupportMailOpensTheMailAppOrExplains()
        {
            // The attachment is passed by file name only, so it must already exist in the app data
            // folder.
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "log.txt"), "x");
            await EmailService.SendEmail("Help", "Body", new List<string> { "help@support.example" }, "log.txt");
            // Single also asserts that the send printed exactly one line.
            Assert.StartsWith("[email] to=help@support.example subject=Help body=Body", Device.Printed.Single());
            Assert.EndsWith("log.txt", Device.Printed.Single());

            Device.Missing.Add("email");
            await EmailService.SendEmail("Help", "Body", new List<string> { "help@support.example" });
            Assert.Equal(TranslationHelper.GetString("sendingEmailNotSupported"), Device.OpenDialog.Message);
        }

        [Fact]
        public void CallDialsOrExplains()
        {
            PhoneService.PlacePhoneCall("+79123456789");
            Assert.Equal("[dial] tel:+79123456789", Device.Printed.Single());

            // An empty number shows the enterNumber dialog instead of dialing.
            PhoneService.PlacePhoneCall("");
            Assert.Equal(TranslationHelper.GetString("enterNumber"), Device.OpenDialog.Message);
            Device.Missing.Add("dialer");
            PhoneService.PlacePhoneCall("+7");
            Assert.Equal(TranslationHelper.GetString("dialingNotSupported"), Device.OpenDialog.Message);
        }
    }
}
