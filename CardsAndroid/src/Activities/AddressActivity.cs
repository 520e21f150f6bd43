/*
 * Lets the user edit one postal address and optional map coordinates, held in a LocationModel that
 * arrives as a JSON extra and goes back as JSON when the user confirms. The model is the shared
 * state. FillFields copies it into the edit texts on each resume, and ApplyVariables copies the
 * text fields back on pause and before the map or confirm actions. Coordinates picked on
 * MapActivity come back through OnActivityResult, which may reverse-geocode them into the model
 * and then into the fields. The _changedSomething flag makes back navigation ask before leaving.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using Google.Android.Material.TextField;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Android.Graphics.Typeface;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AddressActivity : Activity
    {
        /// <summary>
        /// View holder for the seven edit texts and their layouts. Its properties stay null until
        /// InitElements calls FieldsInit, so OnCreate must finish before OnResume fills or binds
        /// them.
        /// </summary>
        private readonly AddressFields _addressFields = new AddressFields();
        /// <summary>
        /// Never null once GetExtras has run, because a missing or unreadable extra is replaced by
        /// an empty model.
        /// </summary>
        private LocationModel _locationModel;
        /// <summary>
        /// Set to true by any text change while handlers are bound and by new coordinates from the
        /// map. It is cleared on create and on confirm. When true, OnBackPressed asks before
        /// leaving.
        /// </summary>
        private bool _changedSomething;
        /// <summary>
        /// Chooses the header text and is passed on to the map screen.
        /// </summary>
        private bool _isCompany;
        private TextView _headerTv;
        private Button _resetBn;
        private Button _mapAddressBn;
        private Button _applyAddressBn;
        private Button _coordsRemoveBn;
        private RelativeLayout _backRl;
        /// <summary>
        /// One builder is reused for every dialog this screen shows.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog.Builder _alertBuilder;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run before InitElements, because InitHeaderTv reads _isCompany to pick the
            // header text.
            GetExtras();
            SetContentView(Resource.Layout.activity_address);
            _alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            InitElements();
            _changedSomething = false;
        }

        private void GetExtras()
        {
            var locationModelJson = Intent?.GetStringExtra(ActivityResultExtraNames.Location);
            _locationModel = !string.IsNullOrEmpty(locationModelJson)
                 ? JsonConvert.DeserializeObject<LocationModel>(locationModelJson)
                 : null;

            // Also covers JSON that deserializes to null, such as the literal null.
            _locationModel ??= new LocationModel();

            // Falls back to false when there is no intent or no such extra.
            _isCompany = Intent?.GetBooleanExtra(ActivityResultExtraNames.IsCompany, false) ?? false;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only the coordinate request with an OK result is handled; cancelled map visits
            // change nothing.
            if (requestCode == ActivityRequestCodes.Coordinates && resultCode == Result.Ok)
            {
                // Either extra is enough. A missing one is stored as null, and
                // ReverseGeocodeToModelAsync then skips geocoding because it needs both.
                if (data.HasExtra(ActivityResultExtraNames.Latitude) || data.HasExtra(ActivityResultExtraNames.Longitude))
                {
                    _locationModel.Latitude = data.GetStringExtra(ActivityResultExtraNames.Latitude);
                    _locationModel.Longitude = data.GetStringExtra(ActivityResultExtraNames.Longitude);
                    _changedSomething = true;

                    AddressChangeRequest();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Fields are filled before handlers are bound, so filling them does not mark the
            // screen as changed.
            FillFields();
            BindHandlers();
        }

        /// <summary>
        /// Handlers are detached on every pause and attached again on every resume, which keeps
        /// each one subscribed exactly once. The edited fields are copied into the model, so the
        /// fill on resume shows them again.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            UnbindHandlers();
            ApplyVariables();
        }

        private void BindHandlers()
        {
            _backRl.Click += OnBackRlOnClick;
            _resetBn.Click += ShowResetAlert;
            _mapAddressBn.Click += OnMapAddressBnClick;
            _applyAddressBn.Click += OnApplyAddressBnClick;
            _coordsRemoveBn.Click += RemoveCoordsQuestion;

            foreach (var editText in _addressFields.AllEditTexts)
            {
                editText.TextChanged += ChangedSomethingToTrue;
            }
        }

        private void UnbindHandlers()
        {
            _backRl.Click -= OnBackRlOnClick;
            _resetBn.Click -= ShowResetAlert;
            _mapAddressBn.Click -= OnMapAddressBnClick;
            _applyAddressBn.Click -= OnApplyAddressBnClick;
            _coordsRemoveBn.Click -= RemoveCoordsQuestion;

            foreach (var editText in _addressFields.AllEditTexts)
            {
                editText.TextChanged -= ChangedSomethingToTrue;
            }
        }

        private void OnBackRlOnClick(object s, EventArgs e)
        {
            OnBackPressed();
        }

        private void OnMapAddressBnClick(object s, EventArgs e)
        {
            // City and detail address are joined with a space as the search text for the map; for
            // example "Berlin" and "Main St 5" become "Berlin Main St 5". The model keeps the detail
            // address alone.
            ApplyVariables();
            var searchAddress = _addressFields.CityEt.Text + " " + _addressFields.DetailAddressEt.Text;
            var intent = new Intent(this, typeof(MapActivity));
            // The map gets the current coordinates, the joined search text and the company flag.
            // Its answer arrives in OnActivityResult under the same request code.
            intent.PutExtrasToMap(_locationModel.Longitude, _locationModel.Latitude, searchAddress, _isCompany);
            StartActivityForResult(intent, ActivityRequestCodes.Coordinates);

        }

        private void OnApplyAddressBnClick(object s, EventArgs e)
        {
            ApplyVariables();
            // Cleared before OnBackPressed so the screen closes at once with the OK result instead
            // of showing the discard alert.
            _changedSomething = false;
            var backIntent = new Intent();
            // The model, not the fields, is returned, so the coordinates set by the map travel
            // back with the text fields.
            var locationModel = JsonConvert.SerializeObject(_locationModel);
            backIntent.PutExtra(ActivityResultExtraNames.Location, locationModel);
            SetResult(Result.Ok, backIntent);
            OnBackPressed();
        }

        private void ChangedSomethingToTrue(object s, Android.Text.TextChangedEventArgs e)
        {
            _changedSomething = true;
        }

        private void FillFields()
        {
            // This strips a leading city out of the stored address first, so the detail field does
            // not show it twice.
            FullAddressFill();

            // Each field is set only when the model value is non-empty, so an empty model value
            // leaves the field's current text unchanged.
            if(!string.IsNullOrEmpty(_locationModel?.Country))
            {
                _addressFields.CountryEt.Text = _locationModel.Country;
            }

            if (!string.IsNullOrEmpty(_locationModel?.City))
            {
                _addressFields.CityEt.Text = _locationModel.City;
            }

            if (!string.IsNullOrEmpty(_locationModel?.Region))
            {
                _addressFields.RegionEt.Text = _locationModel.Region;
            }

            if (!string.IsNullOrEmpty(_locationModel?.PostalCode))
            {
                _addressFields.IndexEt.Text = _locationModel.PostalCode;
            }

            if (!string.IsNullOrEmpty(_locationModel?.Address))
            {
                _addressFields.DetailAddressEt.Text = _locationModel.Address;
            }

            if (!string.IsNullOrEmpty(_locationModel?.Notes))
            {
                _addressFields.NotationEt.Text = _locationModel.Notes;
            }

            if (!string.IsNullOrEmpty(_locationModel?.Latitude) && !string.IsNullOrEmpty(_locationModel.Longitude))
            {
                // For example, latitude "52.5" and longitude "13.4" show as "N52.5 E13.4". This
                // field is display only: ApplyVariables never reads it back.
                _addressFields.CoordsEt.Text = $"N{_locationModel.Latitude} E{_locationModel.Longitude}";
            }
        }

        private void FullAddressFill()
        {
            // Nothing is removed when the address is blank, the city is empty, or the address does
            // not start with the city and a space.
            if (string.IsNullOrWhiteSpace(_locationModel?.Address) || string.IsNullOrEmpty(_locationModel.City) || !_locationModel.Address.StartsWith(_locationModel.City + " "))
            {
                return;
            }

            // Only the leading city and its space are removed, so a street named after the city
            // keeps its name; for example "Berlin Main St 5" with city "Berlin" becomes "Main St 5".
            _locationModel.Address = _locationModel.Address.Substring(_locationModel.City.Length + 1);
        }

        private async void ReverseValues()
        {
            // The geocoding is awaited, so InitializeReverseValues copies the updated model to the
            // fields.
            await ReverseGeocodeToModelAsync();
            InitializeReverseValues();
        }

        private void AddressChangeRequest()
        {
            // Without a connection nothing is geocoded, but the new coordinates stay in the model.
            if(!ConnectionHelper.ConnectionCheck(this))
            {
                return;
            }

            // The user is asked before any existing data is overwritten, whether it is in the
            // model or in any field, the coordinate field included. "Do not replace" keeps the old
            // address with the new coordinates. With nothing to lose, geocoding starts at once.
            if(_locationModel.IsAnyInfoNotNull || _addressFields.AllEditTexts.Any(x => !string.IsNullOrWhiteSpace(x.Text)))
            {
                AlertTemplate.TwoButtonsAlert(_alertBuilder, TranslationHelper.GetString("changeAddressInAccordanceWithTheMarkedPoint"), 
                    TranslationHelper.GetString("replace"), TranslationHelper.GetString("doNotReplace"), 
                    (s, e) =>
                    {
                        ReverseValues();
                    },
                    AlertTemplate.EmptyAction).Show();
            }
            else
            {
                ReverseValues();
            }
        }

        private async Task ReverseGeocodeToModelAsync()
        {
            if (string.IsNullOrEmpty(_locationModel.Latitude) || string.IsNullOrEmpty(_locationModel.Longitude))
            {
                return;
            }

            // Must run before GetAddressesFromCoordinates, which parses with the invariant
            // culture.
            FormatCoordinates();

            try
            {
                // The geocoder may wait on the network, so it runs off the UI thread.
                var addresses = await Task.Run(GetAddressesFromCoordinates);

                // At most one result is requested. A null or empty result leaves the model
                // unchanged.
                addresses?.ToList().ForEach(WriteAddressToModel);
            }
            catch (Java.IO.IOException)
            {
                // Without the geocoder service the model is left as it is.
            }
        }

        private void WriteAddressToModel(Address address)
        {
            // Every address part is replaced, so a part the geocoder lacks becomes null and clears
            // the old value. Notes and coordinates are not touched.
            _locationModel.Region = address?.AdminArea?.Trim();
            _locationModel.PostalCode = address?.PostalCode?.Trim();
            _locationModel.Country = address?.CountryName?.Trim();
            _locationModel.City = address?.Locality?.Trim();
            _locationModel.Address = address?.Thoroughfare?.Trim();

            // The house number is appended unless it already contains the street name. For
            // example, street "Main St" and number "5" give "Main St 5".
            if (address != null && address.SubThoroughfare != null && address != null && address.Thoroughfare != null && !address.SubThoroughfare.Contains(address.Thoroughfare))
            {
                _locationModel.Address += " " + address.SubThoroughfare;
            }
        }

        private System.Collections.Generic.IEnumerable<Address> GetAddressesFromCoordinates()
        {
            // Expects a dot as the decimal separator, which FormatCoordinates ensures.
            var lat = Convert.ToDouble(_locationModel.Latitude, CultureInfo.InvariantCulture);
            var longitude = Convert.ToDouble(_locationModel.Longitude, CultureInfo.InvariantCulture);
            var geoCoder = new Geocoder(this);

            return geoCoder.GetFromLocation(lat, longitude, 1);
        }

        /// <summary>
        /// Turns a comma decimal into a dot, so "52,5" becomes "52.5" and parses under the
        /// invariant culture.
        /// </summary>
        private void FormatCoordinates()
        {
            _locationModel.Latitude = _locationModel.Latitude.Replace(',', '.');
            _locationModel.Longitude = _locationModel.Longitude.Replace(',', '.');
        }

        private void ResetData()
        {
            // Clears the coordinates too. Clearing non-empty fields fires TextChanged while
            // handlers are bound, which sets _changedSomething.
            _locationModel.Clear();

            foreach (var editText in _addressFields.AllEditTexts)
            {
                editText.Text = null;
            }
        }

        /// <summary>
        /// Copies six trimmed field values into the model. The coordinate field is skipped, because
        /// the model holds the coordinates separately.
        /// </summary>
        private void ApplyVariables()
        {
            _locationModel.Country = _addressFields.CountryEt.Text?.Trim();
            _locationModel.Region = _addressFields.RegionEt.Text?.Trim();
            _locationModel.City = _addressFields.CityEt.Text?.Trim();
            _locationModel.PostalCode = _addressFields.IndexEt.Text?.Trim();
            _locationModel.Notes = _addressFields.NotationEt.Text?.Trim();
            _locationModel.Address = _addressFields.DetailAddressEt.Text?.Trim();
        }

        /// <summary>
        /// Unlike FillFields, an empty model value clears its field here, so stale text is not kept
        /// next to the geocoded address. Notes and coordinates keep their text.
        /// </summary>
        private void InitializeReverseValues()
        {
            _addressFields.CountryEt.Text = !string.IsNullOrEmpty(_locationModel.Country) ? _locationModel.Country : null;
            _addressFields.CityEt.Text = !string.IsNullOrEmpty(_locationModel.City) ? _locationModel.City : null;
            _addressFields.RegionEt.Text = !string.IsNullOrEmpty(_locationModel.Region) ? _locationModel.Region : null;
            _addressFields.IndexEt.Text = !string.IsNullOrEmpty(_locationModel.PostalCode) ? _locationModel.PostalCode : null;
            _addressFields.DetailAddressEt.Text = !string.IsNullOrEmpty(_locationModel.Address) ? _locationModel.Address : null;
        }

        private void InitElements()
        {
            // The font is loaded once and shared by the header and all buttons.
            var typeface = CreateFromAsset(Assets, "FiraSansRegular.ttf");

            InitHeaderTv(typeface);
            InitResetBn(typeface);
            InitMapAddressBn(typeface);
            InitCoordsRemoveBn(typeface);
            InitAddressBn(typeface);

            _backRl = FindViewById<RelativeLayout>(Resource.Id.backRl);
            // Runs last, after the buttons exist, and before OnResume reads AllEditTexts.
            _addressFields.FieldsInit(this);
        }

        private void InitAddressBn(Typeface typeface)
        {
            _applyAddressBn = FindViewById<Button>(Resource.Id.confirmAdressBn);
            _applyAddressBn.Text = TranslationHelper.GetString("confirmAddress");
            _applyAddressBn.SetTypeface(typeface, TypefaceStyle.Normal);
            _applyAddressBn.Text = TranslationHelper.GetString("confirmAddress");
        }

        private void InitCoordsRemoveBn(Typeface typeface)
        {
            _coordsRemoveBn = FindViewById<Button>(Resource.Id.coordsClearBn);
            _coordsRemoveBn.SetTypeface(typeface, TypefaceStyle.Normal);
        }

        private void InitMapAddressBn(Typeface typeface)
        {
            _mapAddressBn = FindViewById<Button>(Resource.Id.mapAddressBn);
            _mapAddressBn.Text = TranslationHelper.GetString("chooseOnMap");
            _mapAddressBn.SetTypeface(typeface, TypefaceStyle.Normal);
            _mapAddressBn.Text = TranslationHelper.GetString("chooseOnMap");
        }

        private void InitResetBn(Typeface typeface)
        {
            _resetBn = FindViewById<Button>(Resource.Id.resetBn);
            _resetBn.Text = TranslationHelper.GetString("reset");
            _resetBn.SetTypeface(typeface, TypefaceStyle.Normal);
        }

        private void InitHeaderTv(Typeface typeface)
        {
            _headerTv = FindViewById<TextView>(Resource.Id.addressTextView);
            // Relies on GetExtras having set _isCompany.
            _headerTv.Text = _isCompany ? TranslationHelper.GetString("companyAddress") : TranslationHelper.GetString("homeAddress");
            _headerTv.SetTypeface(typeface, TypefaceStyle.Normal);
        }

        private void ShowResetAlert(object s, EventArgs e)
        {
            // ResetData runs only through the alert's second action; the first does nothing.
            AlertTemplate.ShowResetAlert(_alertBuilder, AlertTemplate.EmptyAction, (o, args) =>
              {
                  ResetData();
              });
        }

        private void RemoveCoordsQuestion(object sender, EventArgs e)
        {
            // The decision uses the visible coordinate text rather than the model. An empty field
            // gets a hint to pick a point on the map instead.
            if (!string.IsNullOrEmpty(_addressFields.CoordsEt.Text))
            {
                var title = TranslationHelper.GetString("removeCoordsQuestion");
                var cancel = TranslationHelper.GetString("cancel");
                var remove = TranslationHelper.GetString("remove");

                AlertTemplate.TwoButtonsAlert(_alertBuilder, title, cancel, remove,
                    AlertTemplate.EmptyAction,
                    RemoveCoords).Show();
            }
            else
            {
                AlertTemplate.ShowInfoAlert(_alertBuilder, TranslationHelper.GetString("chooseCoordsOnMap"));
            }
        } 

        private void RemoveCoords(object sender, DialogClickEventArgs e)
        {
            // Both the model and the field are cleared, so the coordinates are neither returned
            // nor shown again on the next resume.
            _locationModel.Latitude = null;
            _locationModel.Longitude = null;
            _addressFields.CoordsEt.Text = null;
        }

        public override void OnBackPressed()
        {
            // With unsaved edits, leaving happens only through the alert's second action. No
            // result is set on that path, so the caller's data stays as it was.
            if(_changedSomething)
            {
                AlertTemplate.ShowBackAlert(_alertBuilder, AlertTemplate.EmptyAction, (o, args) =>
                {
                    base.OnBackPressed();
                });

                return;
            }

            base.OnBackPressed();
        }
    }
}
