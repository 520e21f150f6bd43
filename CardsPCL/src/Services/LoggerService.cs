using System.IO;
using Microsoft.Extensions.Configuration;
using Serilog;
using Xamarin.Essentials;

namespace CardsPCL.Services
{
    public static class LoggerService
    {
        /// <summary>
        /// Debug and above into a daily file under the app data folder (logs/cards-*.log); a
        /// "Serilog" section of the configuration may change levels and add sinks.
        /// </summary>
        public static LoggerConfiguration GetDefaultLoggerConfiguration(IConfiguration configuration) =>
            new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .WriteTo.File(Path.Combine(FileSystem.AppDataDirectory, "logs", "cards-.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7)
                .ReadFrom.Configuration(configuration);
    }
}
