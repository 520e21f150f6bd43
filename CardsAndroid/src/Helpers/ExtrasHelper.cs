/*
 * Intent extension helpers for passing data between activities. Social network lists travel as
 * JSON strings, map data as separate string and bool extras, and the card id is read back with 0
 * as the fallback.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using CardsAndroid.Constants;
using CardsAndroid.Models;
using Newtonsoft.Json;

namespace CardsAndroid.Helpers
{
    public static class ExtrasHelper
    {
        public static void PutExtrasSocialNetworks(this Intent intent,
            List<SocialNetworkModel> listOfPersonalSocialModels,
            List<SocialNetworkModel> listOfCompanySocialModels = null)
        {
            // The personal list is always written; a null list is serialized as the JSON text
            // "null". The company extra is added only when a list is given, so readers must handle
            // its absence.
            var jsonPersonalModels = JsonConvert.SerializeObject(listOfPersonalSocialModels);
            intent.PutExtra(ActivityResultExtraNames.PersonalSocialModels, jsonPersonalModels);

            if (listOfCompanySocialModels == null)
                return;

            var jsonCompanyModels = JsonConvert.SerializeObject(listOfCompanySocialModels);
            intent.PutExtra(ActivityResultExtraNames.CompanySocialModels, jsonCompanyModels);
        }

        public static void PutExtrasToMap(this Intent intent, string longitude, string latitude, string fullAddressTemp,
            bool isCompany)
        {
            intent.PutExtra(ActivityResultExtraNames.Longitude, longitude);
            intent.PutExtra(ActivityResultExtraNames.Latitude, latitude);
            intent.PutExtra(ActivityResultExtraNames.FullAddress, fullAddressTemp);
            intent.PutExtra(ActivityResultExtraNames.IsCompany, isCompany);
        }

        /// <summary>
        /// Returns 0 both when the extra is missing and when the activity has no Intent.
        /// </summary>
        public static int GetCardId(this Activity activity) =>
            activity.Intent?.GetIntExtra(ActivityResultExtraNames.CardIdKey, 0) ?? 0;
    }
}
