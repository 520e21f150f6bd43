/*
 * Outline provider that gives a view a rounded-rectangle outline over its full bounds, with each
 * corner rounded by CurveRadius pixels.
 */
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Content;

namespace CardsAndroid.Extension
{
    public class RoundedRectViewOutlineProvider : ViewOutlineProvider
    {
        public float CurveRadius;

        /// <inheritdoc />
        public override void GetOutline(View view, Outline outline)
        {
            outline?.SetRoundRect(0, 0, view.Width, view.Height, CurveRadius);
        }
    }
}
