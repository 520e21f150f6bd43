// Stand-in of Mono.Android's Android.Animation, Android.Hardware, Android.Locations, Android.Media and
// Android.Nfc: animations jump to their end, the camera/torch/NFC/positions come from the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DeviceStandIn;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public abstract void Start();
    }

    /// <summary>An animation that runs to its end at once (the device shows no frames).</summary>
    public class ValueAnimator : Animator
    {
        public interface IAnimatorUpdateListener { void OnAnimationUpdate(ValueAnimator animation); }

        readonly List<IAnimatorUpdateListener> _listeners = new List<IAnimatorUpdateListener>();
        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator();
        public long Duration { get; private set; }
        public float AnimatedFraction { get; private set; }
        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public void AddUpdateListener(IAnimatorUpdateListener listener) => _listeners.Add(listener);
        public override void Start() => RunTo(1);
        public void Reverse() => RunTo(0);
        void RunTo(float end) { AnimatedFraction = end; foreach (var l in _listeners.ToList()) l.OnAnimationUpdate(this); }
    }
}

namespace Android.Hardware
{
    /// <summary>The device's camera: its picture sizes and torch (flash) mode.</summary>
    public class Camera : Java.Lang.Object
    {
        readonly Parameters _parameters = new Parameters();
        public static Camera Open() => new Camera();
        public Parameters GetParameters() => _parameters;
        public void SetParameters(Parameters @params) { if (@params.FlashMode != null) Device.Torch = @params.FlashMode == Parameters.FlashModeTorch; }
        public void Release() { }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FlashModeTorch = "torch", FlashModeOff = "off", FlashModeAuto = "auto", FlashModeOn = "on";
            public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
            public IList<string> SupportedFlashModes => Device.Lacks("torch") ? null : (Device.FlashModes ?? new[] { FlashModeOff, FlashModeAuto, FlashModeOn, FlashModeTorch }).ToList(); // the order many cameras report
            public string FlashMode { get; set; }
        }
    }
}

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public string AdminArea { get; set; }
        public string PostalCode { get; set; }
        public string CountryName { get; set; }
        public string Locality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string GetAddressLine(int index) => string.Join(", ", new[] { Thoroughfare, SubThoroughfare, Locality, AdminArea, PostalCode, CountryName }.Where(s => !string.IsNullOrEmpty(s)));
    }

    /// <summary>Geocoding over the places the device knows (Device.Places; there is no map service here).</summary>
    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context) { }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults) => Device.Lacks("geocoder") ? throw NoService() :
            Device.Places.OrderBy(a => Math.Pow(a.Latitude - latitude, 2) + Math.Pow(a.Longitude - longitude, 2))
                .Where(a => Math.Abs(a.Latitude - latitude) < 0.05 && Math.Abs(a.Longitude - longitude) < 0.05).Take(maxResults).ToList();

        /// <summary>The places that share the most words with the name (at least one), best first.</summary>
        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
        {
            if (Device.Lacks("geocoder")) return Task.FromException<IList<Address>>(NoService());
            var words = (locationName ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int Score(Address a) => words.Count(w => (" " + a.GetAddressLine(0).Replace(",", " ") + " ").Contains(" " + w + " ", StringComparison.OrdinalIgnoreCase));
            return Task.FromResult<IList<Address>>(Device.Places.Select(a => (a, score: Score(a))).Where(x => x.score > 0)
                .OrderByDescending(x => x.score).Select(x => x.a).Take(maxResults).ToList());
        }

        /// <summary>A device without a geocoder service behind it ("geocoder" in Device.Missing) answers as Android does.</summary>
        static Java.IO.IOException NoService() => new Java.IO.IOException("Service not Available");
    }

    public class Criteria : Java.Lang.Object { }
}

namespace Android.Media
{
    /// <summary>A media scan of a saved picture: the gallery shows it ("[gallery] saved path").</summary>
    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener { void OnScanCompleted(string path, Android.Net.Uri uri); }

        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                Device.Print("[gallery] saved " + path);
                callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            }
        }
    }
}

namespace Android.Nfc
{
    /// <summary>The NFC reader: tags touched with the console's `nfc` reach the activity that has foreground dispatch.</summary>
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        public static NfcAdapter GetDefaultAdapter(Context context) => Device.Lacks("nfc") ? null : new NfcAdapter();

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) =>
            Host.NfcDispatch = (activity, intent.Intent, filters?.Select(f => f.Action).ToArray());

        public void DisableForegroundDispatch(Activity activity)
        {
            if (Host.NfcDispatch?.Activity == activity) Host.NfcDispatch = null;
        }
    }

    public class Tag : Java.Lang.Object, Android.OS.IParcelable
    {
    }

    public class NdefMessage : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly NdefRecord[] _records;
        public NdefMessage(params NdefRecord[] records) { _records = records; }
        public NdefRecord[] GetRecords() => _records;
    }

    public class NdefRecord : Java.Lang.Object
    {
        public const short TnfWellKnown = 1;
        readonly byte[] _payload;
        public NdefRecord(short tnf, byte[] payload) { Tnf = tnf; _payload = payload; }
        public short Tnf { get; }
        public byte[] GetPayload() => _payload;
    }
}
