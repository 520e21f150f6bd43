/*
 * Persists social network lists through delegates supplied by the caller, so the class never
 * touches storage itself. Both insert methods call the clear delegate before any insert.
 * InsertNetworksToModel also copies server URLs into the matching local models.
 * GetListOfNetworksFromIntent rebuilds a local list from an Intent extra.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using SolroBex.Common.HTTP.Models;
using SocialNetworkModel = CardsAndroid.Models.SocialNetworkModel;
using ApiSocialNetworkModel = SolroBex.Common.HTTP.Models.SocialNetworkModel;

namespace CardsAndroid.Helpers
{
    internal static class SocialNetworkSaver
    {
        public static void InsertNetworks(List<SocialNetworkModel> socialNetworks,
            System.Action<ApiSocialNetworkModel> databaseMethodsInsertNetwork,
            System.Action databaseMethodsClearNetwork)
        {
            databaseMethodsClearNetwork();
            foreach (var item in
                     socialNetworks.Where(item => !string.IsNullOrEmpty(item.UsersUrl)))
            {
                databaseMethodsInsertNetwork(new ApiSocialNetworkModel
                {
                    SocialNetworkID = item.Id,
                    ContactUrl = item.UsersUrl
                });
            }
        }

        public static void InsertNetworksToModel(List<SocialNetworkModel> socialNetworksModels, 
                                                 System.Action<ApiSocialNetworkModel> databaseMethodsInsertNetwork,
                                                 List<SocialNetwork> socialNetworks,
                                                 System.Action databaseMethodsClearNetwork)
        {
            databaseMethodsClearNetwork();
            foreach (var item in socialNetworks)
            {
                // Matches by Id; a server network with no local model updates no model but is
                // still stored.
                var socialNetworksModel = socialNetworksModels.Find((SocialNetworkModel x) => item.Id == x.Id);                
                if (socialNetworksModel != null)
                {
                    // The URL is copied even when it is null or empty, which blanks the local
                    // entry, while local models with no matching server network keep their old
                    // URL. Example: server networks {1:"a"} and {2:""} with local models {2:"b"}
                    // and {3:"c"} leave local 2 empty and local 3 as "c", and store only network
                    // 1.
                    socialNetworksModel.UsersUrl = item.ContactUrl;
                }
                if (!string.IsNullOrEmpty(item.ContactUrl))
                {
                    databaseMethodsInsertNetwork(new ApiSocialNetworkModel
                    {
                        SocialNetworkID = item.Id,
                        ContactUrl = item.ContactUrl
                    });
                }                
            }
        }

        public static List<SocialNetworkModel> GetListOfNetworksFromIntent(this Activity activity,
            string name)
        {
            // A missing Intent or a missing extra leaves this null, and the helper then returns
            // the default list.
            string serializedSocialNetworks = null;
            if (activity.Intent != null)
            {
                serializedSocialNetworks = activity.Intent.GetStringExtra(name);
            }

            return SocialNetworkHelper.DeserializeSocialNetworkModels(serializedSocialNetworks);
        }
    }
}
