/*
 * Shows a screen that waits for an NFC tag and stores the link read from it in
 * LinkStickerActivity.QrResult. OnCreate loads the layout, sets up text and fonts, and gets the
 * device's NFC adapter. OnResume binds the back button and turns on foreground dispatch, so tags
 * scanned while the screen is open come back to this same instance. OnPause undoes both steps.
 * OnNewIntent then filters the delivered intent down to the first record of the first NDEF
 * message, turns its payload into an https link, and closes the screen.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Widget;
using CardsAndroid.Analytics;
using CardsAndroid.Constants;
using CardsPCL.Extension;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    [Activity(Label = "LinkNfcActivity")]
    public class LinkNfcActivity : Activity
    {
        private readonly AggregateAnalytics _analytics = new AggregateAnalytics();

        private Typeface _tf;
        private TextView _headerTv;
        private TextView _linkNfcTV;
        private TextView _linkNfcTextTV;
        /// <summary>
        /// Kept in a field because removing a handler with -= only works with the same delegate
        /// instance that += added in BindHandlers.
        /// </summary>
        private EventHandler _onBackHandler;
        private global::Android.Nfc.NfcAdapter _nfcAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LinkNfc);

            InitElements();

            // Null on devices without NFC hardware; OnResume checks for this and shows a dialog
            // instead of enabling dispatch.
            _nfcAdapter = global::Android.Nfc.NfcAdapter.GetDefaultAdapter(this);

            _onBackHandler = (s, e) =>
            {
                OnBackPressed();
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            BindHandlers();

            // Returning here means dispatch is never enabled, so OnPause relies on the
            // null-conditional call to skip disabling it.
            if (_nfcAdapter == null)
            {
                var nfcNotSupportedDialog = new AlertDialog.Builder(this).Create();
                nfcNotSupportedDialog.SetMessage(TranslationHelper.GetString(StringNames.NfcNotSupported));
                nfcNotSupportedDialog.SetTitle(TranslationHelper.GetString(StringNames.NfcUnavaible));
                nfcNotSupportedDialog.Show();
                return;
            }

            var firstFilter = new IntentFilter("android.nfc.action.TAG_DISCOVERED");
            var secondFilter = new IntentFilter("android.nfc.action.NDEF_DISCOVERED");
            var thirdFilter = new IntentFilter("android.nfc.action.TECH_DISCOVERED");

            // All three discovery actions are registered with the dispatch, but OnNewIntent only
            // processes the TAG_DISCOVERED one.
            var filters = new[] { secondFilter, firstFilter, thirdFilter };
            // SingleTop makes the system hand the tag intent to this running instance through
            // OnNewIntent instead of starting a new copy of the activity.
            var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);

            // From Android 12 a PendingIntent must state its mutability; it is made mutable so the
            // system can add the tag and NDEF extras to it when it dispatches.
            var flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
		        ? PendingIntentFlags.Mutable
                : 0;

            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, flags);
			// The null tech list means no filtering by tag technology.
			_nfcAdapter.EnableForegroundDispatch(this, pendingIntent, filters, null);
        }

        protected override void OnPause()
        {
            base.OnPause();
            UnbindHandlers();
            // Foreground dispatch must end before the activity leaves the front; OnResume enables it again.
            _nfcAdapter?.DisableForegroundDispatch(this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // The event is logged before any check, so every delivered intent is counted,
            // including ones rejected below.
            _analytics.LogEvent("link_nfc_attempt_in_linking_page");

            if (intent.Action != "android.nfc.action.TAG_DISCOVERED") return;

            var tag = (global::Android.Nfc.Tag)intent.GetParcelableExtra("android.nfc.extra.TAG");

            if (tag == null) return;

            var rawMessages = intent.GetParcelableArrayExtra("android.nfc.extra.NDEF_MESSAGES");

            if (rawMessages == null) return;

            var containerMessage = (NdefMessage)rawMessages[0];

            var record = containerMessage.GetRecords()[0];
            if (record == null) return;

            // Tnf 1 is NdefRecord's TNF_WELL_KNOWN; any other type-name format is ignored.
            if (record.Tnf != 1) return;

            // The payload bytes are decoded as ASCII, so any non-ASCII bytes become '?'.
            var result = Encoding.ASCII.GetString(record.GetPayload());

            if (result != null)
            {
                LinkStickerActivity.QrResult = result.Substring(1);
                if (!result.Contains("https://"))
                {
                    LinkStickerActivity.QrResult = "https://" + LinkStickerActivity.QrResult;
                }
            }

            // Each early return above leaves the screen open for another scan; only a record that
            // passed every check reaches this point.
            Finish();
        }

        private void InitElements()
        {
            _headerTv = FindViewById<TextView>(Resource.Id.linkNfcActivityHeaderTv);
            _linkNfcTV = FindViewById<TextView>(Resource.Id.linkNfcTv);
            _linkNfcTextTV = FindViewById<TextView>(Resource.Id.linkNfcTextTv);

            // Loads the bundled font from assets and applies it to the three text views before
            // their translated texts are set.
            _tf = Typeface.CreateFromAsset(Assets, "FiraSansRegular.ttf");
            _headerTv.SetTypeface(_tf, TypefaceStyle.Normal);
            _linkNfcTV.SetTypeface(_tf, TypefaceStyle.Normal);
            _linkNfcTextTV.SetTypeface(_tf, TypefaceStyle.Normal);

            _headerTv.Text = TranslationHelper.GetString(StringNames.NfcHeader);
            _linkNfcTV.Text = TranslationHelper.GetString(StringNames.AttachNfc);
            _linkNfcTextTV.Text = TranslationHelper.GetString(StringNames.LinkNfcText);
        }

        private void BindHandlers()
        {
            var backBn = FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect);
            backBn.Click += _onBackHandler;
        }

        private void UnbindHandlers()
        {
            var backBn = FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect);
            backBn.Click -= _onBackHandler;
        }
    }
}
