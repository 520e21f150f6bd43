/*
 * A GridLayoutManager that tells RecyclerView it does not support predictive item animations; its
 * three constructors only pass their arguments on to the matching base constructors.
 */
using Android.Content;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace CardsAndroid.Extension
{
    public class NpaGridLayoutManager : GridLayoutManager
    {
        /// <summary>
        /// Returning false makes RecyclerView skip predictive animations when adapter items change
        /// in this grid.
        /// </summary>
        public override bool SupportsPredictiveItemAnimations()
        {
            return false;
        }

        public NpaGridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public NpaGridLayoutManager(Context context, int spanCount) : base(context, spanCount)
        {
        }

        public NpaGridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, spanCount, orientation, reverseLayout)
        {
        }
    }
}
