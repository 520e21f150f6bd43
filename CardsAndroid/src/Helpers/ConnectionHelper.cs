/*
 * When the shared HTTP service reports no connection, the calling screen is replaced by
 * NoConnectionActivity and false is returned so the caller can stop.
 */
using Android.App;
using Android.Content;
using CardsAndroid.Activities;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP;

namespace CardsAndroid.Helpers
{
    public class ConnectionHelper
    {
        private static readonly IHttpService _httpService =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IHttpService>();

        public static bool ConnectionCheck(Activity activity)
        {
            if (_httpService.IsConnected)
            {
                return true;
            }

            // The caller is handed to NoConnectionActivity through a static field, not through the
            // intent.
            NoConnectionActivity.ActivityName = activity;
            activity.StartActivity(typeof(NoConnectionActivity));
            activity.Finish();

            return false;
        }
    }
}
