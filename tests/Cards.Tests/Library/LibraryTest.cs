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
        /// <summary>
        /// Captured from the static device state when the test object is created, so Dispose can
        /// restore them.
        /// </summary>
        readonly string _dataDir = Device.DataDir;
        readonly Action<Action> _post = Device.Post;
        readonly Action<string> _output = Device.Output;

        protected LibraryTest()
        {
            // A new GUID folder per test keeps files from one test out of the next.
            Device.DataDir = Path.Combine(Path.GetTempPath(), "cards-lib-" + Guid.NewGuid().ToString("N"));
            Device.IsConnected = true;
            Device.Missing.Clear();
            // Runs posted actions at once on the calling thread, so a test can assert straight
            // after the call that posted them.
            Device.Post = a => a();
            Device.Output = null;
            // Printed is cleared under a lock on itself.
            lock (Device.Printed) Device.Printed.Clear();
            Device.Dialogs.Clear();
            SetCulture("en");
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ApiSettings:Url"] = "http://127.0.0.1:9/" })
                .Build();
            // An empty LoggerConfiguration replaces the default logging, so library tests write no
            // log files.
            CommonBootstrapper.Initialize(configuration, new LoggerConfiguration());
        }

        protected static void SetCulture(string name) =>
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo(name);

        public void Dispose()
        {
            // An IOException while deleting the folder is ignored; any other exception propagates.
            try { Directory.Delete(Device.DataDir, true); } catch (IOException) { }
            (Device.DataDir, Device.Post, Device.Output, Device.IsConnected) = (_dataDir, _post, _output, true);
            Device.Missing.Clear();
            Device.Dialogs.Clear();
            // Resets the default cultures for new threads; SetCulture changes only the current
            // thread's culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }
}
