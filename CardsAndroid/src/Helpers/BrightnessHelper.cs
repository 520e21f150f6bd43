/*
 * Keeps an activity's screen on and sets its window brightness override.
 */
using Android.App;
using Android.Views;

namespace CardsAndroid.Helpers
{
    public static class BrightnessHelper
    {
        public static void SetBrightness(Activity activity, float brightness)
        {
            activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            var attributes = new WindowManagerLayoutParams();
            attributes.CopyFrom(activity.Window.Attributes);
            // Skips reassigning the window attributes when the value already matches, but the
            // keep-screen-on flag is still added.
            if (attributes.ScreenBrightness == brightness)
                return;
            attributes.ScreenBrightness = brightness;
            activity.Window.Attributes = attributes;
        }
    }
}
