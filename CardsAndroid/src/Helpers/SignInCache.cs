/*
 * Keeps sign-in state in Xamarin.Essentials Preferences so it lasts beyond the current screen. The
 * token and the email are written only together, through SetEnter. They are read through read-only
 * properties that return null when unset, and Clean removes all three keys at once.
 */
using Xamarin.Essentials;

namespace CardsAndroid.Helpers
{
    public class SignInCache
    {
        public static string ActionJwt => Preferences.Get("ActionJwt", default(string));

        public static string EmailOnLogin => Preferences.Get("EmailOnLogin", default(string));

        public static string SerializedNewCard
        {
            get => Preferences.Get("SerializedNewCard", default(string));
            set => Preferences.Set("SerializedNewCard", value);
        }

        public static void Clean()
        {
            Preferences.Remove("ActionJwt");
            Preferences.Remove("EmailOnLogin");
            Preferences.Remove("SerializedNewCard");
        }

        public static void SetEnter(string actionJwt, string email)
        {
            Preferences.Set("ActionJwt", actionJwt);
            Preferences.Set("EmailOnLogin", email);
        }

    }

}
