/*
 * Shows a BI analytics report inside a WebView. ProvideFragmentView inflates the layout and sets
 * up the header and WebView through InitElements. Once the view exists, OnViewCreated runs
 * LoadUrlAnalytic, which logs an analytics event and checks connectivity. When offline it shows a
 * snackbar; otherwise it loads the URL returned by BIAnalyticsHelper.GetReport. Both view fields
 * are assigned during view creation, which has to finish before loading starts.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CardsAndroid.Constants;
using CardsPCL.Helper;
using CardsPCL.Localization;
using Google.Android.Material.Snackbar;
using SolroBex.Common.HTTP.Interfaces;
using Serilog;
using CommonServiceLocator;
using System;
using System.Threading.Tasks;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace CardsAndroid.Fragments
{
    public class BIAnalyticsReportFragment : BaseFragment
    {
        /// <summary>
        /// Anchor view for the offline snackbar, so it has to be assigned before LoadUrlAnalytic
        /// can hit the offline branch.
        /// </summary>
        private TextView _headerTv;
        private WebView _webView;

        /// <summary>
        /// The report is fetched once the view exists (the offline snackbar needs _headerTv).
        /// Exceptions are caught here because an async void method would otherwise
        /// crash the process.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            try
            {
                await LoadUrlAnalytic();
            }
            catch (Exception e)
            {
                Log.Error(e, "Fail load url analytic");
            }
        }

        public override View ProvideFragmentView(LayoutInflater inflater, ViewGroup parent,   Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_bi_analytics_report, parent, false);

            InitElements(view);

            return view;
        }

        private async Task LoadUrlAnalytic()
        {
            // The event is logged before the connectivity check, so it is recorded even when no
            // report ends up loading.
            _analytics.LogEvent("bi_analytics_button_clicked");
            
            // When offline, the snackbar is shown and nothing is fetched, so the WebView keeps
            // whatever it showed before.
            if (!_httpService.IsConnected)
            {
                CallSnackBar(TranslationHelper.GetString("connectionRequired"));
                return;
            }

            string url = await BIAnalyticsHelper.GetReport();

            _webView.LoadUrl(url);
        }

        private void InitElements(View view)
        {
            HeaderInit(view);
            WebViewInit(view);
        }

        private void WebViewInit(View view)
        {
            _webView = view.FindViewById<WebView>(Resource.Id.bi_analytics_webView);
            
            WebSettings webSettings = _webView.Settings;
            
            // JavaScript and DOM storage are turned on for the report page. Setting a plain
            // WebViewClient keeps link navigation inside this WebView instead of handing it to an
            // external browser.
            webSettings.JavaScriptEnabled = true;
            webSettings.CacheMode = CacheModes.Default;
            webSettings.DomStorageEnabled = true;
            
            _webView.SetWebViewClient(new WebViewClient());
            
            ResizeView(_webView);
        }

        private void ResizeView(WebView webView)
        {
            // The initial scale is a percentage: 100 times the screen width divided by
            // Sizes.ReportAnalyticsWidth. For example, a 1080-pixel screen and a width value of
            // 1200 give 90, and the cast below drops any fraction.
            double scale = (100 * Activity.Resources.DisplayMetrics.WidthPixels / Sizes.ReportAnalyticsWidth);

            webView.SetInitialScale((int)scale);
        }

        private void HeaderInit(View view)
        {
            _headerTv = view.FindViewById<TextView>(Resource.Id.bi_analytics_fragment_header_tv);
            _headerTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
            _headerTv.Text = TranslationHelper.GetString("analytic");
        }

        private void CallSnackBar(string message)
        {
            // Needs _headerTv from HeaderInit as its anchor, so it works only after the view has
            // been created.
            var snackbar = Snackbar.Make(_headerTv, message, Snackbar.LengthShort);
            snackbar.View.SetBackgroundColor(Color.ParseColor(GetString(Resource.Color.colorPrimary)));
            snackbar.Show();
        }
    }
}
