/*
 * Drives a card flip from a ValueAnimator. The first half of the animation rotates and shrinks the
 * front view, and the second half rotates the back view. Visibility is swapped once each time
 * progress crosses 0.5, in either direction.
 */
using Android.Animation;
using Android.Content;
using Android.Views;

namespace CardsAndroid.Helpers
{
    public class FlipListener : View, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly View _backView;
        private readonly View _frontView;
        /// <summary>
        /// Tracks which face is showing, so the visibility swap runs once per crossing instead of
        /// on every frame.
        /// </summary>
        private bool _flipped;

        public FlipListener(Context context, View frontView, View backView) : base(context)
        {
            _frontView = frontView;
            _backView = backView;
            // The back starts hidden, matching the initial _flipped value of false.
            backView.Visibility = ViewStates.Gone;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            float rawProgress = animation.AnimatedFraction;
            // Scale dips to 0.625 at the midpoint and is 1.0 at both ends. At fraction 0, 0.625 +
            // 1.5 × 0.25 = 1.0; at 0.5 the squared term is 0.
            float scaleProgress = 0.625f + 1.5f * (rawProgress - 0.5f) * (rawProgress - 0.5f);

            if (rawProgress <= 0.5f) // front side animation
            {
                _frontView.RotationY = 180f * rawProgress;
                _frontView.ScaleX = scaleProgress;
                _frontView.ScaleY = scaleProgress;

                if (_flipped) // it happens only once
                {
                    _flipped = false; // revert to front side
                    _frontView.Visibility = ViewStates.Visible;
                    _backView.Visibility = ViewStates.Gone;
                }
            }
            else // back side animation
            {
                _backView.RotationY = 180f * rawProgress;
                // ScaleX is negated to mirror the back view, because rotation past 90° would
                // otherwise show its content reversed.
                _backView.ScaleX = -scaleProgress;
                _backView.ScaleY = scaleProgress;

                if (_flipped == false) // if it's still not flipped, it's going to happen only once
                {
                    _flipped = true;
                    _frontView.Visibility = ViewStates.Gone;
                    _backView.Visibility = ViewStates.Visible;
                }
            }
        }
    }
}
