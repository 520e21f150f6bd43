/*
 * Converts social network lists between their serialized, local and API forms. Deserialization
 * falls back to the default list when no JSON is given. The two Get methods map local models to
 * API models, resolving each network's id from its name and dropping entries that have no user
 * URL.
 */
using CardsAndroid.Models;
using CardsPCL.Constants;
using Newtonsoft.Json;
using System.Collections.Generic;
using ApiSocialNetworkModel = SolroBex.Common.HTTP.Models.SocialNetworkModel;

namespace CardsAndroid.Helpers
{
    public class SocialNetworkHelper
    {
        public static List<SocialNetworkModel> DeserializeSocialNetworkModels(string serializedSocialNetworks)
        {
            if (serializedSocialNetworks == null)
            {
                // Only null triggers the default list. An empty string still goes on to the
                // deserializer.
                return SocialNetworkModel.GetDefaultList();
            }

            return JsonConvert.DeserializeObject<List<SocialNetworkModel>>(serializedSocialNetworks);
        }

        /// <summary>
        /// GetPersonalNetworks and GetCompanyNetworks run the same loop. Their output keeps the
        /// input order, minus the entries that were skipped.
        /// </summary>
        public static List<ApiSocialNetworkModel> GetPersonalNetworks(List<SocialNetworkModel> _personalNetworks)
        {
            List<ApiSocialNetworkModel> socialNetworks = new List<ApiSocialNetworkModel>();
            foreach (var item in _personalNetworks)
            {
                SelectSocialNetworkId(item, socialNetworks);
            }
            return socialNetworks;
        }

        public static List<ApiSocialNetworkModel> GetCompanyNetworks(List<SocialNetworkModel> _companyNetworks)
        { 
            List<ApiSocialNetworkModel> socialNetworks = new List<ApiSocialNetworkModel>();
            foreach (var item in _companyNetworks)
            {
                SelectSocialNetworkId(item, socialNetworks);
            }
            return socialNetworks;
        }

        private static void SelectSocialNetworkId(SocialNetworkModel item, List<ApiSocialNetworkModel> list)
        { 
            // The id comes from a lookup by network name, not from the model's own Id, which is
            // what SocialNetworkSaver.InsertNetworks uses.
            var socialNetworkId = SocialNetworks.GetIdBySocialMediaName(item.SocialNetworkName);
            if (!string.IsNullOrEmpty(item.UsersUrl))
            {
                list.Add(new ApiSocialNetworkModel
                {
                    SocialNetworkID = socialNetworkId,
                    ContactUrl = item.UsersUrl,                      
                });
            }
        }
    }
}
