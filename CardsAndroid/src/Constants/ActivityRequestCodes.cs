/*
 * Holds distinct integer codes for activity requests in one place, so the side that launches an
 * activity and the side that handles its result compare the same value.
 */
namespace CardsAndroid.Constants
{
    public class ActivityRequestCodes
    {
        // Request codes
        public const int EditedSocialNetwork = 72001;

        public const int ListOfSocialNetworks = 72002;
        public const int Coordinates = 72003;
        public const int Address = 72004;
        public const int EditedContact = 72005;

        public const int Settings = 72006;
    }
}
