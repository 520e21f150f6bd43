// Stand-in of Google Play Services Vision (Xamarin.GooglePlayServices.Vision): the camera source
// shows the detector the image given by the device console's `scan <file>`, and the barcode
// detector decodes it with ZXing.Net.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using DeviceStandIn;
using SkiaSharp;

namespace Android.Gms.Vision
{
    public class Detector : Java.Lang.Object
    {
        IProcessor _processor;

        public void SetProcessor(IProcessor processor) => _processor = processor;

        /// <summary>What this detector finds in one camera frame.</summary>
        internal virtual SparseArray Detect(SKBitmap frame) => new SparseArray();

        internal void ReceiveFrame(SKBitmap frame) => _processor?.ReceiveDetections(new Detections(Detect(frame)));

        public virtual void Release() => _processor?.Release();

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray items) { DetectedItems = items; }
            public SparseArray DetectedItems { get; }
        }
    }

    /// <summary>The camera feeding a detector; while started, the device's camera shows it the scanned images.</summary>
    public class CameraSource : Java.Lang.Object
    {
        readonly Detector _detector;
        Android.Hardware.Camera _camera;
        System.Action<string> _feed;

        CameraSource(Detector detector) { _detector = detector; }

        int _previewWidth, _previewHeight;
        bool _autoFocus;

        /// <summary>
        /// The surface holder is ignored and nothing is previewed; the real camera source draws its
        /// preview onto that surface.
        /// </summary>
        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            _camera ??= Android.Hardware.Camera.Open();
            _feed = path =>
            {
                using var frame = SKBitmap.Decode(path) ?? throw new System.IO.InvalidDataException("not an image: " + path);
                _detector.ReceiveFrame(frame);
            };
            Device.Camera = _feed;
            return this;
        }

        public void Stop()
        {
            if (Device.Camera == _feed) Device.Camera = null;
            _feed = null;
            _camera?.Release();
            _camera = null;
        }

        public class Builder : Java.Lang.Object
        {
            readonly CameraSource _source;
            public Builder(Context context, Detector detector) { _source = new CameraSource(detector); }
            /// <summary>
            /// The preview size and autofocus are only stored, and each scanned file is decoded at
            /// its own size.
            /// </summary>
            public Builder SetRequestedPreviewSize(int width, int height) { _source._previewWidth = width; _source._previewHeight = height; return this; }
            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) { _source._autoFocus = autoFocusEnabled; return this; }
            public CameraSource Build() => _source;
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [System.Flags]
    public enum BarcodeFormat { AllFormats = 0, QrCode = 256 }

    public class Barcode : Java.Lang.Object
    {
        internal Barcode(string rawValue) { RawValue = rawValue; }
        public string RawValue { get; }
    }

    /// <summary>Finds barcodes in a frame (ZXing.Net decodes them).</summary>
    public class BarcodeDetector : Detector
    {
        BarcodeFormat _formats;

        internal override SparseArray Detect(SKBitmap frame)
        {
            var reader = new ZXing.BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            if (_formats.HasFlag(BarcodeFormat.QrCode))
                reader.Options.PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE };
            var gray = frame.Pixels.Select(c => (byte)((c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000)).ToArray();
            var found = new SparseArray();
            var result = reader.Decode(new ZXing.RGBLuminanceSource(gray, frame.Width, frame.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
            // At most one barcode is reported per frame, at key 0, because ZXing's Decode returns
            // a single result; the Play Services detector can report several.
            if (result != null)
                found.Put(0, new Barcode(result.Text));
            return found;
        }

        public class Builder : Java.Lang.Object
        {
            readonly BarcodeDetector _detector = new BarcodeDetector();
            public Builder(Context context) { }
            public Builder SetBarcodeFormats(BarcodeFormat format) { _detector._formats = format; return this; }
            public BarcodeDetector Build() => _detector;
        }
    }
}

// Namespace the code names in a `using` line only (Play Services Tasks extensions).
namespace Android.Gms.Extensions { internal class Unused { } }
