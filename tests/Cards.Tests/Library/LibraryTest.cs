using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CardsPCL;
using DeviceStandIn;
using Microsoft.Extensions.Configuration;
using Serilog;
using Xunit;

namespace Cards.Tests.Library
{
    /// <summary>
    /// Each library test gets a fresh device data folder, an online device that shows dialogs at
    /// once, English texts and the app's services (CommonBootstrapper) pointing at 127.0.0.1.
    /// </summary>
    [Collection("Device")]
    public abstract class LibraryTest : IDisposable
    {
        protected LibraryTest()
        {
            Device.DataDir = Path.Combine(Path.GetTempPath(), "cards-lib-" + Guid.NewGuid().ToString("N"));
            Device.IsConnected = true;
            Device.Missing.Clear();
            Device.Post = a => a();
            Device.Output = null;
            lock (Device.Printed) Device.Printed.Clear();
            Device.Dialogs.Clear();
            SetCulture("en");
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ApiSettings:Url"] = "http://127.0.0.1:9/" })
                .Build();
            CommonBootstrapper.Initialize(configuration, new LoggerConfiguration());
        }

        protected static void SetCulture(string name) =>
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo(name);

        public void Dispose()
        {
            try { Directory.Delete(Device.DataDir, true); } catch (IOException) { }
        }
    }
}
