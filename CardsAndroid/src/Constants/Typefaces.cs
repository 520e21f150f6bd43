/*
 * Caches one typeface loaded from an app asset in a static field that all activities share. Init
 * loads it eagerly through the application context. GetFiraSansRegular loads it from the given
 * activity only while the field is still unset, and falls back to the system default typeface if
 * nothing was loaded.
 */
using Android.App;
using Android.Graphics;

namespace CardsAndroid.Constants
{
    public static class Typefaces
    {
        private static Typeface _firaSansRegular;

        public static void Init(Activity activityContext)
        { 
            _firaSansRegular = Typeface.CreateFromAsset(activityContext?.ApplicationContext?.Assets, "FiraSansRegular.ttf");
        }

        public static Typeface GetFiraSansRegular(Activity activityContext)
        {
            if (_firaSansRegular == null)
            {
                _firaSansRegular = Typeface.CreateFromAsset(activityContext.Assets, "FiraSansRegular.ttf");
            }

            return _firaSansRegular ?? Typeface.Default;
        }
    }
}
