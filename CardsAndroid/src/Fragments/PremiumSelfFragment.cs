/*
 * Runs the premium subscription screen: once its view exists it asks the server for the account's
 * subscriptions and shows either the paid-till date or the buy button. Tapping buy runs
 * PurchaseProccess, which checks login and connection, swaps the button for a progress bar, sends
 * ruble-priced stores to a web purchase activity, and otherwise authorizes, buys through in-app
 * billing with the account id as payload, reports the purchase to the server and re-authorizes to
 * refresh the screen. Click handlers are registered once and attached in OnResume, detached in
 * OnPause. The view fields and _maxValidTill are shared by all these steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using CardsAndroid.Activities;
using CardsAndroid.Helpers;
using CardsAndroid.NativeClasses;
using CardsAndroid.PropertyModels;
using CardsAndroid.Templates;
using CardsPCL;
using CardsPCL.Constants;
using CardsPCL.Extension;
using CardsPCL.Helper;
using CardsPCL.Localization;
using CardsPCL.Models;
using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Serilog;
using Android.Content.PM;
using CardsAndroid.Models;
using Java.Util;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CardsAndroid.Fragments
{
    public class PremiumSelfFragment : BaseFragment
    {
        private Button _popUpBn;
        private Button _getPremiumBn;
        private TextView _popUpHeader;
        private TextView _popUpText;
        private TextView _subTimeInfo;
        private TextView _subInfo;
        private TextView _termsAndPolicies;
        private View _view;
        /// <summary>
        /// Latest ValidTill among paid subscriptions; nothing resets it, so across calls it can
        /// only keep or grow, and null picks the buy elements.
        /// </summary>
        private DateTime? _maxValidTill;
        private ProgressBar _activityIndicator;
        /// <summary>
        /// Collects view and handler pairs in BindHandlers; they are attached in OnResume and
        /// detached in OnPause, so taps only act while the fragment is resumed.
        /// </summary>
        private readonly ViewClickHandlerBuilder _viewClickHandlerBuilder = new ViewClickHandlerBuilder();
        /// <summary>
        /// Preferences.Get returns the default without saving it, so when "Udid" is not stored each
        /// instance gets its own fresh Guid string.
        /// </summary>
        private readonly string _udid = Preferences.Get("Udid", Guid.NewGuid().ToString());

        /// <summary>
        /// Views are found and handlers registered before the connection check; without a
        /// connection the no-connection screen opens and the host activity finishes, yet the
        /// inflated view is still returned because the method must return one.
        /// </summary>
        public override View ProvideFragmentView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.ActivityPremiumSelf, parent, false);
            InitElements();
            BindHandlers();

            if (_httpService.IsConnected)
            {
                return _view;
            }

            ShowDisconnectActivity();
            Activity.Finish();
            return _view;
        }

        /// <summary>
        /// Async void: the authorization is asked for once the views it fills exist, and
        /// exceptions from the await are not caught here.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Built here with the host activity; CallLoginMenu needs it for the login dialog.
            _alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            var authorizeRootObject = await _httpService.AccountAuthorizeAsync(_databaseMethods.GetAccessJwt(), _udid);
            AuthorizeAfterPurchase(authorizeRootObject);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Hides the progress bar when the screen comes back, for example after the web
            // purchase activity, and brings the buy button back unless subscription text is
            // showing.
            _viewClickHandlerBuilder.Bind();
            ResetUiAfterProcess();
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewClickHandlerBuilder.Unbind();
        }

        /// <summary>
        /// PopUpTextInit and GetPremiumBnInit must run before BindHandlers, which registers
        /// _popUpBn, _popUpText and _getPremiumBn; one Typeface is shared by all the pop-up views
        /// and the button.
        /// </summary>
        private void InitElements()
        {
            var tf = Typeface.CreateFromAsset(Activity.Assets, "FiraSansRegular.ttf");
            AdvImageInit();
            PopulateLinearLayout();
            PopUpTextInit(tf);
            GetPremiumBnInit(tf);
            SubTimeInfoInit();
            SubInfoInit();
            TermsAndPoliciesInit();
        }

        private void AdvImageInit()
        {
            var advImageView = _view.FindViewById<ImageView>(Resource.Id.adv_view);
            // Any two-letter language code containing "ru" gets the Russian banner; every other
            // culture gets the English one.
            advImageView.SetImageResource(CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Contains("ru")
                ? Resource.Drawable.qr_card_banner_ru
                : Resource.Drawable.qr_card_banner_en);
        }

        private void PopulateLinearLayout()
        {
            // One PremiumAdvantageItem is inflated per advantage string, in list order; an empty
            // list leaves the container empty.
            List<string> advantagesList = PremiumAdvantages.GetAdvantages();
            LinearLayout premiumIterateComponent = _view.FindViewById<LinearLayout>(Resource.Id.premiumIterateComponent);

            foreach (string item in advantagesList)
            {
                var advantageItem = LayoutInflater.From(Activity).Inflate(Resource.Layout.PremiumAdvantageItem, premiumIterateComponent, false);
                var advantageItemText = advantageItem.FindViewById<TextView>(Resource.Id.premiumAdvantageText);
                advantageItemText.Text = item;
                var comingSoonWordInStringMarker = TranslationHelper.GetString("comingSoon");
                           
                // Contains is an ordinal, case-sensitive match, while IndexOf ignores case. For
                // "Export (coming soon)" with marker "coming soon", start is 8 and end 8 + 11 =
                // 19.
                if (item.Contains(comingSoonWordInStringMarker))
                {                 
                    var fulltText = new SpannableString(item);
                    int start = item.IndexOf(comingSoonWordInStringMarker, StringComparison.OrdinalIgnoreCase);
                    int end = start + comingSoonWordInStringMarker.Length;
                    
                    // A failed colour lookup is only logged; the item still gets the spannable
                    // text, just without the colour.
                    try
                    {
                        var activeTextColor = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(
                            Activity, Resource.Color.chat_details_active_text));
                        // ExclusiveExclusive keeps text inserted at either edge of the marker from
                        // taking the colour.
                        fulltText.SetSpan(new ForegroundColorSpan(activeTextColor), start, end,
                                SpanTypes.ExclusiveExclusive);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Проблема при выставлении цвета текста (скоро)");
                    }

                    advantageItemText.TextFormatted = fulltText;
                }
                
                premiumIterateComponent.AddView(advantageItem);
            }
        }

        private void BindHandlers()
        {
            // The dark background and the pop-up button both close the pop-up, while tapping the
            // pop-up text opens a support letter.
            _viewClickHandlerBuilder
                .Add(_view.FindViewById<RelativeLayout>(Resource.Id.IAPLayoutBackground), OnPopUpCloseClick)
                .Add(_popUpBn, OnPopUpCloseClick)
                .Add(_popUpText, WriteToSupport)
                .Add(_getPremiumBn, OnGetPremiumClick);
        }

        private void PopUpTextInit(Typeface tf)
        {
            _popUpBn = _view.FindViewById<Button>(Resource.Id.layoutIAPButton);
            _popUpHeader = _view.FindViewById<TextView>(Resource.Id.layoutIAPHead);
            _popUpText = _view.FindViewById<TextView>(Resource.Id.layoutIAPText);

            _popUpBn.Text = TranslationHelper.GetString("subscribePopUpBn");
            _popUpHeader.Text = TranslationHelper.GetString("subscribePopUpHeader");
            _popUpText.Text = TranslationHelper.GetString("subscribePopUpText");

            // The plain text set above is replaced at the TextFormatted step by the same text with
            // the support email appended. Only the email's first occurrence is coloured, which is
            // the appended one unless the pop-up text already contains it.
            var popUpText = TranslationHelper.GetString("subscribePopUpText") + TranslationHelper.GetString("supportEmail");
            var email = TranslationHelper.GetString("supportEmail");
            SpannableString fullText = new SpannableString(popUpText);
            fullText.SetSpan(
                new ForegroundColorSpan(Resources.GetColor(Resource.Color.email_support_color)),
                popUpText.IndexOf(email),
                popUpText.IndexOf(email) + email.Length,
                SpanTypes.ExclusiveExclusive
            );
            _popUpText.TextFormatted = fullText;

            _popUpBn.SetTypeface(tf, TypefaceStyle.Normal);
            _popUpHeader.SetTypeface(tf, TypefaceStyle.Normal);
            _popUpText.SetTypeface(tf, TypefaceStyle.Normal);

            var popUpLayout = _view.FindViewById<RelativeLayout>(Resource.Id.IAPLayoutCard);
            ApplyRoundedCorners(popUpLayout);
        }

        private void ApplyRoundedCorners(RelativeLayout PopUpLayout)
        {
            var roundedRectProvider = new Extension.RoundedRectViewOutlineProvider();
            // Converts 12 dp to rounded pixels: at density 2.625, 12 × 2.625 = 31.5, plus 0.5
            // gives 32.
            roundedRectProvider.CurveRadius = (int)((12 * Resources.DisplayMetrics.Density) + .5f);
            PopUpLayout.OutlineProvider = roundedRectProvider;
            // Without ClipToOutline the outline only affects the shadow, and child views would
            // draw past the rounded corners.
            PopUpLayout.ClipToOutline = true;
        }

        private void GetPremiumBnInit(Typeface tf)
        {
            _getPremiumBn = _view.FindViewById<Button>(Resource.Id.premButton);
            _getPremiumBn.Text = TranslationHelper.GetString("tryPremium");
            _getPremiumBn.SetTypeface(tf, TypefaceStyle.Normal);
            // The progress bar is looked up here because it sits in place of this button during a
            // purchase.
            _activityIndicator = _view.FindViewById<ProgressBar>(Resource.Id.progressBar);
        }

        private void SubTimeInfoInit()
        {
            _subTimeInfo = _view.FindViewById<TextView>(Resource.Id.subTimeInfo);
        }

        private void SubInfoInit()
        {
            _subInfo = _view.FindViewById<TextView>(Resource.Id.subInfo);
            _subInfo.Text = TranslationHelper.GetString("testSubscriptionPeriod");
        }

        private void TermsAndPoliciesInit()
        {
            _termsAndPolicies = _view.FindViewById<TextView>(Resource.Id.termsAndPolicies);
            // LinkMovementMethod is needed for the clickable spans in this text to receive taps.
            _termsAndPolicies.MovementMethod = LinkMovementMethod.Instance;
            _termsAndPolicies.Text = TranslationHelper.GetString("termsAndPolicies");
            // Spans are placed on a new SpannableString, which later replaces the plain Text
            // assigned just above.
            SpannableString spannableText = new SpannableString(TranslationHelper.GetString("termsAndPolicies"));

            var termsClickableSpan = new CustomClickableSpan()
            {
                ActionOnClick = OnTermsClick
            };
            termsClickableSpan.UnderlineAndClickableSpan(Activity, spannableText, TranslationHelper.GetString("termsOfService3"));

            var policiesClickableSpan = new CustomClickableSpan()
            {
                ActionOnClick = OnPoliciesClick
            };
            policiesClickableSpan.UnderlineAndClickableSpan(Activity, spannableText, TranslationHelper.GetString("politicsConidential3"));

            _termsAndPolicies.TextFormatted = spannableText;
        }

        private void OnTermsClick()
        {
            _analytics.LogEvent("click_terms_bn_on_premium_self_fragment");
            GeneralActions.OpenLink(Activity, TranslationHelper.GetString("agreementUrl"));
        }

        private void OnPoliciesClick()
        {
            _analytics.LogEvent("click_policies_bn_on_premium_self_fragment");
            GeneralActions.OpenLink(Activity, TranslationHelper.GetString("privacyPolicyUrl"));
        }

        /// <summary>
        /// Hides the whole layoutIAP container, which SendEmail makes visible after a failed
        /// purchase.
        /// </summary>
        private void OnPopUpCloseClick(object sender, EventArgs e)
        {
            _view.FindViewById<RelativeLayout>(Resource.Id.layoutIAP).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Async void event handler: exceptions that PurchaseProccess lets out, such as those
        /// rethrown by HandlePurchaseError, are not caught here.
        /// </summary>
        private async void OnGetPremiumClick(object sender, EventArgs e)
        {
            _logger.Debug("\t Покупаем годовую подписку: Экран {ActivityName}", nameof(PremiumActivity));
            _analytics.LogEvent("click_subscription_button");
            await PurchaseProccess();
        }
        
        private async Task PurchaseProccess()
        {
            // The connection is checked only once a user exists; either failure returns before the
            // UI changes, and a missing user gets the login dialog.
            if (!EnsureUserExists() || !EnsureConnectionExists()) return;
            UpdateUIBeforePurchase();
            InAppBillingService inAppBillingService = new InAppBillingService();
            string subId = "year_with_promo_auto_subscription";

            // The ruble check comes before authorization; on that path this method returns with
            // the progress bar still shown, and OnResume hides it when this fragment resumes.
            if (await CheckIsRussianLocale(inAppBillingService, subId))
            {
                Activity.StartActivity(typeof(PremiumWebPurchaseActivity));
                return;
            }
            
            var accountId = await AuthorizeAndPrepareData();
            // A null account means the several-devices limit, no answer or an empty reply; the
            // buy button comes back.
            if (accountId == null)
            {
                ResetUiAfterProcess();
                return;
            }
            // A cancelled or failed purchase comes back null and skips the server report.
            var purchase = await MakePurchase(subId, accountId.Value, inAppBillingService);

            if (purchase != null)
            {
                await SendDataToServer(purchase, accountId.Value);
            }

            ResetUiAfterProcess();
        }
        
        /// <summary>
        /// Returns true when the store's localized price contains the ruble symbol. If the product
        /// lookup throws, a snackbar is shown and the device language decides instead: any language
        /// containing "ru" returns true.
        /// </summary>
        private async Task<bool> CheckIsRussianLocale(InAppBillingService inAppBillingService, string subId)
        {
            try
            {
                var productDetails = await inAppBillingService.GetProductDetails(subId);
                return productDetails.LocalizedPrice.Contains(Other.UnicodeSymbolRuble,StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Произошла ошибка при проверке локализации");
                SnackbarHelper.CallSnackBar(Activity, _popUpHeader, TranslationHelper.GetString("smthngWentWrong"));
                if (Locale.Default.Language.Contains("ru", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool EnsureUserExists()
        {
            if (!_databaseMethods.UserExists())
            {
                CallLoginMenu();
                return false;
            }
            return true;
        }

        private void CallLoginMenu()
        {
            var message = TranslationHelper.GetString("needToLoginToBuySubs");
            var negative = TranslationHelper.GetString("cancel");
            var positive = TranslationHelper.GetString("login");
            // The negative button gets AlertTemplate.EmptyAction; the positive one runs
            // EnterAction, which opens OnBoardingActivity.
            AlertDialog dialog = AlertTemplate.TwoButtonsAlert(_alertBuilder, message, negative, positive, AlertTemplate.EmptyAction, EnterAction);

            void EnterAction(object o, DialogClickEventArgs args) =>
                Activity.StartActivity(typeof(OnBoardingActivity));

            dialog.Show();
        }

        private bool EnsureConnectionExists()
        {
            return ConnectionHelper.ConnectionCheck(Activity);
        }

        /// <summary>
        /// The opposite of ResetUiAfterProcess: the progress bar replaces the buy button while the
        /// purchase runs.
        /// </summary>
        private void UpdateUIBeforePurchase()
        {
            _activityIndicator.Visibility = ViewStates.Visible;
            _getPremiumBn.Visibility = ViewStates.Gone;
        }
        
        /// <summary>
        /// Returns null when the server answers "unauthorized", does not answer, or the reply
        /// deserializes to null; otherwise the account id from the reply.
        /// </summary>
        private async Task<int?> AuthorizeAndPrepareData()
        {
            // The reply is a raw string and is compared with "unauthorized" before any
            // deserialization is tried.
            var authStatus = await _httpService.AccountAuthorize(_databaseMethods.GetAccessJwt(), _udid);

            if (authStatus == "unauthorized")
            {
                ShowSeveralDevicesRestriction();
                return null;
            }

            var response = authStatus == null ? null : JsonConvert.DeserializeObject<AuthorizeRootObject>(authStatus);
            return response?.AccountID;
        }
        
        private async Task<InAppBillingPurchase> MakePurchase(string productId, int accountId, InAppBillingService inAppBillingService)
        {
            // The account id becomes a string inside AnyJsonObject, for example 42 becomes "42".
            // It is serialized to JSON, and its UTF-8 bytes are Base64-encoded to form the
            // purchase payload.
            var anyJsonObj = new AnyJsonObject<string>(accountId.ToString());
            string jsonObj = JsonConvert.SerializeObject(anyJsonObj);
            var base64JsonObj = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonObj));
            _logger.Debug("Android.OnCreate().MonthButtonClick: Before purchase");

            try
            {
                return await inAppBillingService.PurchaseSubscription(productId, base64JsonObj);
            }
            catch (InAppBillingPurchaseException exception) when (exception.PurchaseError == PurchaseError.UserCancelled)
            {
                // The user closed the store's dialog: no error to report.
                return null;
            }
            catch (Exception exception)
            {
                // A failed purchase returns null, so nothing is sent to the server
                // and the UI is reset by the caller.
                await HandlePurchaseError(exception, jsonObj, productId);
                return null;
            }
        }

        /// <summary>
        /// Only errors from showing the error pop-up are rethrown; the purchase error itself is
        /// logged here and not rethrown.
        /// </summary>
        private async Task HandlePurchaseError(Exception e, string jsonObj, string productId)
        {
            // The unencoded JSON payload and the product id are logged with the error.
            _analytics.LogEvent("error_in_subscription_process");
            _logger.Error(e, "Error on subscription, jsonObj = {jsonObj}, productId = {productId}", jsonObj, productId);
            
            try
            {
                await SendEmail();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on NotificationSend");
                // A rethrown error leaves MakePurchase and PurchaseProccess uncaught, so the final
                // ResetUiAfterProcess in PurchaseProccess does not run for it.
                throw;
            }
        }

        private async Task SendDataToServer(InAppBillingPurchase purchase, int accountId)
        {
            _logger.Debug("Android.OnCreate().MonthButtonClick: Purchase isn't null, sending on server!");
            // The account id is saved to SecureStorage under "accountIdSS" before the server is
            // told about the purchase.
            await SecureStorage.SetAsync("accountIdSS", accountId.ToString());
            Toast.MakeText(Activity, TranslationHelper.GetString("waitServerSync"), ToastLength.Short)
                ?.Show();
            _logger.Debug(
                "\t Начинаем отправку информации о покупке на сервер данные: {ProductID}",
                purchase.ProductId);

            // Sends the access JWT, the constant 3, the product id and the store's purchase token;
            // the status that comes back chooses the next screen.
            var notifyServer = await _httpService.SubscribeiAndroid(
                _databaseMethods.GetAccessJwt(), 3, purchase.ProductId, purchase.PurchaseToken);
            await HandleServerResponse(notifyServer);
        }

        /// <summary>
        /// CanNotPerformAction and SaveInDatabaseError open PremiumWaitActivity. InterfaceDisable
        /// shows an alert and opens the same activity. Success resets the subscription secure
        /// storage, then re-authorizes to refresh the screen. Any other status does nothing here.
        /// </summary>
        private async Task HandleServerResponse(SubscriptionSendStatus notifyServer)
        {
            switch (notifyServer)
            {
                case SubscriptionSendStatus.CanNotPerformAction:
                case SubscriptionSendStatus.SaveInDatabaseError:
                    _logger.Debug(
                        "Android.OnCreate().MonthButtonClick: after SendSubscriptionSucessOnServer: " +
                        notifyServer);
                    Activity.StartActivity(typeof(PremiumWaitActivity));
                    break;
                case SubscriptionSendStatus.InterfaceDisable:
                    UserDialogs.Instance.Alert(TranslationHelper.GetString("secureStorageNotSupported"),
                        TranslationHelper.GetString("error"),
                        TranslationHelper.GetString("ok"));
                    _logger.Warning(TranslationHelper.GetString("secureStorageNotSupported"));
                    Activity.StartActivity(typeof(PremiumWaitActivity));
                    break;
                case SubscriptionSendStatus.Success:
                    _logger.Debug(
                        "Android.OnCreate().MonthButtonClick: after SendSubscriptionSucessOnServer: " +
                        notifyServer);
                    _analytics.LogEvent("successful_premium");
                    await SubscriptionSecurityStorageHelper.ResetSubscriptionSecurityStorage();
                    var authorizeRootObject =
                        await _httpService.AccountAuthorizeAsync(_databaseMethods.GetAccessJwt(), _udid);
                    // The fresh authorization sets _maxValidTill, so ShowSubscriptionTill makes
                    // _subTimeInfo visible and the later ResetUiAfterProcess keeps the buy button
                    // hidden.
                    AuthorizeAfterPurchase(authorizeRootObject);
                    break;
            }
        }

        /// <summary>
        /// The buy button returns only while _subTimeInfo is Gone, so a shown paid-till or
        /// processing text keeps it hidden. The progress bar is hidden in every case.
        /// </summary>
        private void ResetUiAfterProcess()
        {
            _activityIndicator.Visibility = ViewStates.Gone;
            if (_subTimeInfo.Visibility != ViewStates.Gone) return;
            _getPremiumBn.Visibility = ViewStates.Visible;
        }

        private void AuthorizeAfterPurchase(AuthorizeRootObject authorizeObject)
        {
            try
            {
                // Free and card-holder subscriptions are skipped, so they never count as a
                // paid-till date.
                foreach (var subscription in
                         authorizeObject.Subscriptions.Where(subscription => subscription.Id != Other.FreeSubscriptionId && subscription.Id != Other.CardHolderSubscriptionId))
                {
                    // Keeps the later of the stored value and each ValidTill. Starting from null,
                    // the first subscription sets it, and a second replaces it only if its
                    // ValidTill is later.
                    _maxValidTill = _maxValidTill.HasValue
                        ? (_maxValidTill.Value > subscription.ValidTill ? _maxValidTill.Value : subscription.ValidTill)
                        : subscription.ValidTill;
                }

                // The field may still hold a date from an earlier call, so a reply without paid
                // subscriptions can still show the paid-till text.
                if (_maxValidTill != null)
                {
                    ShowSubscriptionTill();
                }
                else
                {
                    ShowBuyElements();
                }

                _activityIndicator.Visibility = ViewStates.Gone;

                // The service gets the full list, including the free and card-holder entries
                // skipped above.
                _subscriptionService.ApplySubscriptions(authorizeObject.Subscriptions);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка при попытке авторизации во время покупки Premium");
            }
        }
        
        private void ShowSubscriptionTill()
        {
            _getPremiumBn.Visibility = ViewStates.Gone;
            _subTimeInfo.Visibility = ViewStates.Visible;
            // A date in year 2100 or later shows the infinite-subscription text; any other date is
            // shown after the paid-till label, using the localized "dateFormat" pattern.
            _subTimeInfo.Text = _maxValidTill == null || _maxValidTill.Value.Year >= 2100
                ? TranslationHelper.GetString("infinitySubscription")
                : $"{TranslationHelper.GetString("yourSubscriptionPaidTill")} {_maxValidTill?.ToString(TranslationHelper.GetString("dateFormat"))}";

            // Corporate accounts get no cancel-subscription text or link.
            if (_subscriptionService.IsCorporate)
            {
                _subInfo.Visibility = ViewStates.Gone;
                return;
            }

            _subInfo.Visibility = ViewStates.Visible;
            _subInfo.Text = TranslationHelper.GetString("testSubscriptionPeriod2");
            // LinkMovementMethod lets the cancel span react to taps.
            _subInfo.MovementMethod = LinkMovementMethod.Instance;
            
            var subInfoText = TranslationHelper.GetString("testSubscriptionPeriod2");
            var cancelSubText = TranslationHelper.GetString("cancelSubscription");
            var fullText = new SpannableString(subInfoText);
            var subInfoTapableSpan = new CustomClickableSpan()
            {
                ActionOnClick = OpenCancelSubscriptionPopUp
            };
            subInfoTapableSpan.UnderlineAndClickableSpan(Activity, fullText, cancelSubText);

            _subInfo.TextFormatted = fullText;
            
        }
        
        private void OpenCancelSubscriptionPopUp()
        {
            _analytics.LogEvent("click_on_cancel_subscription");
            // The stop-subscription pop-up is looked up in the host activity's layout, not in this
            // fragment's view.
            var popUp = Activity.FindViewById<RelativeLayout>(Resource.Id.stopSubPopup);
            popUp.Visibility = ViewStates.Visible;
        }
 
        private void ShowBuyElements()
        {
            // While a purchase is awaiting processing, the button stays hidden behind the
            // processing text, and ResetUiAfterProcess keeps it hidden because _subTimeInfo is
            // visible.
            if (_subscriptionService.IsWaitPremiumPurchase)
            {
                _getPremiumBn.Visibility = ViewStates.Gone;
                _subTimeInfo.Visibility = ViewStates.Visible;
                _subTimeInfo.Text = TranslationHelper.GetString("purchaseIsBeingProcessed");
            }
            else
            {
                _getPremiumBn.Visibility = ViewStates.Visible;
                _subTimeInfo.Visibility = ViewStates.Gone;
            }

            // Plain Text replaces any formatted cancel-link text that ShowSubscriptionTill set
            // earlier.
            _subInfo.Text = TranslationHelper.GetString("testSubscriptionPeriod");
        }

        /// <summary>
        /// Async void tap handler: builds a support letter from the account email and the app's
        /// version name, then sends it with a localized subject.
        /// </summary>
        private async void WriteToSupport(object sender, EventArgs e)
        {
            var accountEmail = _databaseMethods.GetAccountEmail();
            // Flags 0 ask for the basic package info, which is enough to read VersionName.
            PackageInfo packageInfo = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
            var body = SupportLetterBodyCreator.GetBody(accountEmail, packageInfo.VersionName);
            await EmailService.SendEmail(TranslationHelper.GetString("supportSubject"), body, new List<string> { "help@support.example" },null);
        }
 
        
        /// <summary>
        /// Notifies the server about the failed subscription, then shows the error pop-up. A
        /// notification that fails, e.g. without a network, is logged and the pop-up still shows.
        /// </summary>
        private async Task SendEmail()
        {
            var email = _databaseMethods.GetAccountEmail();

            try
            {
                // The Udid is read again here, with its own fresh Guid as the default when nothing
                // is stored.
                await _httpService.AccountActionsNotificationSendAsync(email, Preferences.Get("Udid", Guid.NewGuid().ToString()));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Возникла ошибка при попытке отправить письмо про подписки");
            }

            // layoutIAP is found through the host activity; OnPopUpCloseClick hides it again.
            Activity.FindViewById<RelativeLayout>(Resource.Id.layoutIAP).Visibility = ViewStates.Visible;
           _analytics.LogEvent("show_banner_with_error_on_subscription");
        }

        private void ShowDisconnectActivity()
        {
            // The static ActivityName is set to this activity before NoConnectionActivity starts,
            // and the "need_save_data" extra is false.
            NoConnectionActivity.ActivityName = Activity;
            var intent = new Intent(Activity, typeof(NoConnectionActivity));
            intent.PutExtra("need_save_data", false);
            StartActivity(intent);
        }
    }
}
