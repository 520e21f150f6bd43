/*
 * Counts app launches in preferences, capping the stored count at 5, and picks the culture. On the
 * first launch it uses the device culture and saves its two-letter language; later launches use
 * the saved language, with "en" as the default.
 */
using System.Globalization;
using Xamarin.Essentials;

namespace CardsPCL.Helper
{
    public class LaunchPreferences
    {
        public static void StartSetUp(System.Func<CultureInfo> getCurrentCultureInfo, System.Action<CultureInfo> setLocale)
        {
            var launches = Preferences.Get("CountOfLaunches", 0);
            if (launches < 5)
            {
                launches++;
                Preferences.Set("CountOfLaunches", launches);
            }

            CultureInfo culture;

            // Because the count stops at 5, only the first launch ever matches here.
            if (launches == 1)
            {
                culture = getCurrentCultureInfo.Invoke();
                Preferences.Set("SettingsCulture", culture.TwoLetterISOLanguageName);
            }
            else
            {
                var savedCultureString = Preferences.Get("SettingsCulture", "en");
                culture = new CultureInfo(savedCultureString);
            }

            setLocale(culture);
        }
    }
}
