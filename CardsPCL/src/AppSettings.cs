/*
 * Stores the app's culture choice in preferences and applies it. The getter rebuilds a CultureInfo
 * from the saved name and defaults to English. The setter applies the culture everywhere and saves
 * its name for the next read.
 */
using System.Globalization;
using System.Threading;
using Xamarin.Essentials;


namespace CardsPCL
{
    public class AppSettings
    {
        public static CultureInfo SettingsCulture
        {
            get
            {
                string cultureName = Preferences.Get("SettingsCulture", "en");
                CultureInfo culture;

                try
                {
                    culture = new CultureInfo(cultureName);
                }
                catch
                {
                    // A saved name that CultureInfo rejects also yields English, so bad stored
                    // data falls back here instead of throwing.
                    culture = new("en");
                }
  
                return culture;
            }
            set
            {
                CultureInfo.CurrentCulture = value;
                CultureInfo.CurrentUICulture = value;

                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;

                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;

                Preferences.Set("SettingsCulture", value.Name);
            }
        }
    }
}
