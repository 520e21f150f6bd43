/*
 * Clears two subscription-related secure storage entries by overwriting each with an empty string,
 * one after the other.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CardsPCL.Helper
{
    public class SubscriptionSecurityStorageHelper
    {
        public static async Task ResetSubscriptionSecurityStorage()
        {
            await SecureStorage.SetAsync("pathToLogSS", "");
            await SecureStorage.SetAsync("subcriptionJSONSS", "");
        }
    }
}
