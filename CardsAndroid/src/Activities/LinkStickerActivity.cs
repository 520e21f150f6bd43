/*
 * Binds a QR sticker or NFC link to the card whose id comes in the intent; the scanner and NFC
 * screens store the link they read in the static QrResult, and OnResume takes it from there.
 * BindLink checks the connection and the link's shape, fetches the link record from the server,
 * and then refuses it, asks before rebinding, or calls PutLink, based on its card, default flag
 * and owner. PutLink binds the link to this card under the stored device id and reports each
 * outcome in a dialog.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Templates;
using CardsPCL.Constants;
using CardsPCL.Localization;
using SolroBex.Common.HTTP.Exceptions;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Binds a QR sticker or an NFC tag to the card. The scanner and NFC screens hand the read
    /// link back through QrResult; the link's last path segment is its id on the server.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class LinkStickerActivity : BaseActivity
    {
        /// <summary>
        /// Written by the scanner and NFC screens and read once by OnResume.
        /// </summary>
        public static string QrResult { get; set; }

        private int _cardId;
        private ProgressBar _progressBar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_link_sticker);

            // A missing extra gives card id 0.
            _cardId = Intent.GetIntExtra("card_id", 0);
            // Clearing here drops any link left from an earlier visit, so only links read while
            // this screen is open get bound.
            QrResult = null;

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("qrNfcHeader");
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            var scanQrBn = FindViewById<Button>(Resource.Id.scanQrBn);
            scanQrBn.Text = TranslationHelper.GetString("linkQrSticker");
            scanQrBn.Click += (s, e) => ScanQrBnOnClick();
            var linkNfcBn = FindViewById<Button>(Resource.Id.linkNfcBn);
            linkNfcBn.Text = TranslationHelper.GetString("linkNfc");
            linkNfcBn.Click += (s, e) => StartActivity(typeof(LinkNfcActivity));
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
        }

        /// <summary>
        /// The scanner and NFC screens finish after setting QrResult, so the read link arrives
        /// here when this screen is shown again.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            // The value is taken and cleared before the await, so a second OnResume during binding
            // does not bind the same link twice.
            var link = QrResult;
            QrResult = null;
            if (link != null)
            {
                await BindLink(link);
            }
        }

        private void ScanQrBnOnClick()
        {
            // The scanner assumes the camera permission is already granted.
            if (IsNeedRequestCameraAndImagePermission(showPermission => showPermission()))
            {
                OnPermissionGranted = () => StartActivity(typeof(ScannerActivity));
                return;
            }

            StartActivity(typeof(ScannerActivity));
        }

        private async Task BindLink(string link)
        {
            if (!_httpService.IsConnected)
            {
                Toast.MakeText(this, TranslationHelper.GetString("connectionRequired"), ToastLength.Short)?.Show();
                return;
            }

            // A sticker link is an absolute URL {site}/l/{id}; anything else cannot belong to the service.
            if (!Uri.TryCreate(link.Trim(), UriKind.Absolute, out var uri) || uri.Segments.Length != 3 || uri.Segments[1] != "l/")
            {
                ShowInfo("wrongQr");
                return;
            }

            // The last segment with any trailing slash removed, so ".../l/abc/" also gives "abc".
            var linkId = uri.Segments[^1].Trim('/');
            ShowProgress(true);
            try
            {
                var cardLink = await _httpService.CardLinkGetAsync(linkId);
                // The checks run in this order: already on this card, a main (default) link, owned
                // by another account, on another card of this account, and finally free.
                if (cardLink.Card?.Id == _cardId)
                {
                    ShowInfo("qrAlreadyLinkedToThisCard");
                }
                else if (cardLink.IsDefault)
                {
                    ShowInfo("impossibleToLinkMainQr");
                }
                else if (cardLink.Account != null && cardLink.Account.Id.ToString() != Preferences.Get(PreferencesNames.UserId, string.Empty))
                {
                    ShowInfo("thisQrAlreadyBelongsToAnotherUser");
                }
                else if (cardLink.Card != null)
                {
                    // A link of another card of this account is moved only when the user agrees.
                    AlertTemplate.TwoButtonsAlert(new AlertDialog.Builder(this),
                        TranslationHelper.GetString("qrAlreadyLinkedToCard"),
                        TranslationHelper.GetString("cancel"),
                        TranslationHelper.GetString("rebind"),
                        AlertTemplate.EmptyAction,
                        async (s, e) => await PutLink(linkId)).Show();
                }
                else
                {
                    // A link with no card and no foreign owner is bound directly.
                    await PutLink(linkId);
                }
            }
            catch (HttpServiceStatusCodeException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                // The server answers 404 for an id it does not know.
                ShowInfo("thisQrCannotBeUsedAsCard");
            }
            catch (Exception e)
            {
                _logger.Error(e, "LinkStickerActivity.BindLink error");
                ShowInfo("qrError");
            }
            finally
            {
                // This hides the progress bar as soon as the rebind dialog is shown; PutLink shows
                // it again if the user agrees.
                ShowProgress(false);
            }
        }

        private async Task PutLink(string linkId)
        {
            ShowProgress(true);
            try
            {
                // The device id comes from the "Udid" preference; when it is missing, a new GUID
                // is used for this call only and is not stored here.
                await _httpService.CardLinkPutAsync(Preferences.Get("Udid", Guid.NewGuid().ToString()), _cardId.ToString(), linkId);
                _firebaseAnalyticsWrapper.LogEvent("link_sticker_success", true, false);
                ShowInfo("qrLinkedSuccessfully");
            }
            catch (HttpServiceStatusCodeException e) when (e.StatusCode == HttpStatusCode.Conflict)
            {
                // The server answers 409 when this link cannot be bound; any other failure is
                // logged and shown as a general error.
                ShowInfo("qrCantBeLinked");
            }
            catch (Exception e)
            {
                _logger.Error(e, "LinkStickerActivity.PutLink error");
                ShowInfo("impossibleLinkThisQrToThisCard");
            }
            finally
            {
                ShowProgress(false);
            }
        }

        /// <summary>
        /// A new builder each time, because AlertTemplate keeps the buttons set on a reused one.
        /// </summary>
        private void ShowInfo(string key)
        {
            AlertTemplate.ShowInfoAlert(new AlertDialog.Builder(this), TranslationHelper.GetString(key));
        }

        private void ShowProgress(bool isShow)
        {
            _progressBar.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
