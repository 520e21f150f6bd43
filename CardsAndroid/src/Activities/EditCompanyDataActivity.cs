/*
 * Edits the company part of a card: it reads a company model and its social networks as JSON from
 * the starting intent, fills nine text fields, and keeps changes in the model, the network list
 * and a logo attachment until Save. Address and logo changes come back through OnActivityResult,
 * from the address screen, the cropper, or a camera or gallery pick that ImageViewHelper hands to
 * SetLogo. Save validates, prepares a changed logo, copies the trimmed fields into the model, sets
 * the static ChangedCompanyData, CroppedResult and LogoId, and returns both JSON extras with
 * Result.Ok. _changedSomething records any edit, so Back can ask before discarding work.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using CardsPCL.Models;
using CardsPCL.Validators;
using Com.Yalantis.Ucrop;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using SocialNetworkModel = CardsAndroid.Models.SocialNetworkModel;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// The company part of a card: its fields, address, social networks and logo. The edited form
    /// goes back to EditActivity as the result; a new logo is left where EditCompanyProcessActivity
    /// uploads it from. Read-only for a corporate card.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditCompanyDataActivity : BaseActivity
    {
        /// <summary>
        /// Set when the company form was saved; only then is the company sent to the server.
        /// </summary>
        public static bool ChangedCompanyData { get; set; }

        /// <summary>
        /// The logo of the company being edited: the downloaded one or the last crop.
        /// </summary>
        public static AttachmentAndroidModel CroppedResult { get; set; }

        /// <summary>
        /// The server id of the logo to keep; null when there is none or it was replaced or removed.
        /// </summary>
        public static int? LogoId { get; set; }

        /// <summary>
        /// Deserialized from the intent in OnCreate; the address result replaces its Location, and
        /// Save writes the trimmed fields into it before returning it as JSON.
        /// </summary>
        private CompanyDataModel _companyData;
        /// <summary>
        /// The same list is passed to InitSocialNetworks, checked by ValidateSocialNetworks and
        /// serialized by Save.
        /// </summary>
        private List<SocialNetworkModel> _networks;
        /// <summary>
        /// Keyed by EditText resource id and filled only by InitField; FieldText, the phone
        /// handlers and the read-only loop all look fields up here, so an id that never went
        /// through InitField throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, EditText> _fields = new Dictionary<int, EditText>();
        private TextView _addressTv;
        private ImageView _logoIv;
        /// <summary>
        /// The logo now shown; null means no logo, which also makes a tap offer camera or gallery
        /// instead of edit or remove.
        /// </summary>
        private AttachmentAndroidModel _logo;
        /// <summary>
        /// Only ever set with |=, so once a crop or a removal has happened it stays true for this
        /// screen, even if an earlier logo is shown again.
        /// </summary>
        private bool _isLogoChanged;
        /// <summary>
        /// Set by typing, a new address, the social network callback and logo changes; only
        /// OnBackPressed reads it.
        /// </summary>
        private bool _changedSomething;

        /// <summary>
        /// Subclasses can override this to show a different header translation.
        /// </summary>
        protected virtual string HeaderKey => "aboutCompany";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_company_data);
            _alertBuilder = new AlertDialog.Builder(this);

            // A missing extra becomes "{}", so the model starts empty instead of null; Location is
            // filled so that ShowAddress and OpenAddress get a non-null location.
            _companyData = JsonConvert.DeserializeObject<CompanyDataModel>(Intent.GetStringExtra(ActivityResultExtraNames.CompanyDataModel) ?? "{}");
            _companyData.Location ??= new LocationModel();
            _networks = this.GetListOfNetworksFromIntent(ActivityResultExtraNames.CompanySocialModels);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString(HeaderKey);
            // Each call sets the hint, the value and a change handler, and registers the EditText
            // in _fields; these calls must run before the phone loop below, which reads from
            // _fields.
            InitField(Resource.Id.companyNameTil, Resource.Id.companyNameEt, "companyName", _companyData.CompanyName);
            InitField(Resource.Id.companyPhoneTil, Resource.Id.companyPhoneEt, "companyPhone", _companyData.CompanyPhone);
            InitField(Resource.Id.corporativePhoneTil, Resource.Id.corporativePhoneEt, "corporativePhone", _companyData.CorporativePhone);
            InitField(Resource.Id.faxTil, Resource.Id.faxEt, "fax", _companyData.Fax);
            InitField(Resource.Id.companyEmailTil, Resource.Id.companyEmailEt, "companyEmail", _companyData.CompanyEmail);
            InitField(Resource.Id.corporativeSiteTil, Resource.Id.corporativeSiteEt, "corporativeSite", _companyData.CorporativeSite);
            InitField(Resource.Id.foundationYearTil, Resource.Id.foundationYearEt, "foundationYear", _companyData.FoundationYear);
            InitField(Resource.Id.linesOfBusinessTil, Resource.Id.linesOfBusinessEt, "linesOfBusiness", _companyData.LinesOfBusiness);
            InitField(Resource.Id.clientsTil, Resource.Id.clientsEt, "clients", _companyData.Clients);
            // The three phone-like fields also run EditTextHelper.OnPhoneChanged on every change,
            // on top of the handler that InitField added.
            foreach (var phoneEt in new[] { _fields[Resource.Id.companyPhoneEt], _fields[Resource.Id.corporativePhoneEt], _fields[Resource.Id.faxEt] })
            {
                phoneEt.TextChanged += (s, e) => EditTextHelper.OnPhoneChanged(phoneEt, phoneEt.Text ?? string.Empty);
            }

            FindViewById<TextView>(Resource.Id.companyAddressTv).Text = TranslationHelper.GetString("companyAddress");
            _addressTv = FindViewById<TextView>(Resource.Id.addressTv);
            PersonalDataActivity.ShowAddress(_addressTv, _companyData.Location);
            var addressBn = FindViewById<Button>(Resource.Id.addressBn);
            addressBn.Text = TranslationHelper.GetString("change");
            // The address screen opens even for a read-only company; OnActivityResult then ignores
            // the address it sends back.
            addressBn.Click += (s, e) => PersonalDataActivity.OpenAddress(this, _companyData.Location, true);

            FindViewById<TextView>(Resource.Id.socialNetworksTv).Text = TranslationHelper.GetString("socialNetworks");
            // The callback only marks the form as changed; the network edits themselves stay in
            // _networks.
            PersonalDataActivity.InitSocialNetworks(this, FindViewById<LinearLayout>(Resource.Id.socialNetworksLl), _networks, () => _changedSomething = true);

            FindViewById<TextView>(Resource.Id.companyLogoTv).Text = TranslationHelper.GetString("companyLogo");
            _logoIv = FindViewById<ImageView>(Resource.Id.logoIv);
            _logoIv.Click += LogoIvOnClick;
            // Shows the shared logo without counting as a change, so opening the screen neither
            // sets _isLogoChanged nor triggers the Back prompt.
            SetLogo(CroppedResult, false);

            var saveBn = FindViewById<Button>(Resource.Id.saveBn);
            saveBn.Text = TranslationHelper.GetString("save");
            saveBn.Click += async (s, e) => await Save();
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();

            var readOnlyTv = FindViewById<TextView>(Resource.Id.readOnlyTv);
            readOnlyTv.Text = TranslationHelper.GetString("isCompanyReadonly");
            readOnlyTv.Visibility = EditActivity.IsCompanyReadOnly ? ViewStates.Visible : ViewStates.Gone;
            // Read-only disables the text fields and hides Save, but the address screen still
            // opens, and a logo tap shows a toast instead of the menu.
            if (EditActivity.IsCompanyReadOnly)
            {
                foreach (var field in _fields.Values)
                {
                    field.Enabled = false;
                }

                saveBn.Visibility = ViewStates.Gone;
            }
        }

        public override void OnBackPressed()
        {
            // Unsaved edits on an editable company ask first; confirming calls Finish without
            // SetResult, so the caller gets no data back.
            if (_changedSomething && !EditActivity.IsCompanyReadOnly)
            {
                AlertTemplate.ShowBackAlert(_alertBuilder, AlertTemplate.EmptyAction, (s, e) => Finish());
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Crop results become the new logo; the address screen returns the address; any other
        /// result is a picked or taken picture, which goes to the cropper first.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (requestCode == ActivityRequestCodes.Address)
                {
                    // The address of a read-only company is only looked at.
                    if (resultCode == Result.Ok && data != null && !EditActivity.IsCompanyReadOnly)
                    {
                        // The returned location replaces the old one as a whole rather than
                        // merging into it.
                        _companyData.Location = JsonConvert.DeserializeObject<LocationModel>(data.GetStringExtra(ActivityResultExtraNames.Location));
                        PersonalDataActivity.ShowAddress(_addressTv, _companyData.Location);
                        _changedSomething = true;
                    }

                    return;
                }

                // A cancelled crop has no data or no output URI and leaves the logo as it was.
                if (requestCode == UCrop.RequestCrop)
                {
                    var uri = data == null ? null : UCrop.GetOutput(data);
                    if (uri != null)
                    {
                        // The cropped file becomes the logo and counts as a change, so Save
                        // prepares it and clears LogoId.
                        SetLogo(NativeMethods.GetAttachmentFromLocal(uri.Path), true);
                    }

                    return;
                }

                // Every other request code, including 0 from the gallery chooser, is treated as a
                // picked or taken picture.
                ImageViewHelper.OnLogoSwitchClick(this, resultCode, data,
                    (bitmap, bytes, fileFormat, formatForServer) => SetLogo(ImageHelper.GetAttachmentFromByteArray(bytes), true),
                    _alertBuilder);
            }
            catch (ImageFormatException)
            {
                // A picture in a format that cannot be used gets its own message; other failures
                // are logged and shown as a short toast.
                AlertTemplate.ShowInfoAlert(_alertBuilder, TranslationHelper.GetString("wrongImageFormat"));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "EditCompanyDataActivity.OnActivityResult error");
                Toast.MakeText(this, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Short)?.Show();
            }
        }

        private void InitField(int layoutId, int editTextId, string hintKey, string value)
        {
            FindViewById<TextInputLayout>(layoutId).Hint = TranslationHelper.GetString(hintKey);
            var editText = FindViewById<EditText>(editTextId);
            // The value is set before the handler below is attached, so the initial fill does not
            // mark the form as changed.
            editText.Text = value;
            editText.TextChanged += (s, e) => _changedSomething = true;
            _fields[editTextId] = editText;
        }

        /// <summary>
        /// Trimmed text, or null when the view has none; empty fields reach the model as empty
        /// strings.
        /// </summary>
        private string FieldText(int editTextId) => _fields[editTextId].Text?.Trim();

        /// <summary>
        /// Passing false only changes what is shown; the change flags are never cleared here, so a
        /// later SetLogo(x, false) cannot undo an earlier change.
        /// </summary>
        private void SetLogo(AttachmentAndroidModel logo, bool isChanged)
        {
            _logo = logo;
            _isLogoChanged |= isChanged;
            _changedSomething |= isChanged;
            if (logo?.Bitmap != null)
            {
                _logoIv.SetImageBitmap(logo.Bitmap);
            }
            else
            {
                // The bitmap is cleared before the default drawable is set, so no earlier bitmap
                // remains on the view.
                _logoIv.SetImageBitmap(null);
                _logoIv.SetImageResource(Resource.Drawable.defaultCompanyLogoIc);
            }
        }

        /// <summary>
        /// Without a logo the tap offers camera or gallery; with one, edit or remove.
        /// </summary>
        private void LogoIvOnClick(object sender, EventArgs e)
        {
            if (EditActivity.IsCompanyReadOnly)
            {
                Toast.MakeText(this, TranslationHelper.GetString("isCompanyReadonly"), ToastLength.Short)?.Show();
                return;
            }

            var popup = new PopupMenu(this, _logoIv);
            if (_logo == null)
            {
                popup.Inflate(Resource.Menu.photo_popup_menu);
                popup.Menu.FindItem(Resource.Id.takePhoto).SetTitle(TranslationHelper.GetString("takePhoto"));
                popup.Menu.FindItem(Resource.Id.uploadFromGal).SetTitle(TranslationHelper.GetString("uploadFromGallery"));
            }
            else
            {
                popup.Inflate(Resource.Menu.edit_popup_menu);
                popup.Menu.FindItem(Resource.Id.editAlt).SetTitle(TranslationHelper.GetString("edit"));
                popup.Menu.FindItem(Resource.Id.removePhoto).SetTitle(TranslationHelper.GetString("remove"));
            }

            popup.MenuItemClick += async (s, args) =>
            {
                switch (args.Item.ItemId)
                {
                    case Resource.Id.editAlt:
                        // Writes the current logo to a file and opens the cropper on it; the
                        // result comes back under UCrop.RequestCrop.
                        ImageViewHelper.StartCropActivity(this, await _nativeMethods.ExportBitmapAndGetUri(_logo));
                        break;
                    case Resource.Id.removePhoto:
                        // Removing counts as a change with no logo, so Save passes null to
                        // PrepareLogo and clears LogoId.
                        SetLogo(null, true);
                        break;
                    default:
                        // Both pickers need the camera and storage permissions; once granted, the
                        // chosen picker opens.
                        var fromCamera = args.Item.ItemId == Resource.Id.takePhoto;
                        if (IsNeedRequestCameraAndImagePermission(action => action()))
                        {
                            // Pending permissions defer the pick to OnPermissionGranted; the
                            // return skips the immediate PickLogo call below.
                            OnPermissionGranted = () => PickLogo(fromCamera);
                            return;
                        }

                        PickLogo(fromCamera);
                        break;
                }
            };
            popup.Show();
        }

        private void PickLogo(bool fromCamera)
        {
            try
            {
                if (fromCamera)
                {
                    // Without a camera app nothing opens and no message is shown here.
                    if (!_pictureMethods.IsThereAnAppToTakePictures(this))
                    {
                        return;
                    }

                    PictureMethods.CameraOrGalleryIndicator = "camera";
                    _pictureMethods.CreateDirectoryForPictures();
                    _pictureMethods.TakeAPicture(this);
                    return;
                }

                // Request code 0 is not UCrop.RequestCrop, so the result goes to ImageViewHelper.
                PictureMethods.CameraOrGalleryIndicator = "gallery";
                var intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
            }
            catch
            {
                // Any exception from either branch, the gallery one included, shows the same
                // camera message.
                Toast.MakeText(this, TranslationHelper.GetString("failedToOpenTheCamera"), ToastLength.Long)?.Show();
            }
        }

        private async System.Threading.Tasks.Task Save()
        {
            var email = FieldText(Resource.Id.companyEmailEt);
            var foundationYear = FieldText(Resource.Id.foundationYearEt);
            // The first failing check wins, in the order name, the three phones, e-mail, then
            // foundation year; e-mail and year are optional, but when given the year must parse
            // and lie between 1 and the current year, so "1999" passes while "0", "abc" or a
            // future year fail.
            var error = string.IsNullOrEmpty(FieldText(Resource.Id.companyNameEt)) ? TranslationHelper.GetString("enterCompanyName")
                : PersonalDataActivity.PhoneIsWrong(FieldText(Resource.Id.companyPhoneEt)) ? TranslationHelper.GetString("companyPhoneIncorrect")
                : PersonalDataActivity.PhoneIsWrong(FieldText(Resource.Id.corporativePhoneEt)) ? TranslationHelper.GetString("corporativePhoneIncorrect")
                : PersonalDataActivity.PhoneIsWrong(FieldText(Resource.Id.faxEt)) ? TranslationHelper.GetString("faxIncorrect")
                : !string.IsNullOrEmpty(email) && !EmailValidator.IsValidEmail(email) ? TranslationHelper.GetString("emailIncorrect")
                : !string.IsNullOrEmpty(foundationYear) && (!int.TryParse(foundationYear, out var year) || year < 1 || year > DateTime.Now.Year)
                    ? TranslationHelper.GetString("incorrectFoundationYear")
                    : null;
            if (error != null)
            {
                Toast.MakeText(this, error, ToastLength.Short)?.Show();
                return;
            }

            // No toast is shown here when the networks are invalid; the screen simply stays open.
            if (!PersonalDataActivity.ValidateSocialNetworks(_networks))
            {
                return;
            }

            // A new or removed logo replaces the kept one: the file written here is what
            // EditCompanyProcessActivity uploads, and no file means no logo.
            if (_isLogoChanged)
            {
                // A failed PrepareLogo returns before the model or any static is touched, so
                // ChangedCompanyData, CroppedResult and LogoId keep their old values.
                if (!await _nativeMethods.PrepareLogo(_logo))
                {
                    Toast.MakeText(this, TranslationHelper.GetString("wrongImage"), ToastLength.Short)?.Show();
                    return;
                }

                CroppedResult = _logo;
                LogoId = null;
            }

            // The e-mail and year reuse the trimmed values that were validated above, not a second
            // read of the fields.
            _companyData.CompanyName = FieldText(Resource.Id.companyNameEt);
            _companyData.CompanyPhone = FieldText(Resource.Id.companyPhoneEt);
            _companyData.CorporativePhone = FieldText(Resource.Id.corporativePhoneEt);
            _companyData.Fax = FieldText(Resource.Id.faxEt);
            _companyData.CompanyEmail = email;
            _companyData.CorporativeSite = FieldText(Resource.Id.corporativeSiteEt);
            _companyData.FoundationYear = foundationYear;
            _companyData.LinesOfBusiness = FieldText(Resource.Id.linesOfBusinessEt);
            _companyData.Clients = FieldText(Resource.Id.clientsEt);
            // Set only after every check has passed; nothing else on this screen sets it.
            ChangedCompanyData = true;

            var intent = new Intent();
            // The caller gets back the whole model and the network list, both as JSON, under the
            // same extra names it sent them in.
            intent.PutExtra(ActivityResultExtraNames.CompanyDataModel, JsonConvert.SerializeObject(_companyData));
            intent.PutExtra(ActivityResultExtraNames.CompanySocialModels, JsonConvert.SerializeObject(_networks));
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
