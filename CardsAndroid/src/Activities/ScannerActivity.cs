/*
 * Shows a live camera preview and closes as soon as a QR code is decoded, handing the code's raw
 * text to LinkStickerActivity through a static field. OnCreate runs setup in a dependent order:
 * system bar heights feed CameraHelper, which picks the preview size that both the camera source
 * and the view height use. The activity is its own surface callback, starting and stopping the
 * camera with the surface, and its own detector processor, receiving each decoded frame.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using CardsAndroid.Analytics;
using CardsAndroid.Helpers;
using CardsPCL.Localization;
using System;

namespace CardsAndroid.Activities
{
    [Activity(Label = "ScannerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ScannerActivity : AppCompatActivity, ISurfaceHolderCallback, Detector.IProcessor
    {
        private readonly AggregateAnalytics _analytics = new AggregateAnalytics();
        private SurfaceView _cameraView;
        private BarcodeDetector _barcodeDetector;
        private CameraSource _cameraSource;
        private Button _flashButton;
        private Button _cancelButton;
        private CameraHelper _cameraHelper;
        private int _barsHeight;

        private int _height;
        private int _width;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.scanner_layout);
            // The order matters: CreateScanner uses the view found here, CameraHelper needs the
            // bar height, and the camera source and view height both read the size chosen in
            // SetCameraSize.
            InitElements();
            GetBarsHeight();
            SetCameraSize();
            CreateScanner();
            SetSurfaceSize();
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height) { }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // The preview starts only once the surface exists and is stopped again in
            // SurfaceDestroyed.
            _cameraSource.Start(_cameraView.Holder);
        }

        public void SetSurfaceSize()
        {
            var currentDimensions = Resources.DisplayMetrics;

            // The view height keeps the preview's ratio against the smaller display side; for
            // example, 1080 by 2340 with _height 1280 and _width 960 gives 1080 * 1280 / 960 =
            // 1440.
            double smallerDimension = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height < Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width ?
                Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height : Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width;

            _cameraView.LayoutParameters.Height = (int)(smallerDimension * _height / _width);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            _cameraSource.Stop();
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            SparseArray qrCodes = detections.DetectedItems;
            // Frames with no code leave the scanner running; frames after the first code arrive
            // while the activity is finishing and are dropped.
            if (qrCodes.Size() != 0 && !IsFinishing)
            {
                // Only the first detected code is used when a frame holds several.
                LinkStickerActivity.QrResult = ((Barcode)qrCodes.ValueAt(0)).RawValue;
                _analytics.LogEvent("link_qr_attempt_in_linking_page");
                Finish();
            }
        }

        /// <summary>
        /// Required by the processor interface; nothing is held that needs releasing.
        /// </summary>
        public void Release() { }

        private void SetCameraSize()
        {
            _cameraHelper = new CameraHelper(_barsHeight);

            // The sizing strategy is chosen by the OS major version.
            if (Xamarin.Essentials.DeviceInfo.Version.Major > 9)
            {
                (_height, _width) = _cameraHelper.GetCameraSize();
            }
            else
            {
                (_height, _width) = _cameraHelper.Pick4x3Size();
            }
        }

        private void CreateScanner()
        {
            _barcodeDetector = new BarcodeDetector.Builder(this)
                .SetBarcodeFormats(BarcodeFormat.QrCode)
                .Build();
            _cameraSource = new CameraSource.Builder(this, _barcodeDetector)
                .SetRequestedPreviewSize(_height, _width)
                .SetAutoFocusEnabled(true)
                .Build();
            _cameraView.Holder.AddCallback(this);
            // Routes decoded frames to ReceiveDetections on this activity.
            _barcodeDetector.SetProcessor(this);
        }

        private void GetBarsHeight()
        {
            // Reset before summing, so a repeated call does not add the heights twice.
            _barsHeight = 0;
            int[] names = new int[]{
                Resources.GetIdentifier("status_bar_height", "dimen", "android"),
                Resources.GetIdentifier("navigation_bar_height", "dimen", "android"),};
            foreach (int resourceId in names)
            {
                // GetIdentifier returns 0 when the resource does not exist, so a missing bar adds
                // nothing; for example, 63 + 126 gives 189 pixels.
                if (resourceId > 0)
                {
                    _barsHeight += Resources.GetDimensionPixelSize(resourceId);
                }
            }
        }

        private void InitElements()
        {
            Android.Graphics.Typeface font = Typeface.CreateFromAsset(Assets, "FiraSansRegular.ttf");
            _flashButton = FindViewById<Button>(Resource.Id.btn_flash);
            _cancelButton = FindViewById<Button>(Resource.Id.btn_cancel);
            _flashButton.Text = TranslationHelper.GetString("flash");
            _cancelButton.Text = TranslationHelper.GetString("cancel");
            _flashButton.SetTypeface(font, TypefaceStyle.Normal);
            _cancelButton.SetTypeface(font, TypefaceStyle.Normal);
            // The handler reads _cameraHelper and _cameraSource at click time, after they have
            // been created later in OnCreate.
            _flashButton.Click += ((sender, e) => { _cameraHelper.SetFlash(_cameraSource); });
            // Cancel leaves the same way as the back button, without setting a result.
            _cancelButton.Click += ((sender, e) => OnBackPressed());
            _cameraView = FindViewById<SurfaceView>(Resource.Id.cameraView);
        }
    }
}
