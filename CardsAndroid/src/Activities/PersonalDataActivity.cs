/*
 * Edits the personal part of a card and hands it back as the activity result. The personal data
 * model and the social network list arrive as intent extras. The photos are copied from
 * EditActivity.ImagesList into TempPhotos. Text edits, address results, typed links and photo
 * crops all set _changedSomething, and while it is set, back asks before closing. The address and
 * crop screens report back through OnActivityResult, and _cropPosition carries a crop's target
 * between the start of a crop and its result. Save validates the form, writes the trimmed fields
 * into the model, publishes the photos to EditActivity and returns the model as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Adapters;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Interfaces;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Helper;
using CardsPCL.Localization;
using CardsPCL.Models;
using CardsPCL.Validators;
using Com.Yalantis.Ucrop;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using SocialNetworkModel = CardsAndroid.Models.SocialNetworkModel;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// The personal part of a card: names, contacts, address, social networks and the photo
    /// gallery. The edited form goes back to EditActivity as the result.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PersonalDataActivity : BaseActivity, IImageCropableActivity
    {
        /// <summary>
        /// The photos being edited, without the adapter's "add" tile at index 0.
        /// </summary>
        public static List<AttachmentAndroidModel> TempPhotos { get; set; } = new List<AttachmentAndroidModel>();

        /// <summary>
        /// Deserialized from the intent extra, edited in place by Save and by address results, then
        /// serialized back as the result.
        /// </summary>
        private PersonalDataModel _personalData;
        /// <summary>
        /// The same objects the link inputs write into, so their UsersUrl values always hold the
        /// latest typed text.
        /// </summary>
        private List<SocialNetworkModel> _networks;
        /// <summary>
        /// Its Photos list holds null at index 0 for the add tile, so each of its indices is one
        /// higher than the matching TempPhotos index.
        /// </summary>
        private PersonalImageAdapter _imageAdapter;
        /// <summary>
        /// Edit texts keyed by their view id. FieldText and the phone loop look ids up here, so
        /// InitField must register an id before it is read, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, EditText> _fields = new Dictionary<int, EditText>();
        private TextView _addressTv;
        /// <summary>
        /// 0 means the next crop result appends a photo, and a positive value is the adapter
        /// position to replace. It is reset to 0 after every crop result.
        /// </summary>
        private int _cropPosition;
        /// <summary>
        /// Set by any edit. Back asks for confirmation only while it is true.
        /// </summary>
        private bool _changedSomething;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_personal_data);
            _alertBuilder = new AlertDialog.Builder(this);

            // "{}" gives an empty model when no extra was passed. The default Location means the
            // address screen and ShowAddress are always given an object.
            _personalData = JsonConvert.DeserializeObject<PersonalDataModel>(Intent.GetStringExtra(ActivityResultExtraNames.CardDataModel) ?? "{}");
            _personalData.Location ??= new LocationModel();
            _networks = this.GetListOfNetworksFromIntent(ActivityResultExtraNames.PersonalSocialModels);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("personalData");
            InitField(Resource.Id.surnameTil, Resource.Id.surnameEt, "surname", _personalData.MySurname);
            InitField(Resource.Id.nameTil, Resource.Id.nameEt, "name", _personalData.MyName);
            InitField(Resource.Id.middleNameTil, Resource.Id.middleNameEt, "middleName", _personalData.MyMiddlename);
            InitField(Resource.Id.positionTil, Resource.Id.positionEt, "position", _personalData.MyPosition);
            InitField(Resource.Id.mobilePhoneTil, Resource.Id.mobilePhoneEt, "mobilePhone", _personalData.MyPhone);
            InitField(Resource.Id.homePhoneTil, Resource.Id.homePhoneEt, "homePhone", _personalData.MyHomePhone);
            InitField(Resource.Id.emailTil, Resource.Id.emailEt, "email", _personalData.MyEmail);
            InitField(Resource.Id.siteTil, Resource.Id.siteEt, "personalSite", _personalData.MySite);
            InitField(Resource.Id.birthdayTil, Resource.Id.birthdayEt, "birthday", _personalData.MyBirthDate);
            InitField(Resource.Id.degreeTil, Resource.Id.degreeEt, "degree", _personalData.MyDegree);
            // Runs after InitField, because it reads both phone inputs from _fields.
            foreach (var phoneEt in new[] { _fields[Resource.Id.mobilePhoneEt], _fields[Resource.Id.homePhoneEt] })
            {
                // Each handler uses its own iteration variable, so each one formats the field it
                // is attached to.
                phoneEt.TextChanged += (s, e) => EditTextHelper.OnPhoneChanged(phoneEt, phoneEt.Text ?? string.Empty);
            }

            FindViewById<TextView>(Resource.Id.homeAddressTv).Text = TranslationHelper.GetString("homeAddress");
            _addressTv = FindViewById<TextView>(Resource.Id.addressTv);
            ShowAddress(_addressTv, _personalData.Location);
            FindViewById<Button>(Resource.Id.addressBn).Text = TranslationHelper.GetString("change");
            // The current Location object is sent to the address screen, and the new one comes
            // back in OnActivityResult under ActivityRequestCodes.Address.
            FindViewById<Button>(Resource.Id.addressBn).Click += (s, e) => OpenAddress(this, _personalData.Location, false);

            FindViewById<TextView>(Resource.Id.socialNetworksTv).Text = TranslationHelper.GetString("socialNetworks");
            // The callback marks the screen as changed whenever a link is typed.
            InitSocialNetworks(this, FindViewById<LinearLayout>(Resource.Id.socialNetworksLl), _networks, () => _changedSomething = true);

            InitPhotos();

            var saveBn = FindViewById<Button>(Resource.Id.saveBn);
            saveBn.Text = TranslationHelper.GetString("save");
            saveBn.Click += (s, e) => Save();
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
        }

        public override void OnBackPressed()
        {
            if (_changedSomething)
            {
                // One button of the alert does nothing. The other calls Finish, which closes the
                // screen without setting a result.
                AlertTemplate.ShowBackAlert(_alertBuilder, AlertTemplate.EmptyAction, (s, e) => Finish());
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Crop results replace or add a photo; the address screen returns the address; any other
        /// result is a picked or taken picture, which goes to the cropper first.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (requestCode == ActivityRequestCodes.Address)
                {
                    // A cancelled or empty address result leaves the location and the changed flag
                    // as they were.
                    if (resultCode == Result.Ok && data != null)
                    {
                        _personalData.Location = JsonConvert.DeserializeObject<LocationModel>(data.GetStringExtra(ActivityResultExtraNames.Location));
                        ShowAddress(_addressTv, _personalData.Location);
                        _changedSomething = true;
                    }

                    return;
                }

                // A cancelled crop has no output uri, so the photos stay unchanged, but
                // _cropPosition is still reset.
                if (requestCode == UCrop.RequestCrop)
                {
                    var uri = data == null ? null : UCrop.GetOutput(data);
                    if (uri != null)
                    {
                        SetPhoto(NativeMethods.GetAttachmentFromLocal(uri.Path));
                    }

                    // Crops of newly picked pictures do not set a position, so they rely on this 0
                    // to append.
                    _cropPosition = 0;
                    return;
                }

                ImageViewHelper.OnPhotoSwitchClick(this, resultCode, data);
            }
            catch (ImageFormatException)
            {
                // A picture in an unsupported format gets its own message.
                AlertTemplate.ShowInfoAlert(_alertBuilder, TranslationHelper.GetString("wrongImageFormat"));
            }
            catch (Exception ex)
            {
                // Every other failure is logged and shown as a generic short toast.
                _logger.Error(ex, "PersonalDataActivity.OnActivityResult error");
                Toast.MakeText(this, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Short)?.Show();
            }
        }

        /// <summary>
        /// Called by the photo adapter to edit photo number position (1-based, after the add tile).
        /// </summary>
        public void StartCropActivity(Android.Net.Uri uri, BaseActivity context, int position)
        {
            // Stored now because the crop result arrives later in OnActivityResult, and SetPhoto
            // reads it there.
            _cropPosition = position;
            ImageViewHelper.StartCropActivity(context, uri);
        }

        private void InitPhotos()
        {
            // A new list with the same items. Edits here leave EditActivity's list alone until
            // Save.
            TempPhotos = new List<AttachmentAndroidModel>(EditActivity.ImagesList);
            // The adapter gets its own list that starts with null. For example, TempPhotos [A, B]
            // becomes [null, A, B], so adapter position 2 is TempPhotos[1].
            _imageAdapter = new PersonalImageAdapter(new List<AttachmentAndroidModel> { null }.Concat(TempPhotos).ToList(), this);
            if (EditActivity.IsCompanyReadOnly)
            {
                _imageAdapter.Disable();
            }

            var photosRv = FindViewById<RecyclerView>(Resource.Id.photosRv);
            photosRv.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            photosRv.SetAdapter(_imageAdapter);
        }

        private void SetPhoto(AttachmentAndroidModel photo)
        {
            // Both lists change together so they stay aligned. For example, _cropPosition 2
            // replaces Photos[2] and TempPhotos[1], while 0 appends to both.
            if (_cropPosition > 0)
            {
                _imageAdapter.Photos[_cropPosition] = photo;
                TempPhotos[_cropPosition - 1] = photo;
            }
            else
            {
                _imageAdapter.Photos.Add(photo);
                TempPhotos.Add(photo);
            }

            _changedSomething = true;
            _imageAdapter.NotifyDataSetChanged();
        }

        private void InitField(int layoutId, int editTextId, string hintKey, string value)
        {
            FindViewById<TextInputLayout>(layoutId).Hint = TranslationHelper.GetString(hintKey);
            var editText = FindViewById<EditText>(editTextId);
            // The text is set before the handler is attached, so filling in the stored value does
            // not mark the screen as changed.
            editText.Text = value;
            editText.TextChanged += (s, e) => _changedSomething = true;
            // If an id is registered again, the later edit text replaces the earlier one.
            _fields[editTextId] = editText;
        }

        /// <summary>
        /// Trimmed, and null when the view's text is null.
        /// </summary>
        private string FieldText(int editTextId) => _fields[editTextId].Text?.Trim();

        private void Save()
        {
            var email = FieldText(Resource.Id.emailEt);
            var birthday = FieldText(Resource.Id.birthdayEt);
            // The checks run in order and only the first failure is reported. Empty optional
            // fields pass. For example, an empty name together with a bad email shows only the
            // enterName message.
            var error = string.IsNullOrEmpty(FieldText(Resource.Id.nameEt)) ? TranslationHelper.GetString("enterName")
                : string.IsNullOrEmpty(FieldText(Resource.Id.surnameEt)) ? TranslationHelper.GetString("enterSurname")
                : PhoneIsWrong(FieldText(Resource.Id.mobilePhoneEt)) ? TranslationHelper.GetString("mobilePhoneIncorrect")
                : PhoneIsWrong(FieldText(Resource.Id.homePhoneEt)) ? TranslationHelper.GetString("homePhoneIncorrect")
                : !string.IsNullOrEmpty(email) && !EmailValidator.IsValidEmail(email) ? TranslationHelper.GetString("emailIncorrect")
                : !string.IsNullOrEmpty(birthday) && !DateValidator.BirthdateIsValid(birthday, out _) ? TranslationHelper.GetString("wrongDataFormat")
                : null;
            if (error != null)
            {
                Toast.MakeText(this, error, ToastLength.Short)?.Show();
                return;
            }

            // Runs only after the field checks pass. The validator shows its own alert, and links
            // checked before a failing one have already been rewritten.
            if (!ValidateSocialNetworks(_networks))
            {
                return;
            }

            _personalData.MySurname = FieldText(Resource.Id.surnameEt);
            _personalData.MyName = FieldText(Resource.Id.nameEt);
            _personalData.MyMiddlename = FieldText(Resource.Id.middleNameEt);
            _personalData.MyPosition = FieldText(Resource.Id.positionEt);
            _personalData.MyPhone = FieldText(Resource.Id.mobilePhoneEt);
            _personalData.MyHomePhone = FieldText(Resource.Id.homePhoneEt);
            _personalData.MyEmail = email;
            _personalData.MySite = FieldText(Resource.Id.siteEt);
            _personalData.MyBirthDate = birthday;
            _personalData.MyDegree = FieldText(Resource.Id.degreeEt);
            // Published to EditActivity only on save, as a copy, so later changes to TempPhotos do
            // not reach it.
            EditActivity.ImagesList = new List<AttachmentAndroidModel>(TempPhotos);

            var intent = new Intent();
            // The result uses the same extra key the data arrived under. The networks go in
            // through their own extension method.
            intent.PutExtra(ActivityResultExtraNames.CardDataModel, JsonConvert.SerializeObject(_personalData));
            intent.PutExtrasSocialNetworks(_networks);
            SetResult(Result.Ok, intent);
            Finish();
        }

        /// <summary>
        /// An empty phone is allowed; PhoneValidator.IsValid is false for a phone of a wrong length.
        /// </summary>
        internal static bool PhoneIsWrong(string phone) => !string.IsNullOrEmpty(phone) && !PhoneValidator.IsValid(phone);

        /// <summary>
        /// One input per network; the link typed goes straight into its model.
        /// </summary>
        internal static void InitSocialNetworks(Activity activity, LinearLayout container, List<SocialNetworkModel> networks, Action onChanged)
        {
            // Adds one inflated row per network in list order, and adds nothing for an empty list.
            // Each row is inflated unattached and then added explicitly.
            foreach (var network in networks)
            {
                var row = LayoutInflater.From(activity).Inflate(Resource.Layout.social_network_item, container, false);
                row.FindViewById<TextInputLayout>(Resource.Id.socialNetworkTil).Hint = network.SocialNetworkName;
                var editText = row.FindViewById<EditText>(Resource.Id.socialNetworkEt);
                editText.Text = network.UsersUrl;
                // Each change writes the trimmed text into the model at once, so no separate read
                // is needed on save.
                editText.TextChanged += (s, e) =>
                {
                    network.UsersUrl = editText.Text?.Trim();
                    onChanged();
                };
                container.AddView(row);
            }
        }

        /// <summary>
        /// Each filled link is normalised (a nickname becomes a profile link); the validator shows
        /// the format alert itself for the first invalid one.
        /// </summary>
        internal static bool ValidateSocialNetworks(List<SocialNetworkModel> networks)
        {
            // Blank links are skipped and stay exactly as typed.
            foreach (var network in networks.Where(x => !string.IsNullOrWhiteSpace(x.UsersUrl)))
            {
                var (link, isValid) = HttpsHelper.GetResultLink(network.UsersUrl, new SocialNetworksValidator(), network.SocialNetworkName);
                if (!isValid)
                {
                    return false;
                }

                // A link is replaced by its normalised form only after it passes validation.
                network.UsersUrl = link;
            }

            return true;
        }

        internal static void OpenAddress(Activity activity, LocationModel location, bool isCompany)
        {
            var intent = new Intent(activity, typeof(AddressActivity));
            intent.PutExtra(ActivityResultExtraNames.Location, JsonConvert.SerializeObject(location));
            intent.PutExtra(ActivityResultExtraNames.IsCompany, isCompany);
            // The result goes to the calling activity's OnActivityResult under
            // ActivityRequestCodes.Address.
            activity.StartActivityForResult(intent, ActivityRequestCodes.Address);
        }

        internal static void ShowAddress(TextView addressTv, LocationModel location)
        {
            // Joins the non-blank parts in this order. For example, Country "X" and City "Y" with
            // the rest empty gives "X, Y", and a null location gives an empty string.
            addressTv.Text = string.Join(", ", new[] { location?.Country, location?.Region, location?.City, location?.Address, location?.PostalCode }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
