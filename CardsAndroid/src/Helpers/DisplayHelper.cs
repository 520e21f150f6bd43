/*
 * Reports a small screen when the main display's pixel height is at most
 * Sizes.SmallResolutionHeight.
 */
using CardsAndroid.Constants;
using Xamarin.Essentials;

namespace CardsAndroid.Helpers
{
    public static class DisplayHelper
    {
        public static bool IsSmallDisplay() => DeviceDisplay.MainDisplayInfo.Height <= Sizes.SmallResolutionHeight;
    }
}
