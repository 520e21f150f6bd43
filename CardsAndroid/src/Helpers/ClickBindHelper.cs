/*
 * Disables the view while the click action runs synchronously, then enables it again.
 */
using Android.Views;
using System;

namespace CardsAndroid.Helpers
{
    public static class ClickBindHelper
    {
        public static void ClickWithBlock(View view, EventArgs eventArgs, Action<View, EventArgs> clickAction)
        {
            view.Enabled = false;
            clickAction.Invoke(view, eventArgs);
            view.Enabled = true;
        }
    }
}
