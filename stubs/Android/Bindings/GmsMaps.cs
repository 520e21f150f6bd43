// Stand-in of Google Play Services Maps (Xamarin.GooglePlayServices.Maps: Android.Gms.Maps and
// .Model): the map keeps its state (type, UI settings, camera, markers, long-click listener); nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using DeviceStandIn;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMapOptions : Java.Lang.Object
    {
        internal int MapType = GoogleMap.MapTypeNormal;
        internal bool ZoomControls, Compass = true;
        public GoogleMapOptions InvokeMapType(int mapType) { MapType = mapType; return this; }
        public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { ZoomControls = enabled; return this; }
        public GoogleMapOptions InvokeCompassEnabled(bool enabled) { Compass = enabled; return this; }
    }

    /// <summary>The platform fragment holding a map; the map is handed out once the fragment is ready.</summary>
    public class MapFragment : Android.App.Fragment
    {
        GoogleMap _map;
        GoogleMapOptions _options = new GoogleMapOptions();

        public static MapFragment NewInstance(GoogleMapOptions options) => new MapFragment { _options = options };

        public void GetMapAsync(IOnMapReadyCallback callback) => Device.Post(() => callback.OnMapReady(_map ??= new GoogleMap(_options)));

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState) =>
            new MapView(inflater.Context, () => _map);
    }

    /// <summary>The map as the screen shows it: its camera and markers (console `screen`); a long press at a point (console `longpress`).</summary>
    public class MapView : Android.Views.View
    {
        readonly System.Func<GoogleMap> _map;
        internal MapView(Android.Content.Context context, System.Func<GoogleMap> map) : base(context) { _map = map; }

        public string Describe()
        {
            var map = _map();
            if (map?.CameraPosition?.Target == null) return "map";
            static string At(LatLng p) => p.Latitude.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture) + ","
                + p.Longitude.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
            var markers = string.Join("; ", map.Markers.Select(m => (m.Icon == null ? "" : AppResources.NameIn("mipmap", m.Icon.ResourceId) + " ") + At(m.Position)));
            return $"map at {At(map.CameraPosition.Target)} zoom {map.CameraPosition.Zoom}" + (markers.Length > 0 ? "; markers: " + markers : "");
        }

        /// <summary>A long press on the map at a point: what the map's long-click listener gets.</summary>
        public bool LongPress(double latitude, double longitude)
        {
            var listener = _map()?.LongClickListener;
            listener?.OnMapLongClick(new LatLng(latitude, longitude));
            return listener != null;
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        internal GoogleMap(GoogleMapOptions options)
        {
            MapType = options.MapType;
            UiSettings = new UiSettings { ZoomControlsEnabled = options.ZoomControls, CompassEnabled = options.Compass };
        }

        public int MapType { get; set; }
        public UiSettings UiSettings { get; }
        public CameraPosition CameraPosition { get; private set; }
        public List<Marker> Markers { get; } = new List<Marker>();
        public IOnMapLongClickListener LongClickListener { get; private set; }

        public void SetOnMapLongClickListener(IOnMapLongClickListener listener) => LongClickListener = listener;
        public void MoveCamera(CameraUpdate update) => CameraPosition = update.Position;

        public Marker AddMarker(MarkerOptions options)
        {
            // A marker without a position is added here, whereas Play Services rejects
            // MarkerOptions that have no position.
            var marker = new Marker(this, options.Position, options.Icon);
            Markers.Add(marker);
            return marker;
        }

        public interface IOnMapLongClickListener
        {
            void OnMapLongClick(LatLng point);
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool CompassEnabled { get; set; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal readonly CameraPosition Position;
        internal CameraUpdate(CameraPosition position) { Position = position; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal readonly int ResourceId;
        internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { Icon = iconDescriptor; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap _map;
        internal Marker(Android.Gms.Maps.GoogleMap map, LatLng position, BitmapDescriptor icon) { _map = map; Position = position; Icon = icon; }
        public LatLng Position { get; }
        public BitmapDescriptor Icon { get; }
        public void Remove() => _map.Markers.Remove(this);
    }

    public class CameraPosition : Java.Lang.Object
    {
        CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public float Zoom { get; }

        public static Builder InvokeBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            LatLng _target;
            float _zoom;
            public Builder Target(LatLng location) { _target = location; return this; }
            public Builder Zoom(float zoom) { _zoom = zoom; return this; }
            /// <summary>
            /// A null target is accepted here and the zoom stays 0 unless it is set; Play Services
            /// refuses a camera position that has no target.
            /// </summary>
            public CameraPosition Build() => new CameraPosition(_target, _zoom);
        }
    }
}
