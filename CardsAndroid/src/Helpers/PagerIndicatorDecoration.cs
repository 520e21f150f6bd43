/*
 * Draws a page indicator under a horizontal RecyclerView: one ring per item, plus a wider pill
 * that slides between them as the user swipes. GetItemOffsets reserves _indicatorHeight pixels
 * under every item. OnDrawOver computes the row's centred start and the swipe progress from the
 * first visible item's left edge, then draws all the rings and the active pill on top. Sizes are
 * given in dp and converted with the display density.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views.Animations;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using JetBrains.Annotations;
using Xamarin.Essentials;
using static System.Math;

namespace CardsAndroid.Helpers
{
    public class PagerIndicatorDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// Density is read once, when the type is first used, and is shared by all instances.
        /// </summary>
        private static readonly float _dp = (float) DeviceDisplay.MainDisplayInfo.Density;
        private const int IndicatorHeight = 16;

        private const int DotRadius = 4;
        private const int ActiveDotWidth = 19;
        private const int Padding = 18;

        /// <summary>
        /// The product is cast to int, so at 2.625 the height is 16 × 2.625 = 42 px, matching the
        /// dot sizes that use the full 2.625.
        /// </summary>
        private readonly int _indicatorHeight = (int) (IndicatorHeight * _dp);

        private readonly float _dotRadius = DotRadius * _dp;
        private readonly float _activeDotWidth = ActiveDotWidth * _dp;
        private readonly float _padding = Padding * _dp;
        private readonly Color _mainColor;
        private readonly Color _backgroundColor;

        private bool _leftSwipe;

        private readonly IInterpolator _interpolator = new AccelerateDecelerateInterpolator();

        private readonly Paint _paint = new Paint();

        public PagerIndicatorDecoration(Context context)
        {
            // The stroke width equals the radius, and with FillAndStroke the stroke adds to the
            // drawn size of every circle and rectangle.
            _paint.StrokeWidth = _dotRadius;
            _paint.SetStyle(Paint.Style.FillAndStroke);
            _paint.AntiAlias = true;
            _mainColor = new Color(ContextCompat.GetColor(context, Resource.Color.cardsOrangeColorDarker));
            _backgroundColor = new Color(ContextCompat.GetColor(context, Resource.Color.unselected_indicator));
        }

        public override void OnDrawOver(Canvas c, [NotNull] RecyclerView parent,
            RecyclerView.State state)
        {
            base.OnDrawOver(c, parent, state);
            var count = parent.GetAdapter()?.ItemCount ?? 0;
            // The row width is count − 1 plain dots plus one pill, plus count − 1 gaps. For 3
            // items at density 1: 2 × 8 + 19 = 35, gaps 2 × 18 = 36, total 71.
            var dotsWidth = (count - 1) * _dotRadius * 2 + _activeDotWidth;
            // Max keeps the gap total at 0 when the adapter is empty.
            var dotsMarginWidth = Max(0, count - 1) * _padding;
            var indicatorsWidth = dotsWidth + dotsMarginWidth;
            // The start is the centre of the first dot, which is why one radius is added. For
            // example, with a parent width of 400: (400 − 71) / 2 + 4 = 168.5.
            var indicatorStartX = (parent.Width - indicatorsWidth) / 2 + _dotRadius;
            // Places the dot centres in the reserved bottom strip: half the strip height plus one
            // radius above the parent's bottom edge.
            var indicatorPosY = parent.Height - (_indicatorHeight / 2f + _dotRadius);

            // The cast means the decoration works only with a LinearLayoutManager.
            var layoutManager = (LinearLayoutManager) parent.GetLayoutManager();
            var activePosition = layoutManager.FindFirstVisibleItemPosition();
            // A value of -1 means no item is visible, as with an empty list, so nothing is drawn.
            if (activePosition == -1)
            {
                return;
            }

            var firstView = layoutManager.FindViewByPosition(activePosition);

            var left = firstView.Left;
            var width = firstView.Width;

            // Progress is the fraction of the first visible page scrolled off to the left, eased
            // by the interpolator. For example, Left = −540 with width 1080 gives 0.5, which the
            // interpolator leaves at 0.5.
            var swipeProgress = _interpolator.GetInterpolation((float) (left * -1) / (float) width);
            // Progress is negative only when the first visible view's Left is positive.
            _leftSwipe = swipeProgress < 0;
            DrawIndicators(c, indicatorStartX, indicatorPosY, activePosition, swipeProgress, count);
        }

        private void DrawIndicators(Canvas c, float indicatorStartX,
            float indicatorPosY, int activePosition, float progress, int itemCount)
        {
            // Each step is one dot plus its gap. After the dot at the active index, or at the
            // index before it when _leftSwipe is set, the remaining dots shift right by the pill's
            // extra width so the pill does not overlap them.
            var itemWidth = _dotRadius * 2 + _padding;
            var start = indicatorStartX;
            for (var i = 0; i < itemCount; i++)
            {
                DrawInactiveIndicator(c, start, indicatorPosY);
                start += itemWidth;

                if (_leftSwipe && activePosition - 1 == i)
                    start += _activeDotWidth - _dotRadius * 2;
                else if (!_leftSwipe && activePosition == i)
                    start += _activeDotWidth - _dotRadius * 2;
            }

            DrawActiveIndicator(c, indicatorStartX, indicatorPosY, activePosition, progress);
        }

        /// <summary>
        /// Draws a ring as a filled main-colour circle with a background-colour circle 1 dp smaller
        /// on top.
        /// </summary>
        private void DrawInactiveIndicator(Canvas c, float start, float indicatorPosY)
        {
            _paint.Color = _mainColor;
            c.DrawCircle(start, indicatorPosY, _dotRadius, _paint);
            _paint.Color = _backgroundColor;
            c.DrawCircle(start, indicatorPosY, _dotRadius - 1 * _dp, _paint);
        }

        private void DrawActiveIndicator(Canvas c, float start, float indicatorPosY, int activePosition,
            float progress = 0.0f)
        {
            // The position advances one dot-plus-gap step per page, and fractional progress slides
            // the pill between slots. The pill is drawn as a left cap circle, a rectangle and a
            // right cap circle.
            var width = start + (activePosition + progress) * (_dotRadius * 2 + _padding) + _activeDotWidth / 2 -
                        _dotRadius;
            _paint.Color = _mainColor;
            var leftEdge = width - _activeDotWidth / 2;
            c.DrawCircle(leftEdge, indicatorPosY, _dotRadius, _paint);

            var yPosTop = indicatorPosY + _dotRadius;
            var yPosBottom = indicatorPosY - _dotRadius;
            var rightEdge = width + _dotRadius * 2;
            // The rectangle and right cap are skipped when the right edge would be at or left of x
            // = 0.
            if (rightEdge > 0)
            {
                c.DrawRect(leftEdge, yPosBottom, rightEdge, yPosTop, _paint);
                c.DrawCircle(rightEdge, indicatorPosY, _dotRadius, _paint);
            }
        }

        public override void GetItemOffsets(Rect outRect, Android.Views.View view,
            RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            // Every item gets bottom space equal to the indicator height, so the dots are drawn
            // below the item content rather than over it.
            outRect.Bottom = _indicatorHeight;
        }
    }
}
