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

        public static void Print(string line)
        {
            lock (Printed) Printed.Add(line);
            Output?.Invoke(line);
        }
    }
}
