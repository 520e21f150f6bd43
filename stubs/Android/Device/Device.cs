// Stand-in of the phone itself: the device that Android runs on. It holds what the OS would hold
// for the app (data folder, network state, what other apps are shown) and what the console prints.
using System;
using System.Collections.Generic;
using System.IO;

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

        /// <summary>Features/apps this device lacks ("email", "dialer", "nfc", "torch", "contacts", "browser").</summary>
        public static HashSet<string> Missing { get; } = new HashSet<string>();

        public static bool Lacks(string feature) => Missing.Contains(feature);

        /// <summary>Runs an action on the device's UI thread (queued, in order).</summary>
        public static Action<Action> Post { get; set; } = a => a();

        /// <summary>The dialog open on top of the screen, if any.</summary>
        public static DeviceDialog OpenDialog { get; set; }

        /// <summary>Shows a dialog: it becomes <see cref="OpenDialog"/> and its line is printed.</summary>
        public static void ShowDialog(DeviceDialog dialog)
        {
            OpenDialog = dialog;
            Print($"[dialog] {dialog.Title} / {dialog.Message} / {string.Join(", ", new[] { dialog.Positive, dialog.Negative, dialog.Neutral }).Trim(',', ' ')}");
        }

        public static void Print(string line)
        {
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
    }
}
