// Stand-in of Xamarin.Essentials DeviceInfo, DeviceDisplay and VersionTracking: the stand-in device
// describes itself (a phone of 1080x1920 px at density 3 running Android 11).
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => "DeviceStandIn";
        public static string Model => "net10.0 " + Environment.OSVersion.Platform;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => new Version(11, 0);
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => _name;
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class VersionTracking
    {
        static bool? _first;

        /// <summary>True on the first start of this build on this device (the build is remembered in preferences).</summary>
        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                if (_first == null)
                {
                    var build = (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version?.ToString() ?? "1";
                    _first = Preferences.Get("VersionTracking.Build", null) != build;
                    Preferences.Set("VersionTracking.Build", build);
                }
                return _first.Value;
            }
        }
    }
}
