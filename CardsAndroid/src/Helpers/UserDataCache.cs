using CommonServiceLocator;
using SolroBex.Common.HTTP.Interfaces;

namespace CardsAndroid.Helpers
{
    /// <summary>
    /// What this run knows about the signed-in user.
    /// </summary>
    public static class UserDataCache
    {
        /// <summary>
        /// True once the server has authorized this session in this run (not from the cache).
        /// </summary>
        public static bool IsAuthorize => ServiceLocator.Current.GetInstance<IHttpService>().IsAuthorize;
    }
}
