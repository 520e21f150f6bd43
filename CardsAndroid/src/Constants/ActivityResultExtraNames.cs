/*
 * Holds the string keys under which activities put and read Intent extras, so the writer and the
 * reader use the same name. GetListOfNetworksFromIntent reads a serialized social network list by
 * one of these keys.
 */
namespace CardsAndroid.Constants
{
    public class ActivityResultExtraNames
    {
        /// <summary>
        /// These are mutable static fields, not constants, so any code can reassign a key at run
        /// time and every later lookup follows the new value.
        /// </summary>
        public static string EditedSocialNetwork = "EditedSocialNetwork";

        public static string ListOfSocialNetworks = "ListOfSocialNetworks";

        public static string EditedListOfSocialNetworks = "EditedListOfSocialNetworks";

        public static string PersonalSocialModels = "PersonalSocialModels";

        public static string CompanySocialModels = "CompanySocialModels";

        public static string SocialMedia = "SocialMedia";

        public static string SocialHeader = "SocialHeader";

        public static string Longitude = "Longitude";

        public static string Latitude = "Latitude";

        public static string FullAddress = "FullAddress";

        public static string IsCompany = "IsCompany";

        public static string Location = "Location";

        public static string LogInEmail = "LogInEmail";

        /// <summary>
        /// The stored key is the lowercase "isFreeSub", not the field name. The string value, not
        /// the field, is what must match between the two sides.
        /// </summary>
        public static string IsFreeSub = "isFreeSub";

        public static string CardNames = "CardNames";

        public static string CurrentCardName = "CurrentCardName";

        public static string IsPrimary = "IsPrimary";

        /// <summary>
        /// The key written into the Intent is "CardId", without the "Key" suffix that the field
        /// name carries.
        /// </summary>
        public static string CardIdKey = "CardId";

        public static string CardDataModel = "CardDataModel";

        public static string CompanyDataModel = "CompanyDataModel";

        public static string FromPrimarySet = "FromPrimarySet";

        public static string ContactDataModel = "ContactDataModel";

        public static string EditedContactModels = "EditedContactModels";

        public static string EditedPersonalContactModels = "EditedPersonalContactModels";


        public static string ContactList = "ContactList";

        public static string ContactId = "ContactId";
    }
}
