/*
 * Outline provider that clips a view to a rectangle whose right corners alone are rounded by
 * CurveRadius pixels.
 */
using Android.Graphics;
using Android.Views;

namespace CardsAndroid.Extension
{
    public class RightRoundedRectViewOutlineProvider : ViewOutlineProvider
    {
        public float CurveRadius;

        public override void GetOutline(View view, Outline outline)
        {
            // The left edge starts at -CurveRadius, so with a radius of 16 the left rounding lies
            // in -16..0, outside the view.
            outline?.SetRoundRect(-(int)CurveRadius, 0, view.Width, view.Height, CurveRadius);
        }
    }
}
