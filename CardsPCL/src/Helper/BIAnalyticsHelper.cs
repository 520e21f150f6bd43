/*
 * Builds a report URL from two server values fetched at the same time: the report service URL and
 * an account token. It joins them with fixed URL fragments and can append a card id.
 */
using System.Threading.Tasks;
using CardsPCL.Constants;
using CommonServiceLocator;
using SolroBex.Common.HTTP.Interfaces;

namespace CardsPCL.Helper
{
    public class BIAnalyticsHelper 
    {
        /// <summary>
        /// Resolved from the service locator on each use, so it must be configured before then.
        /// </summary>
        private static IHttpService _httpService => ServiceLocator.Current.GetInstance<IHttpService>();

        public static async Task<string> GetReport(int cardId = 0)
        {
            // Both requests run in parallel; result[0] is the report URL and result[1] the token,
            // matching argument order.
            var result = await Task.WhenAll(GetPowerBiReportsUrl(), GetAccountToken());

            // The default cardId of 0 adds no card suffix; any other value, e.g. 42, appends the
            // card-id fragment followed by 42.
            return cardId == 0 ? string.Concat(result[0], UrlSubstrings.ApplicationID, UrlSubstrings.ActionToken + result[1])
                : string.Concat(result[0], UrlSubstrings.ApplicationID, UrlSubstrings.ActionToken + result[1], $"{UrlSubstrings.CardId}{cardId}");
        }

        private static async Task<string> GetAccountToken()
        {
            var model = await _httpService.TryGetAccountTokens();
            return model.Token;
        }

        private static async Task<string> GetPowerBiReportsUrl()
        {
            var model = await _httpService.TryGetPowerBiReports();
            return model.ReportServiceUrl;
        }
    }
}
