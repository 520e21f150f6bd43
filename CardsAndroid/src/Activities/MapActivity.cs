/*
 * Lets the user pick a home or company location on a Google map and returns it to the caller as
 * latitude and longitude strings in the activity result. Intent extras supply the committed
 * coordinates, an address to geocode and whether the address belongs to a company. OnResume
 * attaches the map fragment, and OnMapReady then configures the map, locates the device and places
 * the work marker from the coordinates or from the geocoded address. A long press moves the work
 * marker and stores a pending choice, which the apply button commits before leaving. Locating
 * needs a granted permission, and the permission callback resumes the lookup. It also needs
 * location services turned on; otherwise a dialog offers the system settings.
 */
using System.Threading.Tasks;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.PropertyModels;
using CardsAndroid.Tools;
using CardsPCL.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using SolroBex.Common.HTTP.Constants;
using Xamarin.Essentials;
using Debug = System.Diagnostics.Debug;
using static CardsAndroid.Helpers.ToastBuilder;
using static Android.Locations.Criteria;
using static Xamarin.Essentials.Geolocation;
using static Xamarin.Essentials.Permissions;
using static Xamarin.Essentials.Platform;
using Activity = Android.App.Activity;
using Exception = System.Exception;
using Location = Xamarin.Essentials.Location;
using static CardsAndroid.Constants.ActivityResultExtraNames;
using static CardsAndroid.Helpers.ConnectionHelper;
using static Android.Content.PM.Permission;
using static System.Convert;
using static CardsPCL.Localization.TranslationHelper;

namespace CardsAndroid.Activities
{
    [Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class MapActivity : BaseActivity, IOnMapReadyCallback, GoogleMap.IOnMapLongClickListener
    {
        /// <summary>
        /// Null until a fix, so apply before any fix returns no coordinates. GeoLocation may later
        /// set it to null.
        /// </summary>
        private Location _myPosition;
        private GoogleMap _map;
        private RelativeLayout _hintRl, _backRl;
        private Button _okBn, _neverShowBn, _centerPositionBn, _applyAddressBn;
        private TextView _hintTv, _headerTv;
        /// <summary>
        /// Fixed default camera target, set once the map is ready and shown at zoom 4.5 before any
        /// fix or marker exists.
        /// </summary>
        private LatLng _moscowPosition;
        /// <summary>
        /// Zoom used both when centring on the device and when showing the work marker.
        /// </summary>
        private readonly float _zoom = 16;
        private MarkerOptions _myMarker;
        /// <summary>
        /// The work marker on the map. SetWorkMarker and a long press remove it before adding a new
        /// one, so at most one work marker is shown.
        /// </summary>
        private Marker _workMarker;
        /// <summary>
        /// _userMarker is set only after a device fix has been drawn. OnResume and the centre
        /// button treat null as "no fix marked yet".
        /// </summary>
        private BitmapDescriptor _userMarker, _workDescriptor;
        private CameraUpdate _cameraUpdate;
        private readonly ViewClickHandlerBuilder _viewClickHandlerBuilder = new();
        /// <summary>
        /// Committed coordinates as invariant-culture strings. They are seeded from the extras and
        /// returned by OnBackPressed.
        /// </summary>
        private string _latitude, _longitude;
        private string _fullAddressTemp;
        private bool _isCompany;
        /// <summary>
        /// Pending choice taken from the work marker. It becomes the committed pair only when the
        /// apply button is pressed.
        /// </summary>
        private string _latTemporary, _lngTemporary;
        /// <summary>
        /// Set when the runtime permission request is refused. It makes OnMapReady return early and
        /// makes FindLocation show the permission notice instead of locating.
        /// </summary>
        private bool _userDeclinedPermission;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Extras are read before the layout is built because SetTextViewTexts picks the header
            // text from _isCompany.
            if (Intent?.Extras != null)
            {
                GetExtras();
            }
            SetContentView(Resource.Layout.activity_map);
            InitElements();
        }
        private void GetExtras()
        {
            _longitude = Intent.GetStringExtra(
                global::CardsAndroid.Constants.ActivityResultExtraNames.Longitude);
            _latitude = Intent.GetStringExtra(
                global::CardsAndroid.Constants.ActivityResultExtraNames.Latitude);
            _fullAddressTemp = Intent.GetStringExtra(
                global::CardsAndroid.Constants.ActivityResultExtraNames.FullAddress);
            _isCompany = Intent?.GetBooleanExtra(
                global::CardsAndroid.Constants.ActivityResultExtraNames.IsCompany, defaultValue: false)
                         ?? default;
        }
        protected override void OnResume()
        {
            base.OnResume();
            if (!ConnectionCheck(activity: this)) return;
            // Reuses the fragment tagged "map" so a resume does not add a second map. The map is
            // asked for until it is ready, so a resume keeps its markers and the pending choice;
            // a ready map without a fix (e.g. back from the location settings) looks it up again.
            var mapFragment
                = FragmentManager?.FindFragmentByTag(tag: "map") is MapFragment mFragment
                    ? mFragment
                    : InitMapFragment();
            if (_map is null) mapFragment.GetMapAsync(callback: this);
            else if (_userMarker is null && !_userDeclinedPermission) _ = FindLocation();
            InitElements();
            // The hint stays hidden once OnNeverShowClick has stored false in MapHintSettings.
            if (!MapHintSettings.GetShowMapHint())
            {
                _hintRl.Visibility = ViewStates.Gone;
            }
            // For a read-only company address the apply button is disabled and OnMapReady adds no
            // long-press listener, so the committed values cannot change.
            if (_isCompany && EditActivity.IsCompanyReadOnly)
            {
                DisableFields();
            }
            // Handlers are bound here and unbound in OnPause, so the buttons act only while the
            // activity is in the foreground.
            _viewClickHandlerBuilder.Bind();
        }
        private MapFragment InitMapFragment()
        {
            var mapOptions = new GoogleMapOptions()
                .InvokeMapType(GoogleMap.MapTypeNormal)
                .InvokeZoomControlsEnabled(false)
                .InvokeCompassEnabled(true);
            var fragmentTransaction = FragmentManager.BeginTransaction();
            var mapFragment = MapFragment.NewInstance(mapOptions);
            // The "map" tag is what lets OnResume find this fragment again instead of adding
            // another one.
            fragmentTransaction?.Add(Resource.Id.mapFragment, mapFragment, tag: "map");
            fragmentTransaction?.Commit();
            return mapFragment;
        }
        protected override void OnPause()
        {
            base.OnPause();
            _viewClickHandlerBuilder.Unbind();
        }
        public override void OnBackPressed()
        {
            // Returns the committed pair with Result.Ok even when nothing was applied. Leaving by
            // back therefore gives the caller the values it passed, or null for any it did not
            // pass.
            var intent = new Intent();
            intent.PutExtra(name: Longitude, _longitude);
            intent.PutExtra(name: Latitude, _latitude);
            SetResult(Android.App.Result.Ok, intent);
            base.OnBackPressed();
        }
        private void DisableFields()
        {
            _hintRl.Visibility = ViewStates.Gone;
            _applyAddressBn.Enabled = false;
            _applyAddressBn.SetBackgroundColor(color: Resources.GetColor(id: Resource.Color.buttonDisabled));
        }
        /// <summary>
        /// With no committed coordinates it geocodes the address extra; otherwise it parses the
        /// committed pair. Being async void, callers continue without waiting for the lookup.
        /// </summary>
        private async void CheckGeocode()
        {
            if (string.IsNullOrEmpty(value: _latitude) && string.IsNullOrEmpty(value: _longitude))
            {
                await GeocodeAddressAsync(address: _fullAddressTemp);
                return;
            }
            SetWorkMarker(address: default);
        }
        private async Task GeocodeAddressAsync(string address)
        {
            // A blank address means no lookup and no work marker, so the camera keeps its current
            // view.
            if (string.IsNullOrWhiteSpace(value: address)) return;
            IList<Android.Locations.Address> searchAddress;
            try
            {
                searchAddress = await new Android.Locations.Geocoder(context: this)
                                      .GetFromLocationNameAsync(locationName: address, maxResults: 1);
            }
            catch (Java.IO.IOException ioEx)
            {
                // Without the geocoder service or network no work marker is set.
                _logger.Error(exception: ioEx, messageTemplate: "Ошибка геокодирования адреса");
                return;
            }
            // Markers are added on the UI thread. Each result goes through SetWorkMarker, which
            // replaces the previous marker.
            RunOnUiThread(action:
                          () => searchAddress?.ToList().ForEach(action: SetWorkMarker));
        }
        private void SetWorkMarker(Android.Locations.Address address)
        {
            // A geocoded address is used as is; otherwise the committed strings are parsed with
            // the invariant culture. For example, "55.75" and "37.62" become 55.75 and 37.62 even
            // on a locale that writes decimals with commas.
            var searchLocation = address is not null
                                     ? new LatLng(latitude: address.Latitude,
                                                  longitude: address.Longitude)
                                     : new LatLng(latitude: ToDouble(value: _latitude, provider: CultureInfo.InvariantCulture),
                                                  longitude: ToDouble(value: _longitude, provider: CultureInfo.InvariantCulture));
            var cameraPosition = GetSearchCameraPosition(searchLocation: searchLocation);
            // The camera jumps to the marker at zoom 16 without animation.
            _cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            _map.MoveCamera(_cameraUpdate);
            _workDescriptor = BitmapDescriptorFactory.FromResource(Resource.Mipmap.unpressed_marker);
            _workMarker?.Remove();
            var markerOptions = InitMarkerOptions(searchLocation: searchLocation);
            _workMarker = _map.AddMarker(markerOptions);
            // Storing the marker as the pending choice means pressing apply right away confirms
            // the shown marker. For a geocoded address this is how the address becomes
            // coordinates.
            _latTemporary = searchLocation.Latitude.ToString(provider: CultureInfo.InvariantCulture);
            _lngTemporary = searchLocation.Longitude.ToString(provider: CultureInfo.InvariantCulture);
        }
        private MarkerOptions InitMarkerOptions(LatLng searchLocation)
        {
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(searchLocation);
            markerOptions.SetIcon(_workDescriptor);
            return markerOptions;
        }
        private CameraPosition GetSearchCameraPosition(LatLng searchLocation)
        {
            var positionBuilder = CameraPosition.InvokeBuilder();
            positionBuilder.Target(searchLocation);
            positionBuilder.Zoom(_zoom);
            return positionBuilder.Build();
        }
        /// <summary>
        /// Without a marked fix the button starts a new location lookup instead of moving the
        /// camera.
        /// </summary>
        private async void OnCenterPositionBnClick(object sender, EventArgs e)
        {
            if (_userMarker is null)
            {
                await FindLocation();
                return;
            }
            var positionBuilder = CameraPosition.InvokeBuilder();
            var cameraTarget = new LatLng(latitude: _myPosition.Latitude,
                                          longitude: _myPosition.Longitude);
            positionBuilder.Target(cameraTarget);
            positionBuilder.Zoom(_zoom);
            var cameraPosition = positionBuilder.Build();
            _cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            _map.MoveCamera(_cameraUpdate);
        }
        private void InitElements()
        {
            FindViews();
            SetTextViewTexts();
            SetTypefaces();
            // Each button is registered with its handler here; the builder attaches them in Bind.
            _viewClickHandlerBuilder
               .Add(_okBn, (s, e) => _hintRl.Visibility = ViewStates.Gone)
               .Add(_neverShowBn, OnNeverShowClick)
               .Add(_backRl, (s, e) => OnBackPressed())
               .Add(_centerPositionBn, OnCenterPositionBnClick)
               .Add(_applyAddressBn, OnApplyAddressClick);
        }
        private void FindViews()
        {
            _hintRl = FindViewById<RelativeLayout>(Resource.Id.mapHintRL);
            _backRl = FindViewById<RelativeLayout>(Resource.Id.closeActivityRl);
            _okBn = FindViewById<Button>(Resource.Id.okBn);
            _neverShowBn = FindViewById<Button>(Resource.Id.neverShowBn);
            _centerPositionBn = FindViewById<Button>(Resource.Id.centerPositionBn);
            _applyAddressBn = FindViewById<Button>(Resource.Id.applyAddress);
            _hintTv = FindViewById<TextView>(Resource.Id.hintTv);
            _headerTv = FindViewById<TextView>(Resource.Id.mainHeader);
        }
        private void SetTextViewTexts()
        {
            // Texts come from the shared translation helper by key, and the header depends on
            // whether the address is a company one.
            _hintTv.Text = TranslationHelper.GetString("holdFingerToPutMarker");
            _neverShowBn.Text = TranslationHelper.GetString("neverShowAgain");
            _headerTv.Text = _isCompany
                                 ? TranslationHelper.GetString("companyAddress")
                                 : TranslationHelper.GetString("homeAddress");
            _applyAddressBn.Text = TranslationHelper.GetString("confirmAddress");
        }
        private void SetTypefaces()
        {
            // The typeface is loaded from the app assets by file name and applied to every
            // text-bearing view found above.
            var typeface = Typeface.CreateFromAsset(mgr: Assets, path: "FiraSansRegular.ttf");
            _hintTv.SetTypeface(tf: typeface, style: TypefaceStyle.Normal);
            _neverShowBn.SetTypeface(tf: typeface, style: TypefaceStyle.Normal);
            _headerTv.SetTypeface(tf: typeface, style: TypefaceStyle.Normal);
            _applyAddressBn.SetTypeface(tf: typeface, style: TypefaceStyle.Normal);
            _okBn.SetTypeface(tf: typeface, style: TypefaceStyle.Normal);
        }
        /// <summary>
        /// The pending marker takes precedence, then the device fix. If neither exists, both
        /// committed values become null before the activity returns.
        /// </summary>
        private void OnApplyAddressClick(object s, EventArgs e)
        {
            if (!string.IsNullOrEmpty(value: _latTemporary) && !string.IsNullOrEmpty(value: _lngTemporary))
            {
                _latitude = _latTemporary;
                _longitude = _lngTemporary;
            }
            else
            {
                _latitude = _myPosition?.Latitude.ToString(provider: CultureInfo.InvariantCulture);
                _longitude = _myPosition?.Longitude.ToString(provider: CultureInfo.InvariantCulture);
            }
            OnBackPressed();
        }
        private void OnNeverShowClick(object s, EventArgs e)
        {
            _hintRl.Visibility = ViewStates.Gone;
            MapHintSettings.InsertMapHint(false);
        }
        private void SetMoscowDefaultCameraPos()
        {
            var positionBuilder = CameraPosition.InvokeBuilder();
            // Both strings are parsed with the invariant culture, so the dot is always read as the
            // decimal separator.
            _moscowPosition = new LatLng(latitude: ToDouble(value: "55.753344",
                                                            provider: CultureInfo.InvariantCulture),
                                         longitude: ToDouble(value: "37.622210",
                                                             provider: CultureInfo.InvariantCulture));
            positionBuilder.Target(_moscowPosition);
            positionBuilder.Zoom(4.5f);
            var cameraPosition = positionBuilder.Build();
            _cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            _map.MoveCamera(_cameraUpdate);
        }
        /// <summary>
        /// After a refused permission the map is not stored. _map stays null, so the next OnResume
        /// asks for it again through GetMapAsync.
        /// </summary>
        public async void OnMapReady(GoogleMap map)
        {
            if (_userDeclinedPermission || map is null)
            {
                return;
            }
            _map = map;
            _map.UiSettings.ZoomControlsEnabled = false;
            _map.UiSettings.CompassEnabled = true;
            if (!_isCompany || !EditActivity.IsCompanyReadOnly)
            {
                _map.SetOnMapLongClickListener(this);
            }
            // The default view is shown first so the map has a position while locating waits for
            // permission or the timeout.
            SetMoscowDefaultCameraPos();
            _map.MoveCamera(_cameraUpdate);
            // Locating is awaited first; the work marker is placed afterwards, so its camera move
            // follows any centring on the device.
            await FindLocation();
            CheckGeocode();
        }
        private async Task FindLocation()
        {
            // If permission is missing, a request has already been started and locating resumes
            // from OnRequestPermissionsResult. The notice is shown here only after a refusal.
            if (!await CheckLocationPermission())
            {
                if (_userDeclinedPermission)
                {
                    ShowPermissionNeeded(context: this);
                }
                return;
            }
            await CheckLocationOn();
        }
        /// <summary>
        /// Maps the Xamarin.Essentials failures: an unsupported feature, a missing permission or
        /// any other error is logged. Disabled location services open the settings dialog instead.
        /// </summary>
        private async Task CheckLocationOn()
        {
            try
            {
                await GeoLocation();
            }
            catch (FeatureNotSupportedException fnsEX)
            {
                _logger.Error(exception: fnsEX, messageTemplate: "Определение местоположения не поддерживается на устройстве");
            }
            catch (FeatureNotEnabledException)
            {
                TurnGpsOn();
            }
            catch (PermissionException pEx)
            {
                _logger.Error(exception: pEx, messageTemplate: "Отсутствует необходимое разрешение для работы с местоположением");
            }
            catch (Exception ex)
            {
                _logger.Error(exception: ex, messageTemplate: "Неизвестная ошибка при работе с местоположением");
            }
        }
        /// <summary>
        /// The dialog cannot be cancelled outside its buttons. Only the button labelled with the
        /// "yes" text acts, opening the system location source settings.
        /// </summary>
        public void TurnGpsOn()
        {
            var alertDialog = new Android.App.AlertDialog.Builder(this);
            alertDialog.SetTitle(TranslationHelper.GetString("locationServicesDisabled"));
            alertDialog.SetMessage(TranslationHelper.GetString("turnThemOnQuestion"));
            alertDialog.SetCancelable(false);
            alertDialog.SetPositiveButton(TranslationHelper.GetString("no"), (sender1, e1) => { });
            alertDialog.SetNegativeButton(TranslationHelper.GetString("yes"), (sender1, e1) =>
            {
                Intent enableIntent = new("android.settings.LOCATION_SOURCE_SETTINGS");
                StartActivity(enableIntent);
            });
            var alert = alertDialog.Create();
            alert.Show();
        }
        public async Task GeoLocation()
        {
            // The last known position gives a quick value, which is then replaced by a fresh
            // high-accuracy fix requested within the configured timeout. If the fresh request
            // yields null, no device marker is drawn.
            _myPosition = await GetLastKnownLocationAsync();
            var request = new GeolocationRequest(GeolocationAccuracy.High,
                                                 TimeSpan.FromSeconds(Timeouts.LocationRequestTimeout));
            var cts = new CancellationTokenSource();
            _myPosition = await GetLocationAsync(request, cts.Token);
            if (_myPosition is not null)
            {
                SetMyMarker();
            }
        }
        private void SetMyMarker()
        {
            // Map objects are touched only on the UI thread, so the marker work is posted there.
            RunOnUiThread(
                action: () =>
                {
                    // Before the map is ready there is nothing to mark; OnMapReady locates again.
                    if (_map is null) return;
                    var position = new LatLng(latitude: _myPosition.Latitude,
                                              longitude: _myPosition.Longitude);
                    _myMarker = new MarkerOptions();
                    _myMarker.SetPosition(position);
                    _userMarker = BitmapDescriptorFactory.FromResource(Resource.Mipmap.pressed_icon);
                    _myMarker.SetIcon(_userMarker);
                    _map.AddMarker(_myMarker);
                    // The camera centres on the device only when the caller passed neither an
                    // address nor coordinates, so a location the caller supplied stays in view.
                    if (string.IsNullOrWhiteSpace(value: _fullAddressTemp) && string.IsNullOrEmpty(value: _latitude) &&
                        string.IsNullOrEmpty(value: _longitude))
                    {
                        OnCenterPositionBnClick(sender: null, e: null);
                    }
                });
        }
        /// <summary>
        /// Returns true only when permission is already granted. Otherwise it asks and returns
        /// false, so the caller stops and waits for the permission callback.
        /// </summary>
        private async Task<bool> CheckLocationPermission()
        {
            var permissionStatus = await CheckStatusAsync<LocationWhenInUse>();
            if (permissionStatus == PermissionStatus.Granted) return true;
            try
            {
                // The result of the Essentials prompt is not used; a failure is only logged.
                await RequestAsync<LocationWhenInUse>();
            }
            catch (Exception e)
            {
                _logger.Error(exception: e,
                              messageTemplate: "Ошибка получения разрешения доступа к местоположению");
            }
            if (!_userDeclinedPermission)
            {
                RequestRuntimePermissions();
            }
            return false;
        }
        private void RequestRuntimePermissions()
        {
            // Before API 23 location permissions are granted at install, so no runtime request is
            // made.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M) return;
            // The request is skipped when fine or coarse location is granted together with the
            // mock-location permission.
            if ((CheckSelfPermission(permission: Manifest.Permission.AccessFineLocation) == Granted ||
                 CheckSelfPermission(permission: Manifest.Permission.AccessCoarseLocation) == Granted) &&
                CheckSelfPermission(permission: Manifest.Permission.AccessMockLocation) == Granted) return;
            string[] permissions =
            {
                Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation,
                Manifest.Permission.AccessMockLocation
            };
            // This request code is the one OnRequestPermissionsResult checks before acting.
            ActivityCompat.RequestPermissions(this, permissions, StatusCodes.requestPermissionCode);
        }
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions,
                                                              [GeneratedEnum] Permission[] grantResults)
        {
            // The result is forwarded to Xamarin.Essentials first so its pending RequestAsync can
            // complete. Only this activity's own request code is handled after that.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode != StatusCodes.requestPermissionCode) return;
            // Indexes 0 and 1 are fine and coarse location, in the order of the array in
            // RequestRuntimePermissions; either one is enough to start locating.
            if (grantResults.Length > 0 && (grantResults[0] == Granted || grantResults[1] == Granted))
                await CheckLocationOn();
            else _userDeclinedPermission = true;
        }
        /// <summary>
        /// Registered only when the address is editable. It replaces the work marker like
        /// SetWorkMarker does, but leaves the camera where the user pressed.
        /// </summary>
        void GoogleMap.IOnMapLongClickListener.OnMapLongClick(LatLng point)
        {
            _workDescriptor = BitmapDescriptorFactory.FromResource(Resource.Mipmap.unpressed_marker);
            _workMarker?.Remove();
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(point);
            markerOptions.SetIcon(_workDescriptor);
            _workMarker = _map.AddMarker(markerOptions);
            // The invariant culture writes '.' as the decimal separator, matching how
            // SetWorkMarker parses committed values.
            _latTemporary = point.Latitude.ToString(provider: CultureInfo.InvariantCulture).Replace(oldChar: ',', newChar: '.');
            _lngTemporary = point.Longitude.ToString(provider: CultureInfo.InvariantCulture).Replace(oldChar: ',', newChar: '.');
        }
    }
}
