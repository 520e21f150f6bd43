// Stand-in of the phone itself: the device that Android runs on. It holds what the OS would hold
// for the app (data folder, network state, what other apps are shown) and what the console prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DeviceStandIn
{
    public static class Device
    {
        static string _dataDir;

        /// <summary>The device's data folder: $CARDS_DEVICE_DIR, default ./device-data.</summary>
        public static string DataDir
        {
            get
            {
                if (_dataDir == null)
                {
                    var dir = Environment.GetEnvironmentVariable("CARDS_DEVICE_DIR");
                    _dataDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "device-data" : dir);
                    Directory.CreateDirectory(_dataDir);
                }
                return _dataDir;
            }
            set { _dataDir = value == null ? null : Path.GetFullPath(value); if (value != null) Directory.CreateDirectory(_dataDir); }
        }

        /// <summary>Whether the device has a network connection.</summary>
        public static bool IsConnected { get; set; } = true;

        /// <summary>Every line printed for what other apps show ([browser], [share], [email], …).</summary>
        public static List<string> Printed { get; } = new List<string>();

        /// <summary>Where printed lines go besides <see cref="Printed"/>.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>The top activity of the back stack (the device keeps it).</summary>
        public static Android.App.Activity CurrentActivity { get; set; }

        /// <summary>The app's Application object, created at start.</summary>
        public static Android.App.Application Application { get; set; }

        /// <summary>The device's own position, when it has one.</summary>
        public static (double Latitude, double Longitude)? Location { get; set; }

        /// <summary>Features/apps this device lacks ("email", "dialer", "nfc", "torch", "contacts", "browser", "geocoder").</summary>
        public static HashSet<string> Missing { get; } = new HashSet<string>();

        public static bool Lacks(string feature) => Missing.Contains(feature);

        /// <summary>Runs an action on the device's UI thread (queued, in order).</summary>
        public static Action<Action> Post { get; set; } = UiThread.Post;

        /// <summary>The dialogs open on the screen, the last one on top.</summary>
        public static List<DeviceDialog> Dialogs { get; } = new List<DeviceDialog>();

        /// <summary>The dialog open on top of the screen, if any (setting null closes it).</summary>
        public static DeviceDialog OpenDialog
        {
            get { lock (Dialogs) return Dialogs.Count == 0 ? null : Dialogs[Dialogs.Count - 1]; }
            set { if (value == null) { var top = OpenDialog; if (top != null) CloseDialog(top); } else ShowDialog(value); }
        }

        /// <summary>Shows a dialog: it becomes <see cref="OpenDialog"/> and its line is printed.</summary>
        public static void ShowDialog(DeviceDialog dialog)
        {
            lock (Dialogs) { Dialogs.Remove(dialog); Dialogs.Add(dialog); }
            var buttons = string.Join(", ", new[] { dialog.Positive, dialog.Negative, dialog.Neutral }.Where(b => !string.IsNullOrEmpty(b)));
            Print($"[dialog] {dialog.Title} / {dialog.Message} / {buttons}");
        }

        public static void CloseDialog(DeviceDialog dialog) { lock (Dialogs) Dialogs.Remove(dialog); }

        /// <summary>The popup menu shown on the screen, if any (console `menu` chooses from it first).</summary>
        public static IMenuHost OpenMenu { get => Menus.Popup; set => Menus.Popup = value; }

        /// <summary>The open camera preview: gets the picture file shown to it (console `scan`).</summary>
        public static Action<string> Camera { get; set; }

        /// <summary>Whether the torch is on.</summary>
        public static bool Torch { get; set; }

        /// <summary>The flash modes the camera lists, in its order (cameras differ); null: off, auto, on, torch.</summary>
        public static string[] FlashModes { get; set; }

        /// <summary>Permissions the user refuses (every other one is granted when asked).</summary>
        public static HashSet<string> Denied { get; } = new HashSet<string>();

        /// <summary>Permissions not granted yet (a test's switch): the app has to ask, and the user's grant then holds.</summary>
        public static HashSet<string> Ungranted { get; } = new HashSet<string>();

        /// <summary>The device's Android API level (Build.VERSION.SdkInt); a test may run the app on an older one.</summary>
        public static Android.OS.BuildVersionCodes SdkInt { get; set; } = Android.OS.BuildVersionCodes.UpsideDownCake;

        /// <summary>Permissions that came with a later API level: unknown to an older device, so never granted there.</summary>
        static readonly Dictionary<string, Android.OS.BuildVersionCodes> AddedIn = new Dictionary<string, Android.OS.BuildVersionCodes>
        {
            [Android.Manifest.Permission.ReadMediaImages] = Android.OS.BuildVersionCodes.Tiramisu,
        };

        static bool Known(string permission) => !AddedIn.TryGetValue(permission, out var level) || SdkInt >= level;

        public static bool IsGranted(string permission) => Known(permission) && !Denied.Contains(permission) && !Ungranted.Contains(permission);

        /// <summary>The user answers the system's permission request, shown (printed) only when one is not held: granted unless Denied holds it or the device does not know it.</summary>
        public static bool[] AnswerPermissions(string[] permissions)
        {
            var answers = permissions.Select(p => Known(p) && !Denied.Contains(p)).ToArray();
            if (!permissions.All(IsGranted))
                Print("[permission] " + string.Join(", ", permissions) + (answers.All(a => a) ? " granted" : " denied"));
            Ungranted.ExceptWith(permissions.Where((p, i) => answers[i]));
            return answers;
        }

        /// <summary>Places the geocoder knows (there is no map service on this device).</summary>
        public static List<Android.Locations.Address> Places { get; } = new List<Android.Locations.Address>();

        /// <summary>
        /// Reads the device's gazetteer, DataDir/places.json (a JSON array of {country, region, city, street,
        /// house, postalCode, latitude, longitude, here}), into <see cref="Places"/>; the place marked
        /// "here": true is the device's own <see cref="Location"/>, and without one the device has no position.
        /// </summary>
        public static void LoadPlaces()
        {
            Places.Clear();
            Location = null;
            var file = Path.Combine(DataDir, "places.json");
            if (!File.Exists(file)) return;
            foreach (var p in System.Text.Json.JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray())
            {
                string S(string name) => p.TryGetProperty(name, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() : null;
                var place = new Android.Locations.Address
                {
                    CountryName = S("country"), AdminArea = S("region"), Locality = S("city"), Thoroughfare = S("street"),
                    SubThoroughfare = S("house"), PostalCode = S("postalCode"),
                    Latitude = p.GetProperty("latitude").GetDouble(), Longitude = p.GetProperty("longitude").GetDouble()
                };
                Places.Add(place);
                if (p.TryGetProperty("here", out var here) && here.ValueKind == System.Text.Json.JsonValueKind.True)
                    Location = (place.Latitude, place.Longitude);
            }
        }

        /// <summary>A folder under the data folder (created).</summary>
        public static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The file behind a URI: file:// paths as they are, content:// URIs under DataDir/content.</summary>
        public static string PathOf(Android.Net.Uri uri)
        {
            if (uri == null) return null;
            if (uri.Scheme == "file" || uri.Scheme == null) return uri.Path;
            var path = Path.Combine(DataDir, "content", uri.ToString().Substring(uri.Scheme.Length + 3).Replace(':', '_'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        static int _inserted;

        /// <summary>A content provider insert: a picture into the gallery (DCIM/...) or a contact.</summary>
        public static Android.Net.Uri InsertContent(Android.Net.Uri url, Android.Content.ContentValues values)
        {
            var id = System.Threading.Interlocked.Increment(ref _inserted);
            if (url.ToString().Contains("media"))
            {
                // The relative-path column exists from API level 29 (Q) on.
                if (values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.RelativePath, out var rel)
                    && SdkInt < Android.OS.BuildVersionCodes.Q)
                    throw new ArgumentException("Unknown column " + Android.Provider.MediaStore.IMediaColumns.RelativePath);
                values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.DisplayName, out var name);
                values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.MimeType, out var mime);
                var file = Path.Combine(Folder((rel as string ?? "DCIM").Trim('/')).Path, name as string ?? $"image{id}");
                if (!Path.HasExtension(file)) file += mime as string == "image/png" ? ".png" : ".jpg";
                Print("[gallery] saved " + file);
                return Android.Net.Uri.FromFile(new Java.IO.File(file));
            }
            Print("[contacts] insert " + values);
            return Android.Net.Uri.Parse(url + "/" + id);
        }

        /// <summary>Starts an activity for a context (fragments use this for results: onResult gets requestCode, result, data).</summary>
        public static void StartActivity(Android.Content.Context from, Android.Content.Intent intent, int requestCode,
            Action<int, Android.App.Result, Android.Content.Intent> onResult = null) => Host.StartActivity(from, intent, requestCode, onResult);

        /// <summary>Prints one line (line breaks in it become " | ").</summary>
        public static void Print(string line)
        {
            line = line?.Replace("\r", "").Replace("\n", " | ");
            lock (Printed) Printed.Add(line);
            Output?.Invoke(line);
        }
    }

    /// <summary>A dialog as the device shows it; OnButton gets "positive", "negative" or "neutral".</summary>
    public class DeviceDialog
    {
        public string Title, Message, Positive, Negative, Neutral;
        public Action<string> OnButton;
        public object Owner;
        /// <summary>The dialog's own views (a custom dialog), if any.</summary>
        public Android.Views.View View;
        public bool Cancelable = true;
        /// <summary>What the back button does to the dialog (default: closes it).</summary>
        public Action OnCancel;
    }
}
