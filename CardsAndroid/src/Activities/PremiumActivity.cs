/*
 * Runs the premium screen: it sets the localized header, a back button and two tabs, and puts a
 * PremiumSelfFragment into the fragment container on first creation. Tapping the company tab logs
 * an analytics event and opens a URL taken from the translations instead of switching content. The
 * activity's own layout also holds a cancel-subscription popup. Its "yes" button starts
 * PremiumCancelActivity, while its "no" button and the dark overlay both hide it. The click
 * handler builder is bound in OnResume and unbound in OnPause, so the two calls stay paired for
 * each time the screen is in the foreground.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CardsAndroid.Extension;
using CardsAndroid.Fragments;
using CardsAndroid.Helpers;
using CardsAndroid.PropertyModels;
using AndroidX.CardView.Widget;
using AndroidX.Core.Content;
using CardsPCL.Localization;
using CardsPCL.Models;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PremiumActivity : Abstractions.BaseActivity
    {
        private readonly ViewClickHandlerBuilder _viewClickHandlerBuilder = new ViewClickHandlerBuilder();
        private Button _yesCancelBn;
        private Button _noCancelBn;
        private TextView _cancelPopUpHeader;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs the current activity before its APIs are used, so this runs
            // before any view setup.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.PremiumActivity);
            InitElements();

            // After recreation the fragment manager restores the fragment it already had, so
            // replacing it again would discard that restored instance and its state.
            if (savedInstanceState != null)
                return;

            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = new PremiumSelfFragment();
            ft.Replace(Resource.Id.premiumFragmentContainer, fragment);
            ft.Commit();
        }

        private void InitElements()
        {
            var headerTv = FindViewById<TextView>(Resource.Id.header_tv);
            headerTv.Text = TranslationHelper.GetString("premium");
            var tf = Typeface.CreateFromAsset(Assets, "FiraSansRegular.ttf");
            headerTv.SetTypeface(tf, TypefaceStyle.Normal);
            // Routing through OnBackPressed makes the on-screen back control behave exactly like
            // the system back button.
            FindViewById<RelativeLayout>(Resource.Id.back_btn_container).Click += (s, e) => OnBackPressed();
            TabsInit();
            CancelPopUpTextInit();
        }

        private void TabsInit()
        {
            FindViewById<TextView>(Resource.Id.tabSelfText).Text = TranslationHelper.GetString("premiumSelf");
            var corpLayout = FindViewById<RelativeLayout>(Resource.Id.tabCorpContainer);
            FindViewById<TextView>(Resource.Id.tabCorpText).Text = TranslationHelper.GetString("premiumCompany");
            corpLayout.Click += OnCompanyTabClick;
        }

        private void OnCompanyTabClick(object sender, EventArgs e)
        {
            FirebaseAnalyticsUtils.LogEvent("click_corp_tab_on_premium_screen", true, false);
            // The link comes from the translation table, so each language can point to its own
            // page.
            GeneralActions.OpenLink(this, TranslationHelper.GetString("corpUrlPremium"));
        }

        protected override void OnResume()
        {
            base.OnResume();
            _viewClickHandlerBuilder.Bind();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Unbinding here undoes the Bind from OnResume, so handlers are not attached twice
            // when the screen resumes again.
            _viewClickHandlerBuilder.Unbind();
        }

        #region CancelPopUp
        private void CancelPopUpTextInit()
        {
            var tf = Typeface.CreateFromAsset(Assets, "FiraSansRegular.ttf");
            _yesCancelBn = FindViewById<Button>(Resource.Id.cancel_popup_yes);
            _noCancelBn = FindViewById<Button>(Resource.Id.cancel_popup_no);
            _cancelPopUpHeader = FindViewById<TextView>(Resource.Id.cancel_relative_layout_tv);

            _yesCancelBn.Text = TranslationHelper.GetString("yesWant");
            _noCancelBn.Text = TranslationHelper.GetString("noWant");
            _cancelPopUpHeader.Text = TranslationHelper.GetString("premiumCancelHeader");

            _yesCancelBn.SetTypeface(tf, TypefaceStyle.Normal);
            _noCancelBn.SetTypeface(tf, TypefaceStyle.Normal);
            _cancelPopUpHeader.SetTypeface(tf, TypefaceStyle.Normal);

            PopulateCancelPremiumLinearLayout();
            // The popup's views are part of this activity's layout, so their handlers are attached
            // once here rather than per display.
            _yesCancelBn.Click += OnYesCancelBnClick;
            _noCancelBn.Click += CloseCancelPopUp;
            FindViewById<RelativeLayout>(Resource.Id.blackTransparentBackgroundOverlay).Click += CloseCancelPopUp;

            var relativeLayout = FindViewById<RelativeLayout>(Resource.Id.companyCardPremiumCancelReasonsVariant);
            ApplyRoundedCorners(relativeLayout);
        }

        private void ApplyRoundedCorners(RelativeLayout cancelPopUpLayout)
        {
            var provider = new RoundedRectViewOutlineProvider();
            // Converts 12 dp to pixels, rounded to the nearest value; at density 2.625, 12 × 2.625
            // + 0.5 = 32.0, giving 32 px.
            provider.CurveRadius = (int)(12 * Resources.DisplayMetrics.Density + 0.5f);

            cancelPopUpLayout.OutlineProvider = provider;
            // Without clipping, the outline only shapes the shadow and child views would still
            // draw over the rounded corners.
            cancelPopUpLayout.ClipToOutline = true;
        }

        private void CloseCancelPopUp(object sender, EventArgs e)
        {
            FirebaseAnalyticsUtils.LogEvent("click_close_on_cancel_subscription_popup", true, false);
            // Setting Gone hides the popup and also takes it out of layout, so it no longer
            // catches taps.
            FindViewById<RelativeLayout>(Resource.Id.stopSubPopup).Visibility = ViewStates.Gone;
        }

        private void OnYesCancelBnClick(object sender, EventArgs e)
        {
            FirebaseAnalyticsUtils.LogEvent("click_yes_on_cancel_subscription_popup", true, false);
            StartActivity(typeof(PremiumCancelActivity));
        }

        private void PopulateCancelPremiumLinearLayout()
        {
            var advantages = PremiumAdvantages.GetAdvantagesOnCancel();
            var linearLayout = FindViewById<LinearLayout>(Resource.Id.companyCardPremiumAdvantagesList);

            foreach (var advantage in advantages)
            {
                // Passing the list with attachToRoot false gives the row layout parameters from
                // the LinearLayout without adding it, because AddView below does the adding. An
                // empty advantages list leaves the container with no rows.
                var itemLayout = LayoutInflater.From(this).Inflate(Resource.Layout.CancelPremiumAdvantagesListItemLayout, linearLayout, false);
                itemLayout.FindViewById<TextView>(Resource.Id.premiumAdvantageText).Text = advantage;
                linearLayout.AddView(itemLayout);
            }
        }
        #endregion
    }
}
