/*
 * Shows instructions for cancelling a premium subscription, with clickable spans that open web
 * pages, the Play Store subscriptions page, or a support message. Each Init method pairs a string
 * name for the full text with a list of (span string name, action) pairs. InitTextViewAndSpan
 * translates the full text and each span name and attaches one clickable span per pair to the same
 * spannable text. The back button runs the normal back behaviour.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Helpers;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PremiumCancelActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PremiumCancelActivity);

            InitElements();
        }

        private void InitElements()
        {
            InitHeader();
            InitSiteTextView();
            InitAppStoreView();
            InitGooglePlayView();
            InitSupportView();

            var backBn = FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect);
            // The lambda is never removed; it lives as long as the view it is attached to.
            backBn.Click += (s, e) =>
            {
                OnBackPressed();
            };
        }

        private void InitSiteTextView()
        {
            var elementId = Resource.Id.premiumCancelSite;
            var fullTextName = StringNames.PremiumCancelSite;
            var spanList = new List<(string, Action)>
            {
                (StringNames.PremiumCancelSiteSpan,
                    () => GeneralActions.OpenLink(this, TranslationHelper.GetString(StringNames.PremiumCancelSiteSpan)))
            };

            InitTextViewAndSpan(elementId, fullTextName, spanList);
        }

        private void InitAppStoreView()
        {
            var elementId = Resource.Id.premiumCancelAppStore;
            var fullTextName = StringNames.PremiumCancelAppStore;
            var spanList = new List<(string, Action)>
            {
                (StringNames.PremiumCancelAppStoreSpan,
                    () => GeneralActions.OpenLink(this, TranslationHelper.GetString(StringNames.PremiumCancelAppStoreLink)))
            };

            InitTextViewAndSpan(elementId, fullTextName, spanList);
        }

        private void InitGooglePlayView()
        {
            var span1 = (StringNames.PremiumCancelGooglePlaySpan1, (Action)(OpenGooglePlaySubscriptionsPage));
            // Two spans in one view: span1 opens the Play Store subscriptions page, and span2
            // opens the translated Google Play link in the default handler.
            var span2 = (StringNames.PremiumCancelGooglePlaySpan2, (Action)(() => GeneralActions.OpenLink(this, TranslationHelper.GetString(StringNames.PremiumCancelGooglePlayLink))));
            var elementId = Resource.Id.premiumCancelGooglePlay;
            var fullTextName = StringNames.PremiumCancelGooglePlay;
            var spanList = new List<(string, Action)>
            {
                span1,
                span2
            };

            InitTextViewAndSpan(elementId, fullTextName, spanList);
        }

        private void InitSupportView()
        {
            var elementId = Resource.Id.premiumCancelSupport;
            var fullTextName = StringNames.PremiumCancelSupport;
            var spanList = new List<(string, Action)>
            {
                (StringNames.PremiumCancelSupportSpan, WriteToSupport)
            };

            InitTextViewAndSpan(elementId, fullTextName, spanList);
        }

        private async void WriteToSupport()
        {
            // Passes the stored account email when a user exists and an empty string otherwise.
            await SupportHelper.WriteToSupport(CardsDb.UserExists() ? CardsDb.GetAccountEmail() : "");
        }

        private void OpenGooglePlaySubscriptionsPage()
        {
            try
            {
                // Attempt to open Google Play app directly
                Intent playStoreIntent = new Intent(Intent.ActionView);
                playStoreIntent.SetData(Android.Net.Uri.Parse("https://play.google.com/store/account/subscriptions"));
                // Setting the package limits the intent to the Play Store app; if that app is
                // missing, StartActivity throws ActivityNotFoundException.
                playStoreIntent.SetPackage("com.android.vending");
                StartActivity(playStoreIntent);
            }
            catch (ActivityNotFoundException)
            {
                // Fallback in case the link opens in a web browser
                Intent playStoreWebPageIntent = new Intent(Intent.ActionView);
                // Opens the same URL without a package, so any app that handles the link, usually
                // a browser, can take it.
                playStoreWebPageIntent.SetData(Android.Net.Uri.Parse("https://play.google.com/store/account/subscriptions"));
                StartActivity(playStoreWebPageIntent);
            }
        }

        private void InitTextViewAndSpan(int elementId, string fullTextName, List<(string, Action)> spanList)
        {
            var element = FindViewById<TextView>(elementId);
            // The movement method has to be set, or the clickable spans below never get taps.
            element.MovementMethod = LinkMovementMethod.Instance;
            element.Text = TranslationHelper.GetString(fullTextName);

            // Built from the translated text just assigned, so the span texts are searched in the
            // same string the user sees.
            var spannableString = new SpannableString(element.Text);


            // Spans are added to one spannable in list order; each span looks up its own
            // translated text.
            foreach (var (spanName, spanAction) in spanList)
            {
                var spanText = TranslationHelper.GetString(spanName);

                var clickableSpan = new CustomClickableSpan { ActionOnClick = spanAction };
                clickableSpan.UnderlineAndClickableSpan(this, spannableString, spanText);
            }

            element.TextFormatted = spannableString;
        }

        private void InitHeader()
        {
            // Loads the font from assets and applies it to the header, whose text is translated.
            var tf = Typeface.CreateFromAsset(Assets, "FiraSansRegular.ttf");
            var header = FindViewById<TextView>(Resource.Id.premiumCancelActivityHeaderText);
            header.Text = TranslationHelper.GetString(StringNames.PremiumCancelActivityHeader);
            header.SetTypeface(tf, TypefaceStyle.Normal);
        }
    }
}
