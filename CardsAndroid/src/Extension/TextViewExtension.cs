/*
 * Extension that loads the FiraSansRegular.ttf font from the given assets and applies it in normal
 * style to a TextView, creating a new Typeface on each call.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

namespace CardsAndroid.Extension
{
    public static class TextViewExtension
    {
        public static void SetupTypeFace(this TextView textView, AssetManager assets)
        {
            var tf = Typeface.CreateFromAsset(assets, "FiraSansRegular.ttf");
            textView.SetTypeface(tf, TypefaceStyle.Normal);
        }
    }
}
