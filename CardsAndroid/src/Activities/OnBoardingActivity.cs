/*
 * Runs the sign-in entry screen: an email field, a terms checkbox with clickable terms and policy
 * links, a web view that plays an animation, and a support button. When Next is tapped,
 * CheckReadyToContinue checks the connection, the email and the terms in turn. TaskWithLoader then
 * shows a progress bar while Enter asks the HTTP service whether the account exists. A new email
 * goes to SignUpActivity, and a known one goes through EnterHelper's verification and then to
 * WaitingEmailConfirmActivity. Each exception from that flow ends as a logged error and a toast.
 * The email and checkbox handlers only change the Next button's background; the real check happens
 * on click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Analytics;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsPCL.Extension;
using CardsPCL.Helper;
using CardsPCL.Localization;
using CardsPCL.Validators;
using CommonServiceLocator;
using Google.Android.Material.TextField;
using JetBrains.Annotations;
using Java.Lang;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Extension;
using SolroBex.Common.HTTP.Interfaces;
using Serilog;
using Xamarin.Essentials;
using Exception = System.Exception;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class OnBoardingActivity : BaseActivity
    {
        private readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();
        private readonly AggregateAnalytics _analytics = new AggregateAnalytics();

        /// <summary>
        /// Sizes the animation container from the screen width on every layout pass and, once only,
        /// narrows the web view when it turns out shorter than that height.
        /// </summary>
        private class WebViewOnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private readonly Activity _context;
            private readonly View _view;
            private readonly WebView _webView;

            /// <summary>
            /// Set after the first pass in which the web view has a height, so the width adjustment
            /// below runs at most once.
            /// </summary>
            private bool _isAdapted;

            public WebViewOnGlobalLayoutListener(Activity context, WebView webView, View view)
            {
                _webView = webView;
                _view = view;
                _context = context;
            }

            public void OnGlobalLayout()
            {
                // The chained assignment writes the container's layout height and keeps the same
                // value in viewHeight. It runs on every layout pass, even after adaptation.
                var viewHeight = _view.LayoutParameters.Height =
                    (int)(_context.Resources.DisplayMetrics.WidthPixels * Sizes.OnboardingAnimationRatio);

                // A web view height of 0 means it has not been measured yet, so the check waits
                // for a later pass instead of dividing by a meaningless height.
                if (_isAdapted || _webView.Height == 0)
                    return;

                _isAdapted = true;

                var needHeight = viewHeight;
                if (_webView.Height >= needHeight)
                    return;

                // Keeps the aspect ratio by scaling width by the height shortfall. For example,
                // with a screen width of 1080, a needed height of 800 and a web view height of
                // 600, the width becomes 1080 * 600 / 800 = 810.
                _webView.LayoutParameters.Width = _context.Resources.DisplayMetrics.WidthPixels * _webView.Height / needHeight;
            }
        }

        private Button _nextBn;
        private CheckBox _checkbox;
        private EditText _emailForm;
        private TextInputLayout _inputLayout;
        private ProgressBar _progressBar;

        public override void OnBackPressed()
        {
            // Closes this activity and every activity below it in the task, so Back leaves the app
            // instead of returning to an earlier screen.
            FinishAffinity();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Onboarding);

            InitElements();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Clears the sign-in cache each time the screen comes back into view. It also
            // re-enables the checkbox, which is locked while a request runs.
            SignInCache.Clean();
            _checkbox.Clickable = true;
        }

        private void InitElements()
        {
            InitNextButton();
            InitWebView();
            InitCheckbox();
            InitConditions();
            InitEditText();
            InitProgressBar();

            var mailToSupport = FindViewById<ImageView>(Resource.Id.mailToSupport);
            mailToSupport.Click += SupportClick;
        }

        private void InitNextButton()
        {
            _nextBn = FindViewById<Button>(Resource.Id.nextBn);
            _nextBn.Text = TranslationHelper.GetString("next");
            _nextBn.Click += NextBnOnClick;
        }

        /// <summary>
        /// Async void because it is an event handler; Enter catches every Exception, so nothing
        /// escapes from the awaited work.
        /// </summary>
        private async void NextBnOnClick(object sender, EventArgs e)
        {
            // The entered email is logged before validation, so failed attempts are recorded too.
            _analytics.LogEvent("click_login_bn", "event_email", _emailForm.Text);

            var (readyToContinue, error) = CheckReadyToContinue();
            if (!readyToContinue)
            {
                var properties = new Dictionary<string, string>
                {
                    { "event_email", _emailForm.Text },
                    { "error_text", error }
                };
                _analytics.LogEvent("unsuccessful_login", properties);
                Toast.MakeText(this, error, ToastLength.Short)?.Show();

                return;
            }


            // Locks the terms checkbox so its state cannot change while the request is under way;
            // TaskWithLoader sets it again and unlocks it at the end.
            _checkbox.Clickable = false;
            await TaskWithLoader(Enter);
        }

        private async Task Enter()
        {
            try
            {
                // A false result means no account exists for the email, so the user is sent to
                // sign up with the email passed along instead of logging in.
                if (!await _httpService.AccountExistsAsync(_emailForm.Text))
                {
                    _analytics.LogEvent("create_new_account");

                    var intent = new Intent(this, typeof(SignUpActivity));
                    intent.PutExtra(ActivityResultExtraNames.LogInEmail, _emailForm.Text);
                    StartActivity(intent);
                    return;
                }

                await TryLogin();
            }
            catch (HttpServiceStatusCodeException exception)
            {
                // Catch blocks run from most specific to most general, and the final Exception
                // block catches whatever the earlier ones do not. EnterHelper receives a callback
                // to show its message as a toast.
                EnterHelper.HandleHttpServiceStatusCodeException(exception, message => { Toast.MakeText(this, message, ToastLength.Short)?.Show(); }, _logger);
            }
            catch (UnhandledServerException exception)
            {
                _logger.Error(exception, exception.Message, new Dictionary<string, string> { { "Email in form", _emailForm?.Text } });
                Toast.MakeText(this, exception.Message, ToastLength.Short)?.Show();
            }
            catch (InvalidDataException exception)
            {
                // InvalidDataException is shown to the user as the "request re-execution time has
                // not yet come" message, not as its own text.
                var message = TranslationHelper.GetString(StringNames.RequestReExecutionTimeHasNotYetCome);
                _logger.Error(exception, message,
                    new Dictionary<string, string> { { "Email in form", _emailForm?.Text } });
                Toast.MakeText(this, message, ToastLength.Short)?.Show();
            }
            catch (Exception exception)
            {
                var message = TranslationHelper.GetString(StringNames.SmthngWentWrong);
                _logger.Error(exception, message,
                    new Dictionary<string, string> { { "Email in form", _emailForm?.Text } });
                Toast.MakeText(this, message, ToastLength.Short)?.Show();
            }
        }

        /// <summary>
        /// Hides Next and shows the progress bar while taskFunc runs. The restore steps run after
        /// the await only if taskFunc completes without throwing, which holds for Enter because it
        /// catches every Exception.
        /// </summary>
        private async Task TaskWithLoader(Func<Task> taskFunc)
        {
            _checkbox.Clickable = false;
            _progressBar.Visibility = ViewStates.Visible;
            _nextBn.Visibility = ViewStates.Gone;

            await taskFunc();

            _progressBar.Visibility = ViewStates.Gone;
            _nextBn.Visibility = ViewStates.Visible;
            _checkbox.Clickable = true;
        }

        private async Task TryLogin()
        {
            _analytics.LogEvent("login_to_existing_account");
            // Preferences.Get returns the default without storing it, so with no saved "Udid" each
            // call passes a fresh GUID.
            await new EnterHelper(CardsDb, _httpService, _subscriptionService).TryVerificate(_emailForm.Text, Preferences.Get("Udid", System.Guid.NewGuid().ToString()), false);
            var intent = new Intent(this, typeof(WaitingEmailConfirmActivity));
            intent.PutExtra(ActivityResultExtraNames.LogInEmail, _emailForm.Text);
            StartActivity(intent);
        }

        /// <summary>
        /// Returns the first failing condition in the order connection, email format, terms
        /// checkbox; an empty error means ready. For example, when offline with an invalid email,
        /// only the connection message is returned.
        /// </summary>
        private (bool isValid, string error) CheckReadyToContinue()
        {
            var error = !_httpService.IsConnected
                ? TranslationHelper.GetString(StringNames.CheckInternetConnection)
                : !EmailValidator.IsValidEmail(_emailForm.Text)
                    ? TranslationHelper.GetString(StringNames.EmailIncorrect)
                    : !_checkbox.Checked
                        ? TranslationHelper.GetString(StringNames.TermsNeeded)
                        : string.Empty;

            return (error.IsNullOrEmpty(), error);
        }

        private void InitWebView()
        {
            var webView = FindViewById<WebView>(Resource.Id.webView);

            var webSettings = webView.Settings;
            // JavaScript is turned on and caching is off so the animation document runs and is
            // loaded fresh each time.
            webSettings.JavaScriptEnabled = true;
            webSettings.CacheMode = CacheModes.NoCache;

            // A plain WebViewClient keeps any navigation inside this web view.
            webView.SetWebViewClient(new WebViewClient());

            LoadAnimation(webView);

            var relativeLayout = FindViewById<RelativeLayout>(Resource.Id.relativeContentLayoutId);

            ResizeView(relativeLayout, webView);
        }

        private void LoadAnimation(WebView webView)
        {
            // Screens whose horizontal dpi is above Sizes.OnBoardingAnimationMinWidth get the Xxh
            // variant of the raw animation resource.
            var isXxh = Resources.DisplayMetrics.Xdpi > Sizes.OnBoardingAnimationMinWidth;
            using (var svgText = isXxh
                       ? Resources.OpenRawResource(Resource.Raw.TestAnimationXxh)
                       : Resources.OpenRawResource(Resource.Raw.TestAnimation))
            using (var reader = new StreamReader(svgText))
            {
                var contentText = reader.ReadToEnd();
                // The base URL points at the assets Images folder, so relative references inside
                // the loaded document resolve there.
                webView.LoadDataWithBaseURL("file:///android_asset/Images/", contentText, "text/html", "UTF-8", "");
            }
        }

        private void ResizeView([NotNull] View view, WebView webView)
        {

            // Checked explicitly because [NotNull] is only an annotation and does not enforce
            // anything at run time.
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // SetInitialScale takes a percentage, so the animation starts at about 95% of the
            // screen width. For example, 1080 pixels with an animation width of 540 gives 95 *
            // 1080 / 540 = 190.
            webView.SetInitialScale((int)(95 * Resources.DisplayMetrics.WidthPixels / Sizes.OnBoardingAnimationWidth));

            var vto = webView.ViewTreeObserver;
            var globalLayoutListener = new WebViewOnGlobalLayoutListener(this, webView, view);
            // The listener stays registered after its one-time adjustment, so the container height
            // is set again on every later layout pass.
            vto.AddOnGlobalLayoutListener(globalLayoutListener);
        }

        private void InitConditions()
        {
            var conditions = FindViewById<TextView>(Resource.Id.termsText);
            // The terms and policy spans are located by their translated texts inside this full
            // sentence, so both must appear in it.
            var spannableString = new SpannableString(TranslationHelper.GetString(StringNames.FullAgreement));

            var termsSpanName = TranslationHelper.GetString("agreementTerms");

            var termsSpan = new CustomClickableSpan { ActionOnClick = OnTermsClick };
            termsSpan.UnderlineAndClickableSpan(this, spannableString, termsSpanName);

            var policySpanName = TranslationHelper.GetString("agreementPolicy");

            var policySpan = new CustomClickableSpan { ActionOnClick = OnPolicyClick };
            policySpan.UnderlineAndClickableSpan(this, spannableString, policySpanName);

            conditions.TextFormatted = spannableString;
            // Without a LinkMovementMethod, clicks on a TextView's clickable spans would not reach
            // them.
            conditions.MovementMethod = new LinkMovementMethod();
        }

        private void OnPolicyClick()
        {
            _analytics.LogEvent("open_policies_on_login");
            GeneralActions.OpenLink(this, TranslationHelper.GetString(StringNames.PrivacyPolicyUrl));
        }

        private void OnTermsClick()
        {
            _analytics.LogEvent("open_terms_on_login");
            GeneralActions.OpenLink(this, TranslationHelper.GetString(StringNames.AgreementUrl));
        }

        private void InitCheckbox()
        {
            _checkbox = FindViewById<CheckBox>(Resource.Id.termsCheckbox);
            _checkbox.CheckedChange += CheckboxOnCheckedChange;
        }

        private void CheckboxOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Only changes the button's look, mirroring EmailEditTextChange; clicks still pass
            // through CheckReadyToContinue, which re-checks the email and the terms.
            SetNextBnClickable(e.IsChecked && EmailValidator.IsValidEmail(_emailForm.Text));
        }

        private protected virtual async void SupportClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("click_write_to_help_from_onboarding");
            // A null email becomes an empty string, and the rest is trimmed before it is passed to
            // the support helper.
            await SupportHelper.WriteToSupport(_emailForm.Text?.Trim() ?? string.Empty);
        }

        private void InitEditText()
        {
            _inputLayout = FindViewById<TextInputLayout>(Resource.Id.emailTextInput);
            _emailForm = FindViewById<EditText>(Resource.Id.emailForm);

            _inputLayout.Hint = TranslationHelper.GetString(StringNames.EnterEmail);

            _emailForm.TextChanged += EmailEditTextChange;
            _emailForm.FocusChange += EmailFormOnFocusChange;
        }

        private void EmailFormOnFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            var editText = (EditText)sender;
            // Trims on both focus gain and focus loss. Assigning Text raises TextChanged, so the
            // button background is recomputed from the trimmed value.
            editText.Text = editText.Text?.Trim();
        }

        private void EmailEditTextChange(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Uses the new text carried by the event rather than reading the field, and trims it
            // before validating, matching the trim applied on focus change.
            if (EmailValidator.IsValidEmail(textChangedEventArgs?.Text?.ToString().Trim()) && _checkbox.Checked)
            {
                SetNextBnClickable(true);
            }
            else
            {
                SetNextBnClickable(false);
            }
        }

        private void SetNextBnClickable(bool isClickable)
        {
            // Only the background drawable changes; the button stays clickable either way.
            _nextBn.SetBackgroundResource(isClickable ? Resource.Drawable.cardButtonLayoutBoarding : Resource.Drawable.cardButtonLayoutBoardingTransparent);
        }

        private void InitProgressBar()
        {
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
        }
    }
}
