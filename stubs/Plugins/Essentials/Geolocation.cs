// Stand-in of Xamarin.Essentials Geolocation and Permissions. The position is the device's own
// (DeviceStandIn.Device.Location); permissions are asked of the current activity as on Android and
// answered through Platform.OnRequestPermissionsResult.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content.PM;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        /// <summary>The device's last fix, or null when it has none.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        /// <summary>A fresh fix; a device without a position has its location services off.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The request's accuracy and timeout are ignored here, unlike Xamarin.Essentials,
            // which uses both.
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Current() ?? throw new FeatureNotEnabledException("Location services are off."));
        }

        /// <summary>
        /// No location permission is checked here; Xamarin.Essentials throws PermissionException
        /// when it is not granted.
        /// </summary>
        static Location Current()
        {
            if (Device.Lacks("location")) throw new FeatureNotSupportedException("No location on this device.");
            return Device.Location is { } p ? new Location(p.Latitude, p.Longitude) : null;
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract string[] AndroidPermissions { get; }
        }

        public class LocationWhenInUse : BasePermission
        {
            public override string[] AndroidPermissions => new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
        }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Check(new T().AndroidPermissions));

        /// <summary>Asks the user through the current activity and waits for the answer.</summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            // No manifest check here; Xamarin.Essentials throws PermissionException for
            // permissions the manifest does not declare.
            var names = new T().AndroidPermissions;
            if (Check(names) == PermissionStatus.Granted) return Task.FromResult(PermissionStatus.Granted);
            var activity = Platform.CurrentActivity ?? throw new PermissionException("No activity to ask for permissions.");
            var pending = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            var code = Interlocked.Increment(ref _nextCode);
            lock (Pending) Pending[code] = pending;
            activity.RequestPermissions(names, code);
            return pending.Task;
        }

        static int _nextCode = 24000;
        static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Pending = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();

        static PermissionStatus Check(string[] names)
        {
            var context = Platform.CurrentActivity ?? Platform.AppContext;
            if (context == null) return PermissionStatus.Unknown;
            return Array.TrueForAll(names, n => context.CheckSelfPermission(n) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        internal static void OnResult(int requestCode, Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> pending;
            lock (Pending)
            {
                if (!Pending.Remove(requestCode, out pending)) return;
            }
            pending.TrySetResult(grantResults.Length > 0 && Array.TrueForAll(grantResults, r => r == Permission.Granted)
                ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }
}
