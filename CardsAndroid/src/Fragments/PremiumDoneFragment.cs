/*
 * Fragment for the screen shown once premium is bought: it inflates PremiumDoneLayout, then fills
 * its title and comment text views with localized strings.
 */
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using CardsPCL.Constants;
using CardsPCL.Extension;
using CardsPCL.Localization;

namespace CardsAndroid.Fragments
{
    public class PremiumDoneFragment : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.PremiumDoneLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The texts are set here rather than in OnCreate because the views only exist after
            // OnCreateView has inflated the layout.
            var title = view.FindViewById<TextView>(Resource.Id.PremiumDoneTitle);
            title.Text = TranslationHelper.GetString("premiumDoneTitle");
            var comment = view.FindViewById<TextView>(Resource.Id.PremiumDoneComment);
            comment.Text = TranslationHelper.GetString("premiumDoneMain");
        }
    }
}
