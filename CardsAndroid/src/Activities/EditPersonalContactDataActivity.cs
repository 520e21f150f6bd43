/*
 * Edits one contact that the launching intent passes as JSON, then returns the result to the
 * caller. OnCreate deserializes the contact, fills the text fields and then hooks text handlers;
 * each handler writes its field back into the AccountContact and sets ChangedSomething. Save
 * recombines first and middle name, validates every field, prepares the avatar image and calls
 * ContactHelper.UpdateContact; on success it returns the contact id. Back asks for confirmation if
 * anything changed, otherwise it returns the serialized contact. The avatar is changed through
 * popup menus for camera, gallery, crop and removal, and the picker and crop results come back
 * through OnActivityResult.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using CardsPCL.Models;
using CardsPCL.Validators;
using Google.Android.Material.TextField;
using SolroBex.Common.HTTP.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Android.App.Activity;
using static AndroidX.AppCompat.Widget.PopupMenu;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using Environment = Android.OS.Environment;
using Path = System.IO.Path;
using Stream = System.IO.Stream;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Reads the contact JSON from the EditedContactModels extra and an optional ContactList flag,
    /// and reports back through SetResult.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditPersonalContactDataActivity : BaseActivity
    {
        /// <summary>
        /// Request code checked in OnActivityResult to send crop results to GetUCropResult; every
        /// other result goes to ImageViewHelper.OnPhotoSwitchClick.
        /// </summary>
        private const int UCropRequestCode = 69;

        /// <summary>
        /// The contact being edited; every text handler writes straight into it, and its
        /// ChangedSomething flag decides whether Back asks for confirmation. It is null when the
        /// intent carries no contact JSON.
        /// </summary>
        private AccountContact _editContactData;
        /// <summary>
        /// The current avatar, set by the download in SetImage or by a crop result and cleared by
        /// Remove photo. Whether it is null decides which popup an avatar tap opens, and it is
        /// passed to PrepareImage before saving.
        /// </summary>
        private AttachmentAndroidModel _attachment;

        private EditText _lastNameEt, _firstNameEt, _middleNameEt, _mobilePhoneEt, _emailEt, _companyName, _positionEt, _commentEt;
        private TextView _headerTv;
        private ImageView _image;
        private Button _updateBn;
        private RelativeLayout _backBn;
        /// <summary>
        /// Gate for IsFieldChangingFinished: ChangedSomething is set only while this is true. Both
        /// InitField and OnResume set it.
        /// </summary>
        private bool _initFinished;
        /// <summary>
        /// Set from the ContactList extra. When true, the comment field gets focus on start, and
        /// Back without changes returns no result.
        /// </summary>
        private bool _isFromContactList;
        private string _middleName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.edit_contact_data_activity);
            // The inherited _alertBuilder is shared by the back-confirmation alert and the
            // wrong-image-format alert.
            _alertBuilder = new AlertDialog.Builder(this);
            _initFinished = false;

            // This has to run first, because every Init method reads _editContactData.
            GetIntent();
            InitElement();

            // The handlers are subscribed only after the fields are filled, so the text set by
            // InitField neither fires them nor marks the contact as changed.
            SetTextChanged();
        }

        protected override void OnResume()
        {
            base.OnResume();

            _initFinished = true;
            // Binding here and unbinding in OnPause keeps one subscription per resume/pause pair.
            BindHandlers();
        }

        protected override void OnPause()
        {
            base.OnPause();
            UnbindHandlers();
        }

        private void InitElement()
        {
            InitHeader();
            InitImage();
            InitFullName();
            InitCompany();
            InitPhone();
            InitEmail();
            InitComment();
            InitUpdateButton();
        }

        private void BindHandlers()
        {
            _updateBn.Click += OnUpdateButtonClick;
            _backBn.Click += OnBackClick;
        }

        private void UnbindHandlers()
        {
            _updateBn.Click -= OnUpdateButtonClick;
            _backBn.Click -= OnBackClick;
        }

        /// <summary>
        /// Because this is async void, the download is awaited before the click handler is
        /// attached, so taps on the avatar do nothing until the image or placeholder is set.
        /// </summary>
        private async void InitImage()
        {
            _image = FindViewById<ImageView>(Resource.Id.AvatarImageEt);

            await SetImage();

            _image.Click += OnImageClick;
        }

        private async Task SetImage()
        {
            // If the contact has an image reference, the bitmap is downloaded by URL and id into
            // _attachment; otherwise the placeholder drawable is shown.
            if (_editContactData.Image != null)
            {
                _attachment = await NativeMethods.DownloadFromUrl(_editContactData.Image.Url, _editContactData.Image.Id);
                SetImageContact();
            }
            else
            {
                SetImageEmpty();
            }
        }

        private void OnImageClick(object sender, EventArgs eventHandler)
        {
            // An existing photo gets the edit/remove menu. Without one, the camera/gallery menu
            // opens, either at once or through the OnPermissionGranted callback when a permission
            // request is needed first.
            if (_attachment != null)
            {
                ShowAlternativePopup(_image);
                return;
            }

            if (IsNeedRequestCameraAndImagePermission(showPermission => { showPermission(); }))
            {
                OnPermissionGranted = () => ShowPopup(_image);
                return;
            }

            ShowPopup(_image);
        }

        private void SetImageEmpty()
        {
            // The bitmap is cleared first so that an earlier photo does not cover the placeholder
            // background set next.
            _image.SetImageBitmap(null);
            _image.SetBackgroundResource(Resource.Drawable.defaultUserPhotoIc);
        }

        private void SetImageContact()
        {
            _image.SetImageBitmap(_attachment.Bitmap);
        }

        private void InitUpdateButton()
        {
            _updateBn = FindViewById<Button>(Resource.Id.UpdateContactDataBn);
            _updateBn.Text = TranslationHelper.GetString("save");
        }

        private async void OnUpdateButtonClick(object sender, EventArgs eventHandler)
        {
            // OnFirstNameChanged stores only the first-name field, so first and middle name are
            // rejoined into FirstName before validating. Example: 'Anna' and 'Maria' give 'Anna
            // Maria'; an empty middle name gives 'Anna ' with a trailing space.
            SetMiddleNameAfterChange();
            StringBuilder errorMessage = ValidationFields();

            // An empty builder means no check added a message; otherwise all messages are shown
            // together in one snackbar.
            if (string.IsNullOrEmpty(errorMessage.ToString()))
            {
                await UpdateContact();
            }
            else
            {
                ShowErrorMessage(errorMessage);
            }
        }

        private void SetMiddleNameAfterChange()
        {
            _editContactData.FirstName = $"{_firstNameEt.Text} {_middleNameEt.Text}";
        }

        private void ShowErrorMessage(StringBuilder errorMessage)
        {
            SnackbarHelper.CallSnackBar(this, _headerTv, errorMessage.ToString());
        }

        private async Task UpdateContact()
        {
            // If the image cannot be prepared, the save stops here and this method shows nothing.
            if (!await _nativeMethods.PrepareImage(_attachment))
            {
                return;
            }

            bool opStatus;

            // Exceptions from the update are logged and reported with a generic snackbar, and the
            // activity stays open.
            try
            {
                opStatus = await ContactHelper.UpdateContact(_editContactData);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Что-то пошло не так при обновлении контакта");

                SnackbarHelper.CallSnackBar(this, _headerTv, TranslationHelper.GetString("smthngWentWrong"));
                return;
            }

            if (opStatus)
            {
                // On success the activity closes and hands the contact id back to the caller.
                OnOpenContactClick();
            }
            else
            {
                SnackbarHelper.CallSnackBar(this, _headerTv, TranslationHelper.GetString("smthngWentWrong"));
            }
        }

        private void OnOpenContactClick()
        {
            Intent intent = new Intent();
            intent.PutExtra(ActivityResultExtraNames.ContactId, _editContactData.ContactID);
            SetResult(Result.Ok, intent);
            Finish();
        }

        private StringBuilder ValidationFields()
        {
            // Each failed check appends its translated message followed by a space, and the caller
            // treats an empty result as valid.
            StringBuilder errorMessage = new StringBuilder("");

            CheckRequiredFields(errorMessage);

            // Maximum length for each field, paired with the translation key of its label for the
            // message. Example: a 600-character comment fails the 512 limit and appends
            // fieldRestriction formatted with the translated 'comment' label and 512.
            Dictionary<EditText, (string fragment, int maxCount)> validationCheckList = new Dictionary<EditText, (string, int)>
            {
                { _firstNameEt, ("name", 62) },
                { _middleNameEt, ("middleNameText", 62) },
                { _lastNameEt, ("surname", 128) },
                { _positionEt, ("position", 256) },
                { _companyName, ("companyName", 256) },
                { _commentEt, ("comment", 512) }
            };

            foreach (KeyValuePair<EditText, (string fragment, int maxCount)> validationCheck in validationCheckList)
            {
                if (!TextFieldsValidator.MaxLengthValidation(validationCheck.Key.Text, validationCheck.Value.maxCount))
                {
                    errorMessage.Append(string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString(validationCheck.Value.fragment), validationCheck.Value.maxCount) + " ");
                }
            }

            // The phone is checked only when it has non-blank text; the rule that email or phone
            // must be present lives in CheckRequiredFields.
            if (!string.IsNullOrWhiteSpace(_mobilePhoneEt.Text) && !PhoneValidator.IsValid(_mobilePhoneEt.Text, false))
            {
                errorMessage.Append(TranslationHelper.GetString("mobilePhoneIncorrect") + " ");
            }

            ValidateEmail(errorMessage);

            return errorMessage;
        }

        private void ValidateEmail(StringBuilder errorMessage)
        {
            // An empty email is skipped. Otherwise the field text is replaced with whatever
            // EmailValidation returns, and any exception it throws counts as an invalid email. The
            // write-back also fires OnEmailChanged and so marks the contact as changed.
            if (!string.IsNullOrEmpty(_emailEt.Text))
            {
                try
                {
                    _emailEt.Text = EmailValidator.EmailValidation(_emailEt.Text);
                }
                catch
                {
                    errorMessage.Append(TranslationHelper.GetString("emailIncorrect") + " ");
                }
            }
        }

        private void CheckRequiredFields(StringBuilder errorMessage)
        {
            // Becomes true once email or phone holds non-blank text; if it stays false, the
            // combined enterEmailOrNumber message is added.
            bool emptyFields = false;

            Dictionary<EditText, string> requiredFieldCheckList = new Dictionary<EditText, string>
            {
                { _firstNameEt, "enterName" }
            };

            // Email and phone are alternatives, so a value in either one satisfies the check.
            Dictionary<EditText, string> eitherOrFieldCheckList = new Dictionary<EditText, string>
            {
                { _emailEt, "enterEmail" },
                { _mobilePhoneEt, "enterNumber" },
            };

            // First name is the only field that must always be filled; a blank one adds enterName.
            foreach (KeyValuePair<EditText, string> requiredFieldCheck in requiredFieldCheckList)
            {
                if (string.IsNullOrWhiteSpace(requiredFieldCheck.Key.Text))
                {
                    errorMessage.Append(TranslationHelper.GetString(requiredFieldCheck.Value) + " ");
                }
            }

            foreach (KeyValuePair<EditText, string> eitherOrFieldCheck in eitherOrFieldCheckList)
            {
                if (eitherOrFieldCheck.Key == _mobilePhoneEt || eitherOrFieldCheck.Key == _emailEt)
                {
                    if (!string.IsNullOrWhiteSpace(eitherOrFieldCheck.Key.Text))
                    {
                        emptyFields = true;
                    }
                }
            }

            if (!emptyFields)
            {
                errorMessage.Append(TranslationHelper.GetString("enterEmailOrNumber") + " ");
            }
        }

        private void SetTextChanged()
        {
            _emailEt.TextChanged += OnEmailChanged;
            _commentEt.TextChanged += OnCommentChanged;
            _companyName.TextChanged += OnCompanyNameChanged;
            _positionEt.TextChanged += OnPositionChanged;
            _lastNameEt.TextChanged += OnLastNameChanged;
            _firstNameEt.TextChanged += OnFirstNameChanged;
            _middleNameEt.TextChanged += OnMiddleNameChanged;
            // The phone handler lets OnPhoneChanged reformat the input through EditTextHelper and
            // stores the resulting field text as MobilePhone.
            _mobilePhoneEt.TextChanged += (s, e) => _editContactData.MobilePhone = OnPhoneChanged(_mobilePhoneEt, e.Text.ToString(), _editContactData.MobilePhone);
        }

        private void InitComment()
        {
            TextInputLayout commentHint = FindViewById<TextInputLayout>(Resource.Id.commentEt);
            _commentEt = FindViewById<EditText>(Resource.Id.commentEtv);

            commentHint.Hint = TranslationHelper.GetString("comment");
            _commentEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_commentEt, _editContactData.Description);

            // When opened from the contact list, the comment field takes focus with the cursor
            // after its last character.
            if (_isFromContactList)
            {
                _commentEt.RequestFocus();
                int length = _commentEt.Text.Length;
                _commentEt.SetSelection(length);
            }
        }

        /// <summary>
        /// Each text handler copies its field into the model and then calls IsFieldChangingFinished
        /// to flag an edit.
        /// </summary>
        private void OnCommentChanged(object sender, TextChangedEventArgs e)
        {
            _editContactData.Description = _commentEt.Text;
            IsFieldChangingFinished();
        }

        private void InitCompany()
        {
            SetCompanyName();
            SetPosition();
        }

        private void SetPosition()
        {
            TextInputLayout positionHint = FindViewById<TextInputLayout>(Resource.Id.descEt);
            _positionEt = FindViewById<EditText>(Resource.Id.descEtv);
            positionHint.Hint = TranslationHelper.GetString("position");
            _positionEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_positionEt, _editContactData.Position);
        }

        private void OnPositionChanged(object sender, TextChangedEventArgs e)
        {
            _editContactData.Position = _positionEt.Text;
            IsFieldChangingFinished();
        }
        
        private void SetCompanyName()
        {
            TextInputLayout companyHint = FindViewById<TextInputLayout>(Resource.Id.companyEt);
            _companyName = FindViewById<EditText>(Resource.Id.companyEtv);
            companyHint.Hint = TranslationHelper.GetString("company");
            _companyName.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_companyName, _editContactData.CompanyName);
        }

        private void OnCompanyNameChanged(object sender, TextChangedEventArgs e)
        {
            _editContactData.CompanyName = _companyName.Text;
            IsFieldChangingFinished();
        }

        private void InitEmail()
        {
            TextInputLayout emailHint = FindViewById<TextInputLayout>(Resource.Id.phoneEt);
            _emailEt = FindViewById<EditText>(Resource.Id.emailEtv);
            emailHint.Hint = TranslationHelper.GetString("email");
            _emailEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_emailEt, _editContactData.Email);
        }

        private void OnEmailChanged(object sender, TextChangedEventArgs e)
        {
            _editContactData.Email = _emailEt.Text;
            IsFieldChangingFinished();
        }

        private void InitPhone()
        {
            TextInputLayout numberHint = FindViewById<TextInputLayout>(Resource.Id.numberEt);
            _mobilePhoneEt = FindViewById<EditText>(Resource.Id.numberEtv);
            numberHint.Hint = TranslationHelper.GetString("phone");
            _mobilePhoneEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_mobilePhoneEt, _editContactData.MobilePhone);
        }

        /// <summary>
        /// Returns the field's text after EditTextHelper.OnPhoneChanged has processed the input;
        /// the caller assigns it to MobilePhone.
        /// </summary>
        private string OnPhoneChanged(EditText editText, string input, string field)
        {
            EditTextHelper.OnPhoneChanged(editText, input);
            field = editText.Text;

            IsFieldChangingFinished();

            return field;
        }

        private void InitFullName()
        {
            SetLastName();
            SetName();
        }

        private void SetName()
        {
            TextInputLayout middleNameHint = FindViewById<TextInputLayout>(Resource.Id.middlenameEt);
            _middleNameEt = FindViewById<EditText>(Resource.Id.middlenameText);
            middleNameHint.Hint = TranslationHelper.GetString("middleNameText");

            TextInputLayout nameHint = FindViewById<TextInputLayout>(Resource.Id.nameEt);
            _firstNameEt = FindViewById<EditText>(Resource.Id.nameEtv);
            nameHint.Hint = TranslationHelper.GetString("name");

            _middleNameEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
            _firstNameEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            // Splits the stored FirstName across the first-name and middle-name fields.
            CheckMiddleNameText();
        }

        private void CheckMiddleNameText()
        {
            // A name without a space goes entirely into the first-name field, and the middle-name
            // field stays empty.
            if (!_editContactData.FirstName.Contains(" "))
            {
                InitField(_middleNameEt, string.Empty);
                InitField(_firstNameEt, _editContactData.FirstName);
            }
            else
            {
                // Runs of spaces are collapsed in the model too, and the split keeps everything
                // after the first space as the middle name. Example: 'Anna  Maria Lee' becomes
                // 'Anna Maria Lee', which gives 'Anna' and 'Maria Lee'.
                _editContactData.FirstName = Regex.Replace(_editContactData.FirstName, "[ ]+", " ");

                string[] nameArray = _editContactData.FirstName.Split(new char[] { ' ' }, 2);

                if (nameArray.Length == 0)
                {
                    return;
                }

                InitField(_firstNameEt, nameArray.Length != 0 ? nameArray[0] : string.Empty);
                InitField(_middleNameEt, nameArray.Length > 1 ? nameArray[1] : string.Empty);
            }
        }

        private void OnMiddleNameChanged(object sender, TextChangedEventArgs e)
        {
            _middleName = _middleNameEt.Text;
            IsFieldChangingFinished();
        }

        private void OnFirstNameChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first-name part is stored here; OnUpdateButtonClick rejoins it with the
            // middle name before saving.
            _editContactData.FirstName = _firstNameEt.Text;
            IsFieldChangingFinished();
        }

        private void SetLastName()
        {
            TextInputLayout lastNameHint = FindViewById<TextInputLayout>(Resource.Id.surnameEt);
            _lastNameEt = FindViewById<EditText>(Resource.Id.surnameText);
            lastNameHint.Hint = TranslationHelper.GetString("lastName");
            _lastNameEt.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);

            InitField(_lastNameEt, _editContactData?.LastName);
        }

        private void OnLastNameChanged(object sender, TextChangedEventArgs e)
        {
            _editContactData.LastName = _lastNameEt.Text;
            IsFieldChangingFinished();
        }

        private void InitHeader()
        {
            _headerTv = FindViewById<TextView>(Resource.Id.headerOfConditionsTv);
            _backBn = FindViewById<RelativeLayout>(Resource.Id.backBn);

            _headerTv.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
            _headerTv.Text = TranslationHelper.GetString("editContact");
        }

        private void OnBackClick(object sender, EventArgs eventHandler)
        {
            // With unsaved changes the alert decides: one of its actions goes back without setting
            // a result, and the other does nothing.
            if (_editContactData.ChangedSomething)
            {
                ShowBackAlert();
            }
            else
            {
                // When opened from the contact list, this is a plain back with no result set.
                if (_isFromContactList)
                {
                    OnBackPressedDispatcher.OnBackPressed();
                    return;
                }

                // Otherwise the unchanged contact goes back to the caller as JSON under
                // EditedPersonalContactModels.
                Intent intent = new Intent();
                intent.PutExtra(ActivityResultExtraNames.EditedPersonalContactModels, JsonConvert.SerializeObject(_editContactData));
                SetResult(Result.Ok, intent);
                OnBackPressedDispatcher.OnBackPressed();
            }
        }

        private void ShowBackAlert()
        {
            AlertTemplate.ShowBackAlert(_alertBuilder, AlertTemplate.EmptyAction, (o, args) => OnBackPressedDispatcher.OnBackPressed());
        }

        private void GetIntent()
        {
            var intentContact = Intent?.GetStringExtra(ActivityResultExtraNames.EditedContactModels);
            var isContactList = Intent.GetBooleanExtra(ActivityResultExtraNames.ContactList, false);

            _isFromContactList = isContactList ? isContactList : false;

            // A missing or empty extra leaves _editContactData null.
            _editContactData = !string.IsNullOrEmpty(intentContact) ? JsonConvert.DeserializeObject<AccountContact>(intentContact) : null;
        }

        private void InitField(EditText view, string text)
        {
            // Null or empty text leaves the view as it is; any other text is trimmed, so leading
            // and trailing spaces from the model are not shown.
            if (!string.IsNullOrEmpty(text))
            {
                view.Text = text.Trim();
            }

            // After the first filled field, edits count as changes; OnResume sets the flag again.
            _initFinished = true;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Crop results are handled locally and go no further.
            if (requestCode == UCropRequestCode)
            {
                GetUCropResult(data);
                return;
            }

            // Other results, including the gallery pick started with request code 0, are handled
            // by ImageViewHelper.
            ImageViewHelper.OnPhotoSwitchClick(this, resultCode, data);
        }

        private void ShowAlternativePopup(View view)
        {
            PopupMenu popup = new PopupMenu(this, view);
            IMenu menu = popup.Menu;
            popup.Inflate(Resource.Menu.edit_popup_menu);
            menu.FindItem(Resource.Id.editAlt).SetTitle(TranslationHelper.GetString("edit"));
            menu.FindItem(Resource.Id.removePhoto).SetTitle(TranslationHelper.GetString("removePhoto"));
            // Edit exports the current bitmap to a Uri and opens the crop screen through
            // ImageViewHelper.StartCropActivity. Remove clears _attachment, deletes the images
            // through _nativeMethods and shows the placeholder.
            popup.MenuItemClick += async (s1, arg1) =>
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.editAlt:
                        Android.Net.Uri saveFile = await _nativeMethods.ExportBitmapAndGetUri(_attachment);
                        ImageViewHelper.StartCropActivity(this, saveFile);
                        break;
                    case Resource.Id.removePhoto:
                        _attachment = null;
                        await _nativeMethods.RemoveContactImages();
                        SetImageEmpty();
                        break;
                }
            };
            popup.Show();
        }

        private void ShowPopup(View view)
        {
            PopupMenu popup = new PopupMenu(this, view);
            IMenu menu = popup.Menu;

            popup.Inflate(Resource.Menu.photo_popup_menu);
            menu.FindItem(Resource.Id.takePhoto).SetTitle(TranslationHelper.GetString("takePhoto"));
            menu.FindItem(Resource.Id.uploadFromGal).SetTitle(TranslationHelper.GetString("uploadFromGallery"));
            popup.MenuItemClick += (s1, arg1) =>
            {
                // Permission is checked again when an item is chosen; if a request is needed, this
                // selection is dropped.
                if (IsNeedRequestCameraAndImagePermission(action => { action(); }))
                {
                    return;
                }

                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.takePhoto:
                        OnChooseCamera();
                        break;
                    case Resource.Id.uploadFromGal:
                        OnChooseGallery();
                        break;
                }
            };

            popup.Show();
        }

        private void OnChooseCamera()
        {
            try
            {
                // Returns silently when no app can take pictures. Otherwise it records 'camera' in
                // the static CameraOrGalleryIndicator and starts capture, and any exception shows
                // failedToOpenTheCamera.
                if (!_pictureMethods.IsThereAnAppToTakePictures(this))
                {
                    return;
                }

                PictureMethods.CameraOrGalleryIndicator = "camera";
                _pictureMethods.CreateDirectoryForPictures();
                _pictureMethods.TakeAPicture(this);
            }
            catch
            {
                SnackbarHelper.CallSnackBar(this, _headerTv, TranslationHelper.GetString("failedToOpenTheCamera"));
            }
        }

        private void OnChooseGallery()
        {
            PictureMethods.CameraOrGalleryIndicator = "gallery";
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            // Request code 0 differs from UCropRequestCode, so the picked image is handled by
            // ImageViewHelper.OnPhotoSwitchClick.
            this.StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
        }

        private void GetUCropResult(Intent data)
        {
            if (data == null)
            {
                return;
            }

            // The contact is flagged as changed as soon as crop data arrives, even when no output
            // Uri is found below.
            _editContactData.ChangedSomething = true;
            Android.Net.Uri resultUri = Com.Yalantis.Ucrop.UCrop.GetOutput(data);

            if (resultUri == null)
            {
                return;
            }

            try
            {
                // Loads the cropped file from its local path. On ImageFormatException, _attachment
                // keeps its previous value and the wrongImageFormat alert is shown.
                _attachment = NativeMethods.GetAttachmentFromLocal(resultUri.Path);
                SetImageContact();
            }
            catch (ImageFormatException)
            {
                AlertTemplate.ShowInfoAlert(_alertBuilder, TranslationHelper.GetString("wrongImageFormat"));
            }
        }

        private void IsFieldChangingFinished()
        {
            // ChangedSomething is never reset in this activity, so after one edit Back asks for
            // confirmation even if the text is restored.
            if (_initFinished)
            {
                _editContactData.ChangedSomething = true;
            }
        }
    }
}
