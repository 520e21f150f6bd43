/*
 * Extension method that reads the configuration value under a key as a string.
 */
using Microsoft.Extensions.Configuration;

namespace CardsPCL.Extension
{
    public static class ConfigurationReader
    {
        public static string GetString(this IConfiguration configuration, string key)
        {
            return configuration.GetValue<string>(key);
        }
    }
}
