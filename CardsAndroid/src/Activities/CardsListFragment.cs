/*
 * Runs the main cards screen: a horizontal RecyclerView of the account's cards with their QR
 * codes, a grid of actions for the card in view, a full-screen QR overlay, a rate-me panel and a
 * banner. On resume it first shows cards from the local database and offline cache files. It then
 * authorizes the device, applies subscriptions and asks the server for the card list with an ETag.
 * A changed list is parsed, turned into QR bitmaps, written to the database and the offline cache,
 * and shown again from that cache. A 50 ms timer keeps the header, CurrentPosition and the current
 * card model in step with the first fully visible item, while flip states live in the static
 * CardStatusList between OnStart and OnPause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Adapters;
using CardsAndroid.Constants;
using CardsAndroid.Fragments;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.PropertyModels;
using CardsAndroid.Templates;
using CardsPCL.Constants;
using CardsPCL.Database.Tables;
using CardsPCL.Extension;
using CardsPCL.Helper;
using CardsPCL.Localization;
using CardsPCL.Models;
using Firebase.Crashlytics;
using Java.IO;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Extension;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Serilog.Context;
using Xamarin.Essentials;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Rendering;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;
using Preferences = Xamarin.Essentials.Preferences;
using Timer = System.Timers.Timer;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Uses members it does not declare (_databaseMethods, _httpService, _subscriptionService,
    /// _analytics, _logger, _alertBuilder), so they come from BaseFragment or its bases.
    /// </summary>
    public class CardsListFragment : BaseFragment
    {
        #region Properties

        /// <summary>
        /// Card names in adapter order, so CardNames[i] is the header for item i. EditCardBnOnClick
        /// sends the list as JSON. DoOnResumeStuff sets it to null until InitializeCards refills
        /// it, and UpdateHeader then keeps the previous header.
        /// </summary>
        public List<string> CardNames = new List<string>();

        /// <summary>
        /// Static flag read by ShowCachedQRs together with JustCreatedCardName; DeserializeCards
        /// clears it whenever a fresh server list is parsed.
        /// </summary>
        public static bool ShowWeHaveNotDownloadedCard;
        /// <summary>
        /// Name of the card in view, set by UpdateHeader. SaveQrToGallery builds the file name from
        /// it, and ClearCurrentCardNameAndPos empties it.
        /// </summary>
        public static string CurrentCardNameHeader { get; set; }
        /// <summary>
        /// Static request for a full reload. When true, OnResume shows the loading view at once and
        /// FirstCheck marks a redownload. ShowCachedQRs and DoOnResumeStuffBackground clear it, and
        /// the first launch of a new build sets it.
        /// </summary>
        public static bool IsNeedRedraw;

        /// <summary>
        /// Holds the view and handler pairs registered once in InitializeBns; OnResume calls Bind
        /// and OnPause calls Unbind.
        /// </summary>
        private readonly ViewClickHandlerBuilder _viewHandlerBuilder = new ViewClickHandlerBuilder();

        /// <summary>
        /// Adapter index of the card in view, written by UpdateHeader. OpenDemoView and sharing use
        /// it to pick the card. It is reset to 0 by DoOnResumeStuff and ClearCurrentCardNameAndPos.
        /// </summary>
        public static int CurrentPosition;

        private RelativeLayout _plusRl;
        private RelativeLayout _demonstrationRl;
        private RelativeLayout _closeRl;
        private RelativeLayout _demoQrRl;
        private ImageView _demoQrIv;
        private ImageView _demoCompanyLogoIv;
        private GridLayout _bnsGrid;
        private LinearLayout _mainLl;
        private LinearLayout _loadingLl;
        private LinearLayout _emptyLl;

        /// <summary>
        /// Static, and reassigned each time InitElements runs, so it refers to the header view of
        /// the most recently inflated instance; snackbars use it as their anchor.
        /// </summary>
        private static TextView _headerTv;
        /// <summary>
        /// Static, reassigned in every OnCreate; used as the context for snackbars.
        /// </summary>
        private static Activity _context;
        private RecyclerView _recyclerView;
        /// <summary>
        /// Card in view as set by UpdateHeader. The action handlers treat an Id above zero as a
        /// valid card and show the incorrect-data alert otherwise, including while it is still
        /// null.
        /// </summary>
        private QrModelAndroid _currentQrModel;
        private Timer _checkHeaderValueTimer;
        private TextView _shareQrTv;
        /// <summary>
        /// Server order with the primary card moved to the end.
        /// </summary>
        private List<QrModelAndroid> _deserializedCardsList;
        /// <summary>
        /// Reverse of _deserializedCardsList, so the primary card comes first in the adapter, the
        /// database and the cache.
        /// </summary>
        private List<QrModelAndroid> _reverseList;
        private int _cardsCount;
        private Button _saveQrBn;
        private QrAdapter _qrAdapter;
        private Typeface _tf;
        /// <summary>
        /// First fully visible item from UpdateHeader; InitializeCards uses it to keep the header
        /// on the same position after a reload.
        /// </summary>
        private int _index;
        private TextView _mainTextTv;
        private ProgressBar _activityIndicator;
        private RecyclerView.LayoutManager _layoutManager;
        private string _udid;
        /// <summary>
        /// Set by FirstCheck when a full reload is needed, so that a not-modified reply still leads
        /// to DoOnResumeStuff. Cleared once a server list has been deserialized.
        /// </summary>
        private bool _isNeedRedownload = false;
        private RelativeLayout _rateMeRl;
        private RelativeLayout _closeRateRl;
        private TextView _rateMeHeader;
        private TextView _rateMeText;
        private Button _likeButton;
        private Button _dislikeButton;
        private Button _sendDislikeCommentButton;
        private EditText _dislikeText;

        private RelativeLayout _advRl;
        /// <summary>
        /// Action buttons and labels. FindBns fills them in InitElements before InitializeBns
        /// registers their handlers.
        /// </summary>
        private readonly QrActivityBns _navigationBns = new QrActivityBns();

        /// <summary>
        /// One entry per card id with its flipped state. OnStart copies it from the database,
        /// SyncCardsStatuses rebuilds it to match the adapter, and OnPause writes it back.
        /// </summary>
        public static List<CardStatusModel> CardStatusList { get; set; }

        public static string JustCreatedCardName { get; set; }

        /// <summary>
        /// Groups the six action buttons of the grid with their labels; FindBns must run on the
        /// inflated layout before any property is read.
        /// </summary>
        private class QrActivityBns
        {
            public LinearLayout QrCodeBn { get; set; }
            public LinearLayout ShareCardBn { get; set; }
            public LinearLayout EditCardBn { get; set; }
            public LinearLayout ShowCardBn { get; set; }
            public LinearLayout BindStickerBn { get; set; }
            public LinearLayout ShopBn { get; set; }
            public TextView QrCodeTxt { get; set; }
            public TextView ShareCardTxt { get; set; }
            public TextView EditCardTxt { get; set; }
            public TextView ShowCardTxt { get; set; }
            public TextView BindStickerTxt { get; set; }
            public TextView ShopTxt { get; set; }

            public void FindBns(View view)
            {
                QrCodeBn = view.FindViewById<LinearLayout>(Resource.Id.show_qr_ll);
                ShareCardBn = view.FindViewById<LinearLayout>(Resource.Id.share_card_ll);
                EditCardBn = view.FindViewById<LinearLayout>(Resource.Id.edit_card_ll);
                ShowCardBn = view.FindViewById<LinearLayout>(Resource.Id.show_card_ll);
                BindStickerBn = view.FindViewById<LinearLayout>(Resource.Id.bind_sticker_ll);
                ShopBn = view.FindViewById<LinearLayout>(Resource.Id.shop_ll);
                QrCodeTxt = view.FindViewById<TextView>(Resource.Id.show_qr_tv);
                ShareCardTxt = view.FindViewById<TextView>(Resource.Id.share_card_tv);
                EditCardTxt = view.FindViewById<TextView>(Resource.Id.edit_card_tv);
                ShowCardTxt = view.FindViewById<TextView>(Resource.Id.show_card_tv);
                BindStickerTxt = view.FindViewById<TextView>(Resource.Id.bind_sticker_tv);
                ShopTxt = view.FindViewById<TextView>(Resource.Id.shop_tv);
            }
        }

        readonly DragDetector _dragDetector = new DragDetector();
        readonly NativeMethods _nativeMethods = new NativeMethods();

        #endregion


        #region Methods

        /// <summary>
        /// Inflates the layout and wires it in a fixed order: InitElements finds the views,
        /// InitializeBns registers handlers on those views, and SetTextFields sets localized labels
        /// on them.
        /// </summary>
        public override View ProvideFragmentView(LayoutInflater inflater,
            ViewGroup parent,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.QrLayout, parent, false);
            InitElements(view);
            InitializeBns();
            SetTextFields(view);
            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reads the stored device id. If none is stored, a new GUID serves this instance; this
            // call does not write it back.
            _udid = Preferences.Get("Udid", Guid.NewGuid().ToString());
            _alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            _context = Activity;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Copies the stored flip states into new CardStatusModel objects, one per stored row.
            var cardStatuses = _databaseMethods.GetCardStatusList();
            CardStatusList = new List<CardStatusModel>(cardStatuses.Count);
            foreach (var csl in cardStatuses)
            {
                CardStatusList.Add(new CardStatusModel
                {
                    CardId = csl.CardId,
                    IsFlipped = csl.IsFlipped
                });
            }

            // InitAdapter creates the adapter only on the first start and reuses it afterwards.
            // CheckHeaderValue starts the header timer that OnPause stops.
            InitAdapter();
            _recyclerView.SetAdapter(_qrAdapter);
            CheckHeaderValue();
        }

        public override async void OnResume()
        {
            // A new build forces a full reload, so cards are rebuilt and cached again.
            if (VersionTracking.IsFirstLaunchForCurrentBuild)
                IsNeedRedraw = true;

            // Posted before base.OnResume, so the loading message replaces the old cards while the
            // reload runs.
            if (IsNeedRedraw)
                Activity.RunOnUiThread(() => SetLoadingView(TranslationHelper.GetString("dataAcquisition")));

            base.OnResume();

            _viewHandlerBuilder.Bind();
            // Any open QR overlay is closed on resume, which also resets the screen brightness.
            CloseDemoView();

            _bnsGrid.Visibility = ViewStates.Visible;

            // The adapter list is emptied on each resume; FirstCheck refills it from the cache or
            // the server.
            _qrAdapter.QrsList?.Clear();
            _qrAdapter.NotifyDataSetChanged();

            _tf = Typeface.CreateFromAsset(Activity.Assets, "FiraSansRegular.ttf");

            // The rate-me panel appears once at least 5 launches are counted and it has not yet
            // been closed. For example, CountOfLaunches 5 with RateMeShown false shows it, and 4
            // does not.
            if (Preferences.Get("CountOfLaunches", 0) >= 5 && !Preferences.Get("RateMeShown", false))
                ShowRateMe();

            // OnResume is async void, so this await hands control back to Android;
            // AfterGetPermission catches every error from the load path.
            await AfterGetPermission();
        }

        public override void OnPause()
        {
            base.OnPause();
            // The header timer is stopped so no UI updates are posted while paused; OnStart starts
            // it again.
            _viewHandlerBuilder.Unbind();
            _checkHeaderValueTimer?.Stop();

            // Null only if OnStart never ran. Otherwise the whole status table is replaced by the
            // in-memory list.
            if (CardStatusList == null)
                return;

            _databaseMethods.CleanCardStatus();
            foreach (var csl in CardStatusList)
                _databaseMethods.InsertCardStatus(csl.CardId, csl.IsFlipped);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _checkHeaderValueTimer?.Dispose();
        }

        /// <summary>
        /// Shows the full-screen QR of the card at CurrentPosition at full brightness. The QR
        /// bitmap falls back to the cached JPEG named by card id. A card without a logo gets the
        /// placeholder background and a null logo bitmap. The main layout and grid stop taking
        /// clicks, and a tap on the overlay or its close area calls CloseDemoView.
        /// </summary>
        public void OpenDemoView()
        {
            // Cleared first, so the placeholder of a previously shown card does not stay behind a
            // real logo.
            _demoCompanyLogoIv.Background = null;

            if (_qrAdapter.QrsList[CurrentPosition].LogoImage == null)
            {
                _demoCompanyLogoIv.SetBackgroundResource(Resource.Drawable.bg_no_company_logo_qr);
            }

            _demoQrIv.SetImageBitmap(_qrAdapter.QrsList[CurrentPosition].QrImage ?? BitmapFactory.DecodeFile($"{NativeMethods.BasePath + AndroidDirectories.AppOfflineQrCache}/{_qrAdapter.QrsList[CurrentPosition].Id}.jpeg"));
            _demoCompanyLogoIv.SetImageBitmap(_qrAdapter.QrsList[CurrentPosition].LogoImage?.Bitmap);

            _demonstrationRl.Visibility = ViewStates.Visible;
            _loadingLl.Visibility = ViewStates.Gone;
            _plusRl.Visibility = ViewStates.Gone;
            _mainLl.Clickable = false;
            _demonstrationRl.Clickable = true;
            _demoQrIv.Clickable = true;
            _bnsGrid.Visibility = ViewStates.Gone;

            BrightnessHelper.SetBrightness(Activity, 1.0f);
        }

        /// <summary>
        /// Undoes the view and click changes of OpenDemoView and sets brightness to -1.0f, the
        /// value paired with its 1.0f. OnResume calls it every time.
        /// </summary>
        public void CloseDemoView()
        {
            _mainLl.Clickable = true;
            _demonstrationRl.Clickable = false;
            _demoQrIv.Clickable = false;
            _demonstrationRl.Visibility = ViewStates.Gone;
            _loadingLl.Visibility = ViewStates.Gone;
            _plusRl.Visibility = ViewStates.Visible;
            _bnsGrid.Visibility = ViewStates.Visible;
            BrightnessHelper.SetBrightness(Activity, -1.0f);
        }

        /// <summary>
        /// Hides the loading view, plus button and grid, and blocks clicks on the main layout while
        /// the panel is shown.
        /// </summary>
        public void ShowRateMe()
        {
            _rateMeRl.Visibility = ViewStates.Visible;
            _loadingLl.Visibility = ViewStates.Gone;
            _plusRl.Visibility = ViewStates.Gone;
            _bnsGrid.Visibility = ViewStates.Gone;
            _mainLl.Clickable = false;
            _rateMeRl.Clickable = true;
        }

        /// <summary>
        /// Reached from the close area and after a like. Storing RateMeShown stops OnResume from
        /// offering the panel again.
        /// </summary>
        public void CloseRateMe()
        {
            _mainLl.Clickable = true;
            _rateMeRl.Clickable = false;

            _rateMeRl.Visibility = ViewStates.Gone;
            _loadingLl.Visibility = ViewStates.Gone;
            _plusRl.Visibility = ViewStates.Visible;
            _bnsGrid.Visibility = ViewStates.Visible;

            Preferences.Set("RateMeShown", true);
        }

        /// <summary>
        /// Rebuilds flip states to match the adapter. Each shown card keeps its stored IsFlipped or
        /// starts unflipped, and statuses of cards no longer shown are dropped. For example, stored
        /// {1: true, 7: false} with adapter ids [1, 3] gives {1: true, 3: false}. The table is
        /// cleaned before the empty check, so an empty adapter leaves both the list and the table
        /// empty.
        /// </summary>
        public void SyncCardsStatuses()
        {
            // Read before CleanCardStatus, because the old values are needed to carry the flips
            // over.
            var cardStatuses = _databaseMethods.GetCardStatusList();
            CardStatusList = new List<CardStatusModel>();
            _databaseMethods.CleanCardStatus();

            if (_qrAdapter.QrsList.IsNullOrEmpty())
                return;

            foreach (var cardListModel in _qrAdapter.QrsList)
            {
                var status = cardStatuses.Find(csl => csl.CardId == cardListModel.Id);

                CardStatusList.Add(status == null ? new CardStatusModel
                {
                    CardId = cardListModel.Id,
                    IsFlipped = false
                } : new CardStatusModel
                {
                    CardId = cardListModel.Id,
                    IsFlipped = status.IsFlipped
                });
            }

            foreach (var csl in CardStatusList)
            {
                _databaseMethods.InsertCardStatus(csl.CardId, csl.IsFlipped);
            }
        }

        /// <summary>
        /// Resets the header state before the card-creation screen opens; a scroll failure is only
        /// logged.
        /// </summary>
        public void ClearCurrentCardNameAndPos()
        {
            CurrentCardNameHeader = string.Empty;
            CurrentPosition = 0;
            try
            {
                // Brings the list back to the first card, matching CurrentPosition 0.
                _recyclerView.ScrollToPosition(0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ScrollToPosition error");
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Wraps FirstCheck, so any error in the load path, network calls included, ends in a log
        /// entry and a generic snackbar.
        /// </summary>
        private async Task AfterGetPermission()
        {
            try
            {
                await FirstCheck();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "FirstCheck error");
                var noOnline = TranslationHelper.GetString("smthngWentWrong");
                SnackbarHelper.CallSnackBar(_context, _headerTv, noOnline);
            }
        }

        private void InitializeBns()
        {
            // Tapping the overlay itself, its close area or the rate-me close area hides the
            // panel. The delegates adapt methods without event arguments to the click handler
            // signature.
            _viewHandlerBuilder
                .Add(_navigationBns.QrCodeBn, QrCodeBnOnClick)
                .Add(_navigationBns.ShareCardBn, ShareCardBnOnClick)
                .Add(_navigationBns.ShowCardBn, ShowCardBnOnClick)
                .Add(_navigationBns.EditCardBn, EditCardBnOnClick)
                .Add(_navigationBns.BindStickerBn, BindStickerBnOnClick)
                .Add(_navigationBns.ShopBn, delegate { ShopBnOnClick(); })
                .Add(_plusRl, PlusBnOnClick)
                .Add(_demonstrationRl, delegate { CloseDemoView(); })
                .Add(_closeRl, delegate { CloseDemoView(); })
                .Add(_closeRateRl, delegate { CloseRateMe(); })
                .Add(_likeButton, OnLikeBnClick)
                .Add(_dislikeButton, OnDislikeBnClick)
                .Add(_sendDislikeCommentButton, OnDislikeSendBnClick)
                .Add(_saveQrBn, delegate { SaveQrToGallery(); });
        }

        /// <summary>
        /// Decides whether a new card may be created. Online with cards remaining, creation opens
        /// unless corporate data is prohibited and the free card already exists. Otherwise
        /// non-premium users see the premium screen. Premium users get the prohibition toast when
        /// corporate data is prohibited and the limit toast otherwise. For example, CardsRemaining
        /// 0 and not premium opens PremiumSplashActivity. Offline, only the connection toast is
        /// shown.
        /// </summary>
        private void PlusBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("create_business_card_from_main_page", true);
            if (_httpService.IsConnected)
            {
                if (_subscriptionService.CardsRemaining > 0)
                {
                    // With a card remaining, creation is refused only when corporate data is
                    // prohibited and the free card exists; that case falls through to the checks
                    // below.
                    if (!_subscriptionService.Features.IsProhibitionCorporateCardData || !_subscriptionService.IsFreeCardCreated)
                    {
                        Activity.StartActivity(typeof(CreatingCardActivity));
                        return;
                    }
                }
                if (!_subscriptionService.IsPremium)
                {
                    Activity.StartActivity(typeof(PremiumSplashActivity));
                    return;
                }
                if (_subscriptionService.Features.IsProhibitionCorporateCardData)
                {
                    Toast.MakeText(Activity, TranslationHelper.GetString("isProhibitionCreate"), ToastLength.Short)?.Show();
                    return;
                }
                Toast.MakeText(Activity, TranslationHelper.GetString("cardsLimitHasBeenReached"), ToastLength.Short)?.Show();
            }
            else
            {
                Toast.MakeText(Activity, TranslationHelper.GetString("connectionRequired"), ToastLength.Short)?.Show();
            }
        }

        /// <summary>
        /// Chooses between the cached display and a reload. With cached cards and no pending
        /// redownload it shows them at once and applies the cached subscriptions. It then marks a
        /// redownload when the database has no cards, any cached QR, logo or photo count differs
        /// from the card count, or a redraw was asked. For example, 3 cards with 3 QRs, 3 logos and
        /// 2 photos sets the flag. When online it always goes on to the server sync.
        /// </summary>
        private async Task FirstCheck()
        {
            var cardscountFromDb = _databaseMethods.GetCard();

            var countCachedPhotos = _nativeMethods.GetCountCachedPhotos();
            var countCachedQrs = _nativeMethods.GetCountCachedQrs();
            var countCachedLogos = _nativeMethods.GetCountCachedLogos();

            if (!_isNeedRedownload && cardscountFromDb.Count > 0)
            {
                await ShowCachedQRs();
                InitCachedPremiumState();
            }
            else
            {
                // Without stored cards there is nothing to show offline, so the method stops when
                // there is no connection.
                if (!ConnectionHelper.ConnectionCheck(Activity))
                    return;
            }

            if (cardscountFromDb.Count == 0
                || new[] { countCachedQrs, countCachedLogos, countCachedPhotos }.Any(x => x != cardscountFromDb.Count)
                || IsNeedRedraw)
            {
                _isNeedRedownload = true;
                SetLoadingView(TranslationHelper.GetString("dataAcquisition"));
            }

            // Offline, the cached display stays as it is.
            if (!_httpService.IsConnected)
                return;

            await DoOnResumeStuffBackground();
        }

        private void ShowAdv()
        {
            _advRl.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The banner shows only for non-premium users who have not closed it; OnCloseAdvClick
        /// stores the closed flag.
        /// </summary>
        private void ShowAdvIfNotPremium()
        {
            var advIsClosed = Preferences.Get("AdvIsClosed", false);
            if (!_subscriptionService.IsPremium && !advIsClosed)
                ShowAdv();
        }

        /// <summary>
        /// Shows cards from the local database and the offline cache files. When no card is stored,
        /// the header state is reset and the card screen opens. Otherwise the header gets the first
        /// name and the adapter gets the cached cards. The view pool and item cache are sized to
        /// the card count, flip states are synced, the header timer is started, and IsNeedRedraw is
        /// cleared.
        /// </summary>
        private async Task ShowCachedQRs()
        {
            CardNames = _databaseMethods.GetCard();
            _cardsCount = CardNames.Count();
            if (_cardsCount == 0)
            {
                ClearCurrentCardNameAndPos();
                var intent = new Intent(Activity, typeof(MyCardActivity));
                StartActivity(intent);
                return;
            }

            // The first name matches the first adapter item, the primary card after
            // DeserializeCards reversed the list.
            _headerTv.Text = CardNames[0];

            // A card that was just created but is not downloaded yet is put at the end of the names
            // list, after the cached cards the adapter shows, so each shown card keeps its own name
            // in the header while the new name still counts as taken until the next sync.
            if (ShowWeHaveNotDownloadedCard && !string.IsNullOrEmpty(JustCreatedCardName))
            {
                CardNames.Add(JustCreatedCardName);
                _cardsCount++;
            }

            // The view switch and status sync are posted to the UI thread, because the method may
            // go on after this await.
            _qrAdapter.QrsList = await _nativeMethods.GetCachedCards();
            _qrAdapter.NotifyDataSetChanged();

            Activity.RunOnUiThread(SetMainView);
            Activity.RunOnUiThread(SyncCardsStatuses);

            // View type 0 is the adapter's view type as used here. For example, 4 cached cards
            // allow 4 recycled views and 4 cached item views.
            _recyclerView?.GetRecycledViewPool().SetMaxRecycledViews(0, _qrAdapter.QrsList.Count);
            _recyclerView?.SetItemViewCacheSize(_qrAdapter.QrsList.Count);

            CheckHeaderValue();

            IsNeedRedraw = false;
        }

        /// <summary>
        /// Server sync. The device is authorized with the stored JWT, and a 401 shows the
        /// several-devices restriction and stops. Subscriptions, account email, analytics, log and
        /// crash-report user ids are refreshed next, and any failure there is only logged. The card
        /// list is then requested with the stored ETag. A not-modified reply triggers a full reload
        /// when _isNeedRedownload is set, or else only rereads the names. An empty or no-content
        /// reply clears the cache and opens card creation, and any other body is deserialized.
        /// </summary>
        private async Task DoOnResumeStuffBackground()
        {
            // Cleared before the network calls, so no list from an earlier sync is reused.
            _reverseList = null;
            _deserializedCardsList = null;
            _cardsCount = 0;
            IsNeedRedraw = false;
            AuthorizeRootObject cardsRemainingContent = null;
            try
            {
                cardsRemainingContent =
                    await _httpService.AccountAuthorizeAsync(_databaseMethods.GetAccessJwt(), _udid);
            }
            catch (HttpServiceStatusCodeException ex)
            {
                _logger.Error(ex, "Ошибка по статусу при авторизации");
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Activity.RunOnUiThread(ShowSeveralDevicesRestriction);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Неизвестная ошибка при авторизации");
            }
            try
            {
                // Features and counts are reset before InitPremiumState applies the subscriptions,
                // so only those in this reply count.
                _subscriptionService.ResetFeatures();
                _subscriptionService.ResetCardsRemaining();
                _databaseMethods.InsertAccountEmail(cardsRemainingContent.Email);
                var analyticsInitData = new Dictionary<string, string>
                {
                    { "account_id", cardsRemainingContent.AccountID.ToString() },
                    { "email", cardsRemainingContent.Email },
                    { "subscription_id", cardsRemainingContent.Subscriptions.Max(x => x.Id).ToString() },
                    { "udid", _udid }
                };
                Preferences.Set(PreferencesNames.UserId, cardsRemainingContent.AccountID.ToString());
                Preferences.Set("SubscriptionId", cardsRemainingContent.Subscriptions.Max(x => x.Id));

                _analytics.SetUserProperties(analyticsInitData, true, true);
                InitPremiumState(cardsRemainingContent);

                // Later Serilog entries in this logical context carry the account id as UserId.
                LogContext.PushProperty("UserId", cardsRemainingContent.AccountID.ToString());

                FirebaseCrashlytics.Instance.SetUserId(cardsRemainingContent.AccountID.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка получения подписок");
            }


            // The stored ETag lets the server answer not-modified; CacheCards stores the new ETag
            // once the cache is rebuilt.
            var currentEtag = _databaseMethods.GetEtag();
            var resCardsList = await _httpService.CardsList2GetEtag(_databaseMethods.GetAccessJwt(), _udid, currentEtag);

            if (resCardsList == StatusCodes.NotModifiedStatusCode)
            {
                if (_isNeedRedownload)
                {
                    // The full reload asks again without an ETag, so the whole list is sent even
                    // though the server reported no change.
                    Activity.RunOnUiThread(async () =>
                    {
                        await DoOnResumeStuff();
                    });
                }
                else
                {
                    CardNames = _databaseMethods.GetCard();
                }

                return;
            }

            // An empty body or no-content reply means the account has no cards; the login flag is
            // set and the offline cache removed before the card screen opens.
            if (resCardsList == "" || resCardsList == StatusCodes.NoContentStatusCode)
            {
                MyCardActivity.IsLogin = true;
                var intent = new Intent(Activity, typeof(MyCardActivity));
                await _nativeMethods.RemoveOfflineCache();
                StartActivity(intent);
                return;
            }

            if (!String.IsNullOrEmpty(resCardsList))
            {
                SetLoadingView(TranslationHelper.GetString("dataAcquisition"));
                await DeserializeCards(resCardsList);
                // Cleared only after DeserializeCards returns.
                _isNeedRedownload = false;
            }
        }

        /// <summary>
        /// Full reload that ignores the stored ETag. State is reset first, so CardNames stays null
        /// until InitializeCards fills it. A 401 shows the restriction and sets the login flag, and
        /// an empty or no-content reply clears the cache and opens card creation.
        /// </summary>
        private async Task DoOnResumeStuff()
        {
            SetLoadingView(TranslationHelper.GetString("dataAcquisition"));
            CurrentPosition = 0;

            CardNames = null;
            _reverseList = null;
            _deserializedCardsList = null;
            _cardsCount = 0;

            var resCardsList = await _httpService.CardsList2GetEtag(_databaseMethods.GetAccessJwt(), _udid, null);

            if (resCardsList == StatusCodes.statusCode401)
            {
                ShowSeveralDevicesRestriction();
                MyCardActivity.IsLogin = true;
                return;
            }
            if (resCardsList == "" || resCardsList == StatusCodes.statusCode204)
            {
                MyCardActivity.IsLogin = true;
                var intent = new Intent(Activity, typeof(MyCardActivity));
                await _nativeMethods.RemoveOfflineCache();
                StartActivity(intent);
                return;
            }
            if (!String.IsNullOrEmpty(resCardsList))
            {
                await DeserializeCards(resCardsList);
                _isNeedRedownload = false;
            }
        }

        /// <summary>
        /// Parses the server list, moves the primary card to the end and reverses it, so the
        /// primary card is first and the rest follow in reverse server order. For example, server
        /// [A, P, B] with P primary becomes [A, B, P], then [P, B, A]. A parse failure shows a
        /// snackbar and keeps the current display. An empty list opens card creation. The adapter
        /// is then reattached, and an indicator is added on larger displays.
        /// </summary>
        private async Task DeserializeCards(string resCardsList)
        {
            ShowWeHaveNotDownloadedCard = false;
            try
            {
                _deserializedCardsList = JsonConvert.DeserializeObject<List<QrModelAndroid>>(resCardsList);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка при десериализации визиток");
                SnackbarHelper.CallSnackBar(_context, _headerTv, TranslationHelper.GetString("smthngWentWrong"));
                return;
            }

            try
            {
                // With no primary card FindIndex returns -1, the indexing throws, and the order
                // stays as sent; the error is logged.
                var primaryIndex = _deserializedCardsList.FindIndex(x => x.IsPrimary);
                var primaryCard = _deserializedCardsList[primaryIndex];
                _deserializedCardsList.RemoveAt(primaryIndex);
                _deserializedCardsList.Add(primaryCard);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Placing primary card to the end of the list (the list will be reversed) error");
            }

            // Shows the loading view when the list size differs from the number of cached QR
            // files.
            if (_deserializedCardsList.Count != _nativeMethods.GetCountCachedQrs())
            {
                SetLoadingView(TranslationHelper.GetString("dataAcquisition"));
            }

            try
            {
                _reverseList = _deserializedCardsList.AsEnumerable().Reverse().ToList();
                // The sync time is stored before the cards are built.
                _databaseMethods.InsertLastCloudSync(DateTime.Now);
                if (_reverseList.Count > 0)
                    await InitializeCards();
                else
                {
                    ClearCurrentCardNameAndPos();
                    var intent = new Intent(Activity, typeof(MyCardActivity));
                    await _nativeMethods.RemoveOfflineCache();
                    StartActivity(intent);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка десериализации аутентификации");
            }

            try
            {
                _recyclerView.SetAdapter(_qrAdapter);
                // Android major version 9 or higher on a display that is not small gets one pager
                // indicator, and the check on ItemDecorationCount keeps repeated syncs from adding
                // more.
                if (DeviceInfo.Version.Major >= 9 && !DisplayHelper.IsSmallDisplay())
                {
                    if (_recyclerView.ItemDecorationCount == 0)
                        _recyclerView.AddItemDecoration(new PagerIndicatorDecoration(Activity));
                }
                else
                {
                    _emptyLl.Visibility = ViewStates.Gone;
                    // A fixed height of 250 dp is converted to pixels by display density; for
                    // example, density 2.0 gives 500 px.
                    _recyclerView.LayoutParameters!.Height = (int)(250 * DeviceDisplay.MainDisplayInfo.Density);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Set adapter error");
            }
        }

        /// <summary>
        /// Replaces the stored subscription status with the server's: clears the table, applies the
        /// subscriptions to the service, stores the resulting state, then shows the banner if still
        /// not premium. Errors are logged.
        /// </summary>
        private void InitPremiumState(AuthorizeRootObject desAuth)
        {
            try
            {
                _databaseMethods.CleanSubscriptionStatus();
                _subscriptionService.ApplySubscriptions(desAuth.Subscriptions);
                _databaseMethods.InsertSubscriptionStatus();
                ShowAdvIfNotPremium();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка применения премиумных функций");
            }
        }

        /// <summary>
        /// Cached counterpart used with the cached display. It applies stored subscriptions only
        /// when there are some, leaving the service state as it is otherwise.
        /// </summary>
        private void InitCachedPremiumState()
        {
            try
            {
                var subscriptions = _databaseMethods.GetSubscriptionStatus();
                if (!subscriptions.IsNullOrEmpty())
                    _subscriptionService.ApplySubscriptions(subscriptions);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ошибка применения премиумных функций из кэша");
            }
        }

        /// <summary>
        /// Shows the card list and hides the loading view and the QR overlay.
        /// </summary>
        private void SetMainView()
        {
            _demonstrationRl.Visibility = ViewStates.Gone;
            _loadingLl.Visibility = ViewStates.Gone;
            _mainLl.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Hides the list and overlay and shows the loading view with the given message.
        /// </summary>
        private void SetLoadingView(string message)
        {
            _demonstrationRl.Visibility = ViewStates.Gone;
            _loadingLl.Visibility = ViewStates.Visible;
            _mainLl.Visibility = ViewStates.Gone;
            _mainTextTv.Text = message;
        }

        /// <summary>
        /// Renders the QR layout of the overlay as drawn on screen into an ARGB bitmap of the same
        /// size and saves it as JPEG; a toast reports success or failure. The file name uses at
        /// most the first 40 characters of the current card name, so a 50-character name keeps
        /// characters 0 to 39.
        /// </summary>
        private void SaveQrToGallery()
        {
            _analytics.LogEvent("save_qr_image", true);
            var bitmap = Bitmap.CreateBitmap(_demoQrRl.Width, _demoQrRl.Height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            _demoQrRl.Draw(canvas);

            var text = TranslationHelper.GetString("qrSaved");

            var name = CurrentCardNameHeader.Length > 40 ? CurrentCardNameHeader.Substring(0, 40) : CurrentCardNameHeader;

            try
            {
                // From API level 29, which has the relative-path column, the image is saved through
                // MediaStore into DCIM/TalnoLor. Older versions write straight to the public DCIM folder.
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    SaveQrHigherVersion(bitmap, name);
                }
                else
                {
                    SaveQrLowerVersion(bitmap, name);

                }
            }
            catch (Exception e)
            {
                // A failure in either save path changes the toast to the not-saved message.
                Console.WriteLine(e.Message);
                text = TranslationHelper.GetString("qrNotSaved");
            }

            Toast.MakeText(Activity, text, ToastLength.Short)?.Show();
        }

        /// <summary>
        /// Compresses to JPEG at quality 95 in memory, inserts a MediaStore row with display name,
        /// MIME type and a relative path under DCIM, then writes the bytes to the returned URI.
        /// </summary>
        private void SaveQrHigherVersion(Bitmap bitmap, string name)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
                var bytes = stream.ToArray();

                var contentValues = new ContentValues();
                contentValues.Put(MediaStore.IMediaColumns.DisplayName, "TalnoLor " + name);
                contentValues.Put(MediaStore.IMediaColumns.MimeType, "image/jpeg");
                contentValues.Put(MediaStore.IMediaColumns.RelativePath, Android.OS.Environment.DirectoryDcim + "/TalnoLor");

                var uri = Activity.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, contentValues);

                using var output = Activity.ContentResolver.OpenOutputStream(uri);
                output.Write(bytes);
            }
        }

        private void SaveQrLowerVersion(Bitmap bitmap, string name)
        {
            // Mkdir creates only the last folder level, inside the public DCIM folder.
            var path = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath + "/TalnoLor/");
            if (!path.Exists())
            {
                path.Mkdir();
            }

            var file = new Java.IO.File(path, "TalnoLor " + name + ".jpg");

            // FileMode.Create overwrites an earlier file with the same card name.
            using (var stream = new FileStream(file.ToString(), FileMode.Create))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
            }

            // The scan is requested after the file is written, so the media scanner indexes the
            // finished image.
            Android.Media.MediaScannerConnection.ScanFile(Activity, new[] { file.ToString() }, new[]
            {
                "image/jpeg",
                "image/png",
            }, null);
        }

        /// <summary>
        /// Builds the adapter models from _reverseList. Each card gets a 200×200 QR bitmap of its
        /// URL in its QR colour, the company logo when the subscription allows logos in QR codes,
        /// and the smallest gallery photo by Min. Each card is also written to the card table,
        /// which is cleaned first. Afterwards the adapter list is replaced, names are rebuilt from
        /// it, the header is updated on the UI thread, the cards are cached and flip states synced.
        /// </summary>
        private async Task InitializeCards()
        {
            _cardsCount = _deserializedCardsList.Count;

            var i = 0;
            CardNames = new List<string>();
            _databaseMethods.CleanCard();
            _qrAdapter.QrsList = new List<QrModelAndroid>();

            // Level H lets a scanner recover about 30% damaged or covered modules; ECI is disabled
            // and the text is encoded as UTF-8.
            var options = new QrCodeEncodingOptions
            {
                DisableECI = true,
                CharacterSet = "UTF-8",
                Width = 200,
                Height = 200,
                ErrorCorrection = ErrorCorrectionLevel.H
            };

            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = options
            };

            var qrsList = new List<QrModelAndroid>();
            foreach (var qr in _reverseList)
            {
                if (CardNames == null)
                    CardNames = new List<string>(_reverseList.Count);

                // A colour that cannot be parsed leaves black and is logged.
                Color qrColor = Color.Black;
                try
                {
                    qrColor = ColorConverters.FromHex(_reverseList[i].QRColor).ToPlatformColor();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "ColorConverters.FromHex error");
                }
                // The renderer is replaced on every pass so that each card's own colour applies.
                writer.Renderer = new BitmapRenderer { Foreground = qrColor };
                var qrImg = writer.Write(_reverseList[i].Url);
                CardNames.Add(qr.Name);
                AttachmentAndroidModel imageLogo = null;

                // Logos are downloaded only when the subscription feature allows them; otherwise
                // LogoImage stays null and CacheCards uses the placeholder.
                if (_subscriptionService.Features.IsAvailableCompanyLogoInQr)
                    if (_reverseList?[i]?.Company?.Logo?.Url != null)
                        imageLogo = await NativeMethods.GetAttachmentFromUrl(_reverseList[i].Company.Logo.Url,
                            _reverseList[i].Company.Logo.Id);

                AttachmentAndroidModel imagePhoto = null;
                if (_reverseList[i].Gallery != null && _reverseList[i].Gallery.Count != 0)
                {
                    // Min relies on the ordering of the gallery items; a null photo or URL leaves
                    // no photo, and CacheCards then uses the default cover.
                    var photo = _reverseList[i].Gallery.Min();
                    if (photo?.Url != null)
                        imagePhoto = await NativeMethods.GetAttachmentFromUrl(photo.Url, photo.Id);
                }

                // Computes the visibility flags before they are copied into the model and the
                // database row.
                qr.SetSocialVisibilities();

                // Employment, Person and Subscription are read without null checks, so a missing
                // one throws into the catch around InitializeCards in DeserializeCards.
                qrsList.Add(new QrModelAndroid
                {
                    QrImage = qrImg,
                    LogoImage = imageLogo,
                    PhotoImage = imagePhoto,
                    Name = qr.Name,
                    IsPrimary = qr.IsPrimary,
                    Id = qr.Id,
                    Url = qr.Url,
                    Gallery = qr.Gallery,
                    Employment = new Employment
                    {
                        Position = qr.Employment.Position,
                        Email = qr.Employment.Email,
                        Phone = qr.Employment.Phone
                    },
                    Person = new Person
                    {
                        FirstName = qr.Person.FirstName,
                        LastName = qr.Person.LastName,
                        MiddleName = qr.Person.MiddleName,
                        Email = qr.Person.Email,
                        SiteUrl = qr.Person.SiteUrl,
                        MobilePhone = qr.Person.MobilePhone
                    },
                    SocialVisability = qr.SocialVisability,
                    Subscription = new SubscriptionModel
                    {
                        Id = qr.Subscription.Id,
                        Name = qr.Subscription.Name,
                        ValidTill = qr.Subscription.ValidTill
                    }
                });

                _databaseMethods.InsertCard(qr.Name,
                    qr.Id,
                    qr.Url,
                    qr.Employment.Email,
                    qr.Employment.Phone,
                    qr.Employment.Position,
                    qr.Person.FirstName,
                    qr.Person.MiddleName,
                    qr.Person.LastName,
                    qr.Person.Email,
                    qr.Person.MobilePhone,
                    qr.SocialVisability.VkVisible,
                    qr.SocialVisability.TgVisible,
                    qr.SocialVisability.InstVisible,
                    qr.SocialVisability.FbVisible,
                    qr.SocialVisability.WebVisible,
                    qr.SocialVisability.LinkedInVisible,
                    qr.SocialVisability.YoutubeVisible,
                    qr.SocialVisability.TwitterVisible,
                    qr.SocialVisability.TiktokVisible,
                    qr.SocialVisability.YandexZenVisible,
                    qr.SocialVisability.ViberVisible,
                    qr.SocialVisability.WhatsappVisible,
                    qr.SocialVisability.OkVisible,
                    qr.SocialVisability.IcqVisible,
                    qr.SocialVisability.TenchatVisible,
                    qr.SocialVisability.SkypeVisible,
                    qr.Subscription.Id,
                    qr.Subscription.Name,
                    qr.Subscription.ValidTill);

                CardNames?.Clear();
                i++;
                imageLogo = null;
            }

            // The names list is rebuilt from the finished adapter list, so CardNames[i] matches
            // item i.
            _qrAdapter.QrsList = qrsList;

            if (CardNames == null)
                CardNames = new List<string>(_qrAdapter.QrsList.Count);

            foreach (var qr in _qrAdapter.QrsList)
            {
                CardNames.Add(qr.Name);
            }

            // The header first gets the first name, then the name at _index; an index outside the
            // new list keeps the first name and is logged.
            Activity.RunOnUiThread(() =>
            {
                _qrAdapter.NotifyDataSetChanged();
                _headerTv.Text = CardNames[0];
                try
                {
                    _headerTv.Text = CardNames[_index];
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Set header error");
                }
            });
            // CacheCards ends with ShowCachedQRs, so the adapter list is replaced again by the
            // cached cards.
            await CacheCards();

            Activity.RunOnUiThread(SyncCardsStatuses);
        }

        /// <summary>
        /// Rebuilds the offline cache from the adapter list. Old files are removed, and when there
        /// are cards a caching message is shown for a fixed 2 seconds. Each card's QR, logo or
        /// placeholder and photo or default cover are then passed with its position index.
        /// Afterwards the new ETag is stored and the display reloaded from the cache.
        /// </summary>
        private async Task CacheCards()
        {
            await _nativeMethods.RemoveOfflineCache();

            var index = 0;
            try
            {
                if (_qrAdapter.QrsList?.Count > 0)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        SetLoadingView(TranslationHelper.GetString("cachingData"));
                    });
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }

                foreach (var qrModel in _qrAdapter.QrsList)
                {
                    try
                    {
                        // The default cover drawable is cast to BitmapDrawable to get a bitmap for
                        // cards without a photo.
                        var cardPhotoBitmap = _qrAdapter.QrsList[index]?.PhotoImage?.Bitmap != null
                            ? _qrAdapter.QrsList[index].PhotoImage.Bitmap
                            : ((BitmapDrawable)Activity.GetDrawable(Resource.Drawable.default_card_cover_qr)).Bitmap;

                        if (_qrAdapter.QrsList[index].LogoImage != null)
                        {
                            await _nativeMethods.CacheCardOffline(_qrAdapter.QrsList[index].QrImage, _qrAdapter.QrsList[index].LogoImage.Bitmap, index, cardPhotoBitmap);
                        }
                        else
                        {
                            try
                            {
                                // The placeholder logo is cached for cards without a logo; a
                                // failure here is logged and that card gets no logo file.
                                var companyLogoDefaultDrawable = Activity.GetDrawable(Resource.Drawable.bg_no_company_logo_qr);
                                await _nativeMethods.CacheCardOffline(_qrAdapter.QrsList[index].QrImage, ((BitmapDrawable)companyLogoDefaultDrawable).Bitmap, index, cardPhotoBitmap);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "set companyLogoDefaultDrawable error");
                            }
                        }

                        index++;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Set cardPhoto error");
                        // One failure here stops caching for all the remaining cards. Those cards
                        // then have no cache files, so the count check in FirstCheck starts a
                        // redownload on the next resume; the ETag is still stored and the cards shown.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CacheCards error");
            }

            // The new ETag is stored only after the cache has been rebuilt. A later 304 response
            // then means the database rows match what the server sent; missing cache files are
            // caught by the count check in FirstCheck.
            _databaseMethods.InsertEtag(_httpService.ETagNew);

            await ShowCachedQRs();
        }

        /// <summary>
        /// Finds and styles the views. _tf is set first because InitRateMe and the calls at the end
        /// use it. _layoutManager is created before InitRecyclerView, which attaches it.
        /// </summary>
        private void InitElements(View view)
        {
            _tf = Typeface.CreateFromAsset(Activity.Assets, "FiraSansRegular.ttf");

            _bnsGrid = view.FindViewById<GridLayout>(Resource.Id.bns_grid);
            _navigationBns.FindBns(view);
            InitRateMe(view);
            InitAdvRL(view);

            _plusRl = view.FindViewById<RelativeLayout>(Resource.Id.adder_rl);

            _headerTv = view.FindViewById<TextView>(Resource.Id.header_tv);
            // Orientation 0 is horizontal and not reversed, so the cards page sideways.
            _layoutManager = new LinearLayoutManager(Activity, 0, false);

            _mainTextTv = view.FindViewById<TextView>(Resource.Id.main_text_tv);
            _activityIndicator = view.FindViewById<ProgressBar>(Resource.Id.activity_indicator);
            // A multiply colour filter tints the spinner.
            _activityIndicator.IndeterminateDrawable?.SetColorFilter(Resources.GetColor(Resource.Color.activityIndicatorMy), PorterDuff.Mode.Multiply);

            _mainLl = view.FindViewById<LinearLayout>(Resource.Id.main_ll);
            _loadingLl = view.FindViewById<LinearLayout>(Resource.Id.loading_ll);

            _closeRl = view.FindViewById<RelativeLayout>(Resource.Id.close_rl);
            _demoQrRl = view.FindViewById<RelativeLayout>(Resource.Id.demo_qr_rl);

            _emptyLl = view.FindViewById<LinearLayout>(Resource.Id.empty_ll);

            _saveQrBn = view.FindViewById<Button>(Resource.Id.save_qr_bn);
            _demonstrationRl = view.FindViewById<RelativeLayout>(Resource.Id.demonstration_rl);


            _demoQrIv = view.FindViewById<ImageView>(Resource.Id.demo_qr_iv);
            _demoCompanyLogoIv = view.FindViewById<ImageView>(Resource.Id.demo_company_logo_iv);
            _shareQrTv = view.FindViewById<TextView>(Resource.Id.share_qr_tv);

            _plusRl.Visibility = ViewStates.Visible;

            InitRecyclerView(view);

            _headerTv.SetTypeface(_tf, TypefaceStyle.Normal);
            _mainTextTv.SetTypeface(_tf, TypefaceStyle.Normal);
            _saveQrBn.SetTypeface(_tf, TypefaceStyle.Normal);
        }

        /// <summary>
        /// These two handlers are attached directly, not through the builder, so pausing does not
        /// unbind them.
        /// </summary>
        private void InitAdvRL(View view)
        {
            _advRl = view.FindViewById<RelativeLayout>(Resource.Id.adv_rl);
            _advRl.Click += OnAdvOnMainScreenClick;

            var buttonClose = view.FindViewById<RelativeLayout>(Resource.Id.close_adv_rl);
            buttonClose.Click += OnCloseAdvClick;
        }

        private void OnCloseAdvClick(object sender, EventArgs e)
        {
            _advRl.Visibility = ViewStates.Gone;
            Preferences.Set("AdvIsClosed", true);
        }

        private void OnAdvOnMainScreenClick(object sender, EventArgs eventArgs)
        {
            _analytics.LogEvent("click_advertisement_on_main_screen", true);
            var intent = new Intent(Activity, typeof(PremiumActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// The view pool and item cache start at 10 before any cards are known; ShowCachedQRs later
        /// sizes them to the card count. DragDetector listens to scrolling, and the snap helper
        /// settles on one card after a fling.
        /// </summary>
        private void InitRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.qr_views_rv);
            _recyclerView?.AddOnScrollListener(_dragDetector);
            _recyclerView?.GetRecycledViewPool().SetMaxRecycledViews(0, 10);
            _recyclerView?.SetItemViewCacheSize(10);
            _recyclerView?.SetLayoutManager(_layoutManager);
            _recyclerView?.SetAdapter(_qrAdapter);

            // Same rule as in DeserializeCards: the indicator only for Android major version 9 or
            // higher on a display that is not small, otherwise the fixed 250 dp height.
            if (DeviceInfo.Version.Major >= 9 && !DisplayHelper.IsSmallDisplay())
            {
                _recyclerView?.AddItemDecoration(new PagerIndicatorDecoration(Activity));
            }
            else
            {
                view.FindViewById<LinearLayout>(Resource.Id.empty_ll).Visibility = ViewStates.Gone;
                _recyclerView.LayoutParameters.Height = (int)(250 * DeviceDisplay.MainDisplayInfo.Density);
            }

            try
            {
                new LinearSnapHelper().AttachToRecyclerView(_recyclerView);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AttachRecyclerViewError");
            }

        }

        /// <summary>
        /// Turns the panel into a comment form. The send button starts not clickable, and the text
        /// handlers update it as text is typed.
        /// </summary>
        private void OnDislikeBnClick(object sender, EventArgs args)
        {
            _rateMeHeader.Text = TranslationHelper.GetString("rateMeBetter");
            _rateMeText.Visibility = ViewStates.Gone;
            _dislikeButton.Visibility = ViewStates.Gone;
            _likeButton.Visibility = ViewStates.Gone;
            _dislikeText.Visibility = ViewStates.Visible;
            _sendDislikeCommentButton.Visibility = ViewStates.Visible;
            _sendDislikeCommentButton.Clickable = false;
            _dislikeText.Hint = TranslationHelper.GetString("rateMeHint");

            _dislikeText.TextChanged += OnDislikeTextChanged;
            _dislikeText.AfterTextChanged += DislikeTextOnAfterTextChanged;
        }

        /// <summary>
        /// Each change that leaves the field empty makes it 10 pixels taller.
        /// </summary>
        private void DislikeTextOnAfterTextChanged(object s, AfterTextChangedEventArgs e)
        {
            if (_dislikeText.Text.IsNullOrEmpty())
            {
                _dislikeText.SetHeight(_dislikeText.Height + 10);
            }
        }

        /// <summary>
        /// Text makes the send button blue and clickable; empty text only switches back to the
        /// inactive background.
        /// </summary>
        private void OnDislikeTextChanged(object s, TextChangedEventArgs textChangedEventArgs)
        {
            if (!_dislikeText.Text.IsNullOrEmpty())
            {
                _sendDislikeCommentButton.Background = Activity.GetDrawable(Resource.Drawable.rectangle_shadow_blue);
                _sendDislikeCommentButton.Clickable = true;
            }
            else
            {
                _sendDislikeCommentButton.Background = Activity.GetDrawable(Resource.Drawable.button_inactive_bg);
            }
        }

        /// <summary>
        /// Sends the comment with the name of the primary card's person, or of the card with the
        /// lowest id, and the stored account email, then hides the keyboard. For example, no
        /// primary card and ids [5, 2, 9] uses card 2.
        /// </summary>
        private void OnDislikeSendBnClick(object sender, EventArgs args)
        {
            _rateMeHeader.Text = TranslationHelper.GetString("thanx");
            _rateMeText.Text = TranslationHelper.GetString("thanxText");
            _rateMeText.Visibility = ViewStates.Visible;
            _dislikeText.Visibility = ViewStates.Gone;
            _sendDislikeCommentButton.Visibility = ViewStates.Gone;

            var cardWithMinId = _qrAdapter.QrsList.FirstOrDefault(x => x.IsPrimary) ?? _qrAdapter.QrsList.First(x => x.Id == _qrAdapter.QrsList.Min(a => a.Id));
            var personName = cardWithMinId.Person.LastName + " " + cardWithMinId.Person.FirstName;
            var email = _databaseMethods.GetAccountEmail();
            var message = _dislikeText.Text;

            GoogleFormsHelper.FillRateMeForm(personName, email, message);

            InputMethodManager
                .FromContext(CrossCurrentActivity.Current.Activity.ApplicationContext)?
                .HideSoftInputFromWindow(CrossCurrentActivity.Current.Activity.Window?.DecorView.WindowToken,
                    HideSoftInputFlags.None);
        }

        /// <summary>
        /// Opens the store page through the market scheme, falls back to the web page when no app
        /// handles it, then closes the panel for good.
        /// </summary>
        private void OnLikeBnClick(object sender, EventArgs args)
        {
            try
            {
                StartActivity(new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse("market://details?id=" + Activity.PackageName)));
            }
            catch (ActivityNotFoundException)
            {
                StartActivity(new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id="
                                          + Activity.PackageName)));
            }
            CloseRateMe();
        }

        /// <summary>
        /// Finds the rate-me views, sets their localized texts and applies _tf, which InitElements
        /// has already created.
        /// </summary>
        private void InitRateMe(View view)
        {
            _rateMeRl = view.FindViewById<RelativeLayout>(Resource.Id.rate_me_rl);
            _closeRateRl = view.FindViewById<RelativeLayout>(Resource.Id.close_rate_rl);

            _rateMeHeader = view.FindViewById<TextView>(Resource.Id.rate_me_header_tv);
            _rateMeText = view.FindViewById<TextView>(Resource.Id.rate_me_text_tv);

            _likeButton = view.FindViewById<Button>(Resource.Id.rate_me_like_bn);
            _dislikeButton = view.FindViewById<Button>(Resource.Id.rate_me_dislike_bn);
            _dislikeText = view.FindViewById<EditText>(Resource.Id.dislike_text);
            _sendDislikeCommentButton = view.FindViewById<Button>(Resource.Id.rate_me_dislike_send_bn);

            _rateMeHeader.Text = TranslationHelper.GetString("rateMeHeader");
            _rateMeText.Text = TranslationHelper.GetString("rateMeText");
            _likeButton.Text = TranslationHelper.GetString("likeRate");
            _dislikeButton.Text = TranslationHelper.GetString("dislikeRate");
            _sendDislikeCommentButton.Text = TranslationHelper.GetString("send");

            _rateMeHeader.SetTypeface(_tf, TypefaceStyle.Bold);
            _rateMeText.SetTypeface(_tf, TypefaceStyle.Normal);
            _likeButton.SetTypeface(_tf, TypefaceStyle.Normal);
            _dislikeButton.SetTypeface(_tf, TypefaceStyle.Normal);
            _sendDislikeCommentButton.SetTypeface(_tf, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Creates the adapter only once, so later OnStart calls keep its current list.
        /// </summary>
        private void InitAdapter()
        {
            if (_qrAdapter == null)
                _qrAdapter = new QrAdapter(this);
            _qrAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Sets the localized labels of the action buttons, the overlay and the banner;
        /// InitElements must have run before.
        /// </summary>
        private void SetTextFields(View view)
        {
            _navigationBns.QrCodeTxt.Text = TranslationHelper.GetString("qrCodeBn");
            _navigationBns.ShareCardTxt.Text = TranslationHelper.GetString("shareCardBn");
            _navigationBns.EditCardTxt.Text = TranslationHelper.GetString("editCardBn");
            _navigationBns.ShowCardTxt.Text = TranslationHelper.GetString("showCardBn");
            _navigationBns.BindStickerTxt.Text = TranslationHelper.GetString("bindStickerBn");
            _navigationBns.ShopTxt.Text = TranslationHelper.GetString("shop");

            _shareQrTv.Text = TranslationHelper.GetString("shareQrTV");
            _saveQrBn.Text = TranslationHelper.GetString("saveQrBn");

            view.FindViewById<TextView>(Resource.Id.header_adv_tv).Text = TranslationHelper.GetString("advMainScreen");
        }

        /// <summary>
        /// Polls the list position every 50 ms. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so each tick posts UpdateHeader to the UI thread.
        /// </summary>
        private void CheckHeaderValue()
        {
            _checkHeaderValueTimer ??= new Timer();
            var updateHeaderInterfalInMilisec = 50;
            _checkHeaderValueTimer.Interval = updateHeaderInterfalInMilisec;
            _checkHeaderValueTimer.Elapsed += OnCheckHeaderTimerElapsed;
            _checkHeaderValueTimer.Start();
        }

        private void OnCheckHeaderTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Activity.RunOnUiThread(UpdateHeader);
        }

        /// <summary>
        /// Reads the first completely visible item. -1, when no item is fully visible such as
        /// mid-swipe, keeps the previous values. Otherwise the header, current model and
        /// CurrentPosition follow that index. Errors such as an index past CardNames are swallowed,
        /// so the next tick tries again.
        /// </summary>
        private void UpdateHeader()
        {
            try
            {
                _index = ((LinearLayoutManager)_recyclerView.GetLayoutManager()).FindFirstCompletelyVisibleItemPosition();
                if (_index < 0)
                {
                    return;
                }

                if (CardNames != null)
                    CurrentCardNameHeader = CardNames[_index];
                _headerTv.Text = CurrentCardNameHeader;
                _currentQrModel = _qrAdapter.QrsList[_index];
                CurrentPosition = _index;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void ShowIncorrectDataAlert()
        {
            AlertTemplate.ShowInfoAlert(_alertBuilder, TranslationHelper.GetString("incorrectData"));
        }

        /// <summary>
        /// Needs a connection and a card with an Id above zero, then opens the sticker screen with
        /// the card id.
        /// </summary>
        private void BindStickerBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("bind_button_clicked", true);
            if (!_httpService.IsConnected)
            {
                string noOnline = TranslationHelper.GetString("connectionRequired");
                SnackbarHelper.CallSnackBar(_context, _headerTv, noOnline);
                return;
            }

            if (_currentQrModel?.Id > 0)
            {
                var intent = new Intent(Activity, typeof(LinkStickerActivity));
                intent.PutExtra("card_id", _currentQrModel.Id);
                StartActivity(intent);
            }
            else
            {
                ShowIncorrectDataAlert();
            }
        }

        /// <summary>
        /// Needs a connection and a valid card. It sends a flag computed from subscription id 1,
        /// all card names as JSON, the header name and the card id to the edit screen.
        /// </summary>
        private void EditCardBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("edit_button_clicked", true);

            if (!_httpService.IsConnected)
            {
                string noOnline = TranslationHelper.GetString("connectionRequired");
                SnackbarHelper.CallSnackBar(_context, _headerTv, noOnline);
                return;
            }

            if (_currentQrModel?.Id > 0)
            {
                var intent = new Intent(Activity, typeof(EditActivity));
                var isFreeSubscription = _currentQrModel.Subscription.Id == 1;
                intent.PutExtra(ActivityResultExtraNames.IsFreeSub, isFreeSubscription);
                var cardNames = JsonConvert.SerializeObject(CardNames);
                intent.PutExtra(ActivityResultExtraNames.CardNames, cardNames);
                intent.PutExtra(ActivityResultExtraNames.CurrentCardName, CurrentCardNameHeader);
                intent.PutExtra(ActivityResultExtraNames.CardIdKey, _currentQrModel.Id);
                StartActivity(intent);

            }
            else
            {
                ShowIncorrectDataAlert();
            }
        }

        /// <summary>
        /// Checks the card model but shares the item at CurrentPosition; UpdateHeader sets both
        /// together.
        /// </summary>
        private void ShareCardBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("share_button_clicked", true);
            if (_currentQrModel?.Id > 0)
                _qrAdapter.OnShareClick(CurrentPosition);
            else
                ShowIncorrectDataAlert();
        }

        /// <summary>
        /// Opens the card's URL, or shows the alert when there is none.
        /// </summary>
        private void ShowCardBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("show_button_clicked", true);
            if (!String.IsNullOrEmpty(_currentQrModel?.Url))
            {
                GeneralActions.OpenLink(Activity, _currentQrModel?.Url);
            }
            else
            {
                ShowIncorrectDataAlert();
            }
        }

        /// <summary>
        /// Opens the QR overlay only for a valid card in view.
        /// </summary>
        private void QrCodeBnOnClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("qr_button_clicked", true);
            if (_currentQrModel?.Id > 0)
            {
                OpenDemoView();
            }
            else
            {
                ShowIncorrectDataAlert();
            }
        }
        /// <summary>
        /// Logs the event and opens the shop link in the way GeneralActions.OpenLink does.
        /// </summary>
        private void ShopBnOnClick()
        {
            _analytics.LogEvent("shop_button_clicked", true);

            GeneralActions.OpenLink(Activity, "https://cards-shop.example/shop?utm_source=app_shop_card");
        }

        #endregion
    }
}
