/*
 * Runs the sign-up screen, where the user fills in name, surname, position, phone and company, can
 * add a cropped photo, and watches a card preview update as they type. Next validates the fields,
 * saves the form as JSON in SignInCache, requests an email verification and shows a waiting
 * overlay with a resend countdown. Once authorization returns, the photo is uploaded, a company is
 * created if one was typed, the card is posted and NavigationActivity opens. If the activity
 * starts while a form is cached, OnCreate restores it and runs the same send path. A shared
 * CancellationTokenSource ties the wait to the activity's lifetime and is replaced after each
 * authorization.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Lifecycle;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Database;
using CardsPCL.Helper;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Validators;
using Com.Yalantis.Ucrop;
using Google.Android.Material.TextField;
using SolroBex.Common.HTTP;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// The screen is locked to portrait. Three nested helper classes do most of the work:
    /// EditableTextFields owns the inputs, OnCardInfo owns the preview labels, and WaitingEmailView
    /// owns the verification overlay. All three reach back into this activity's private fields.
    /// </summary>
    [Activity(Label = "SignUpActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SignUpActivity : BaseActivity
    {
        private Button _nextButton;
        private TextView _moreTextView;
        private TextView _photoTextView;
        private ImageView _photoView;
        private ImageView _removePhotoBn;
        private CheckBox _checkbox;
        private ScrollView _scrollView;

        /// <summary>
        /// The photo chosen for the card, or null when there is none. PhotoViewHandler checks it to
        /// decide between offering removal and opening the picker, and TryCreateCard checks it to
        /// decide whether to upload.
        /// </summary>
        private AttachmentAndroidModel _attachment;
        private RelativeLayout _backBn;
        private LinearLayout _mainLinearLayout;

        /// <summary>
        /// Created at construction but bound to its views only in InitElements. Nothing may read
        /// its text views before then.
        /// </summary>
        private readonly OnCardInfo _onCardInfo = new OnCardInfo();

        /// <summary>
        /// Created in OnCreate and cancelled and disposed in OnDestroy. WaitingEmailView also
        /// cancels it and swaps in a new one after each authorization, so always read the field,
        /// not a saved copy.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The handlers are kept in fields so ShowPopUp can detach the previous ones before
        /// attaching new ones.
        /// </summary>
        private EventHandler _popUpOkClick;
        private EventHandler _popUpBackClick;

        /// <summary>
        /// Set by OnCardInfo.EmailInit when the starting intent carries extras. OnBackPressed reads
        /// it to choose between an ordinary back and an explicit return to onboarding.
        /// </summary>
        private bool _isFromOnboarding = false;

        private readonly EditableTextFields _textFields;
        private readonly WaitingEmailView _waitingEmailView;
        private readonly EnterHelper _enterHelper;
        private readonly SignUpHelper _signUpHelper;

        /// <summary>
        /// The helpers are built here, before OnCreate, so they cannot touch views. Each one looks
        /// up its views later, in InitElements.
        /// </summary>
        public SignUpActivity()
        {
            _textFields = new EditableTextFields(this);
            _waitingEmailView = new WaitingEmailView(this, _httpService!, _databaseMethods!);
            // Runs once permissions are granted, with the photo view as the popup anchor. This is
            // the same call PhotoViewHandler makes when permissions are already held.
            OnPermissionGranted = () => ShowCamOrGallery(_photoView);
            _enterHelper = new EnterHelper(_databaseMethods!, _httpService!, _subscriptionService!);
            _signUpHelper = new SignUpHelper(_httpService!);
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState!);
            SetContentView(Resource.Layout.activity_signUp);

            // InitElements must run before FillByModel and before Send, because both read the
            // views and the checkbox it looks up.
            InitElements();
            _cancellationTokenSource = new CancellationTokenSource();

            _alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);

            // A cached form means an earlier Next stored its data. Without one, the screen simply
            // waits for input.
            var serializedNewCard = SignInCache.SerializedNewCard;
            if (serializedNewCard == null)
            {
                return;
            }

            var signInModel = JsonConvert.DeserializeObject<SignInModel>(serializedNewCard);
            // Setting the input texts fires their TextChanged handlers, so the preview and the
            // Next button background are refreshed as well.
            FillByModel(signInModel!);
            // Resumes the verification flow right away. Send reuses the cached action token when
            // SignInCache has one, so no second email is requested.
            await SignUpHelper.HandlingAuthorizeServerErrors(
                Send,
                s => Toast.MakeText(this, s, ToastLength.Short)?.Show(),
                OnErrorFinallyAction);
        }

        protected override void OnDestroy()
        {
            // Cancelling before base.OnDestroy lets any pending wait on the token stop. Disposal
            // comes last, after nothing else needs the source.
            _cancellationTokenSource.Cancel();
            base.OnDestroy();
            _cancellationTokenSource.Dispose();
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // A result from the crop screen is read here. Every other result, such as the
                // camera or gallery pick, goes to ImageViewHelper together with its result code.
                if (requestCode == UCrop.RequestCrop)
                {
                    TryGetImageFromUCrop(data!);
                    return;
                }

                ImageViewHelper.OnPhotoSwitchClick(this, resultCode, data!);
            }
            catch (Exception ex)
            {
                var errorMessage = TranslationHelper.GetString("smthngWentWrong");
                _logger.Error(ex, errorMessage);
                Toast.MakeText(this, errorMessage, ToastLength.Short)?.Show();
            }
        }

        /// <summary>
        /// Used only when the activity is recreated from the cached form. The photo comes back from
        /// the stored bytes alone, since those are the only attachment data the cache holds.
        /// </summary>
        private void FillByModel(SignInModel signInModel)
        {
            _onCardInfo.FillByModel(signInModel);
            _textFields.FillByModel(signInModel);
            _waitingEmailView.SetEmail(signInModel.Email);
            if (signInModel.Attachment != null)
            {
                SetAttachment(ImageHelper.GetAttachmentFromByteArray(signInModel.Attachment.ImageBytes));
            }
        }

        /// <summary>
        /// Unlike the crop path, this keeps the photo view's current size and makes the caption
        /// Invisible rather than Gone, so the caption still takes up its layout space.
        /// </summary>
        private void SetAttachment(AttachmentAndroidModel attachment)
        {
            _attachment = attachment;
            _photoView?.SetImageBitmap(_attachment.Bitmap);
            ImageViewHelper.CurveCornersOnCard(_photoView!);
            _removePhotoBn.Visibility = ViewStates.Visible;
            _photoTextView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Both the OK button and the popup's back button hide the popup and run the same
        /// permission action. Dismissing the popup therefore still asks for permissions. The method
        /// is passed as the callback to RequestCameraAndImagePermission.
        /// </summary>
        private protected void ShowPopUp(Action showCameraAndImagePermissionAction)
        {
            FindViewById<TextView>(Resource.Id.needPermissionsText).Text = TranslationHelper.GetString("needPermissions");
            FindViewById<TextView>(Resource.Id.textInPopUp).Text = TranslationHelper.GetString("needCameraAndStoragePermissions");

            var popUp = FindViewById<RelativeLayout>(Resource.Id.popUp)!;
            popUp.Visibility = ViewStates.Visible;

            var okBn = FindViewById<Button>(Resource.Id.okBtn)!;
            okBn.Text = TranslationHelper.GetString("ok");
            // The popup can be shown again (e.g. after another denial), so the handlers of the
            // earlier showing are removed first; else one tap would request once per showing.
            okBn.Click -= _popUpOkClick;
            _popUpOkClick = (_, _) =>
            {
                popUp.Visibility = ViewStates.Gone;
                showCameraAndImagePermissionAction();
            };
            okBn.Click += _popUpOkClick;

            var popUpBackBn = FindViewById<RelativeLayout>(Resource.Id.backBn)!;
            popUpBackBn.Click -= _popUpBackClick;
            _popUpBackClick = (_, _) =>
            {
                popUp.Visibility = ViewStates.Gone;
                showCameraAndImagePermissionAction();
            };
            popUpBackBn.Click += _popUpBackClick;
        }

        private void TryGetImageFromUCrop(Intent data)
        {
            // Without data there is no crop output, and a missing output URI ends the method
            // quietly with the photo unchanged.
            var uri = data == null ? null : UCrop.GetOutput(data);
            if (uri == null)
            {
                return;
            }

            try
            {
                // The image is loaded from the cropped file's local path. The view is then
                // stretched to fill its parent, and RemovePhoto later reverts it to a fixed size.
                _attachment = NativeMethods.GetAttachmentFromLocal(uri.Path);
                _photoView.SetImageBitmap(_attachment.Bitmap);
                ImageViewHelper.CurveCornersOnCard(_photoView);
                _photoView!.LayoutParameters!.Width = ViewGroup.LayoutParams.MatchParent;
                _photoView!.LayoutParameters!.Height = ViewGroup.LayoutParams.MatchParent;
                _photoView.RequestLayout();
                _removePhotoBn.Visibility = ViewStates.Visible;
                _photoTextView.Visibility = ViewStates.Gone;
            }
            catch (ImageFormatException)
            {
                AlertTemplate.ShowInfoAlert(_alertBuilder!, TranslationHelper.GetString("wrongImageFormat"));
            }
        }

        private void InitElements()
        {
            // This must run first. It reads the intent extras, which set _isFromOnboarding and the
            // preview email, and the waiting view's Init at the end reads that email.
            _onCardInfo.Init(this);
            BackBnInit();
            _scrollView = FindViewById<ScrollView>(Resource.Id.scrollView)!;
            _mainLinearLayout = FindViewById<LinearLayout>(Resource.Id.mainLinearLayout)!;
            HeaderInit();
            InitTextFields();
            PhotoInit();
            MoreInfoInit();
            InitCheckbox();
            // The text-change handlers use _nextButton, which is assigned here. No input text may
            // be set before InitElements has finished.
            NextBnInit();
            _waitingEmailView.Init(_onCardInfo.EmailTextView.Text);
        }

        /// <summary>
        /// Each Init call looks up its input and attaches handlers. CreateList must come last
        /// because it captures the five field references, and calling it sooner would store nulls.
        /// </summary>
        protected virtual void InitTextFields()
        {
            _textFields.SurnameInit(OnSurnameEtOrNameEtTextChanged);
            _textFields.NameInit(OnSurnameEtOrNameEtTextChanged);
            _textFields.PositionInit(OnPositionEtTextChanged);
            _textFields.PhoneInit(OnPhoneEtTextChanged);
            _textFields.CompanyInit(OnCompanyEtTextChanged);
            _textFields.CreateList();
        }

        private void BackBnInit()
        {
            _backBn = FindViewById<RelativeLayout>(Resource.Id.RelativeBackButton)!;
            _backBn.Click += (_, _) =>
            {
                OnBackPressed();
            };
        }

        /// <summary>
        /// There are three cases. If the waiting overlay is showing, the call only hides it and
        /// unblocks the form and Next. If the screen came from onboarding with extras, it goes back
        /// normally. Otherwise it starts OnBoardingActivity and closes this one.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_waitingEmailView.RelativeLayout.Visibility == ViewStates.Visible)
            {
                _waitingEmailView.RelativeLayout.Visibility = ViewStates.Gone;
                _mainLinearLayout.Clickable = true;
                _nextButton.Clickable = true;
                return;
            }

            if (_isFromOnboarding)
            {
                base.OnBackPressed();
                return;
            }
            StartActivity(typeof(OnBoardingActivity));
            Finish();
        }

        private void NextBnInit()
        {
            _nextButton = FindViewById<Button>(Resource.Id.btn_next)!;
            // Clicks are not gated by field validity. The button background only signals it, and
            // NextButtonOnClick makes the real check.
            _nextButton.Click += NextButtonOnClick;
            _nextButton.Text = TranslationHelper.GetString("next");
        }

        private void PhotoInit()
        {
            _photoView = FindViewById<ImageView>(Resource.Id.photoView)!;
            _photoView.Click += OnPhotoClick;
            _removePhotoBn = FindViewById<ImageView>(Resource.Id.closePhoto)!;
            // The remove icon stays hidden until a photo is set. SetAttachment and the crop path
            // show it again.
            _removePhotoBn.Visibility = ViewStates.Gone;
            InitTextPhoto();
        }

        private void OnPhotoClick(object? s, EventArgs e)
        {
            // The handler runs through ClickBindHelper.ClickWithBlock, which wraps each tap before
            // it reaches PhotoViewHandler.
            ClickBindHelper.ClickWithBlock(s as View, e, (button, _) => PhotoViewHandler(button));
        }

        private void PhotoViewHandler(View? button)
        {
            // When a photo is already set, tapping it only offers to remove it. Cancel does
            // nothing.
            if (_attachment != null)
            {
                AlertTemplate.TwoButtonsAlert(
                    _alertBuilder!,
                    TranslationHelper.GetString("removePhotoQuestion"),
                    TranslationHelper.GetString("cancel"),
                    TranslationHelper.GetString("remove"),
                    (_, _) => { },
                    (_, _) => RemovePhoto()).Show();
                return;
            }

            _firebaseAnalyticsWrapper.LogEvent("add_photo_on_sign_up", true, false);
            // Either permission missing triggers a request with ShowPopUp as the callback. A grant
            // then reaches the menu through OnPermissionGranted.
            if (!CheckCameraPermission() || !CheckImagePermission())
            {
                RequestCameraAndImagePermission(ShowPopUp);
                return;
            }

            ShowCamOrGallery(button);
        }

        /// <summary>
        /// This undoes both photo paths: the attachment is cleared, the placeholder is restored,
        /// and the view is resized to 112 by 120 dp converted to pixels for this device. For
        /// example, at a density of 2 that is 224 by 240 px.
        /// </summary>
        private void RemovePhoto()
        {
            _attachment = null;
            _photoView.SetImageResource(Resource.Drawable.photo_profile_camera);
            var layoutParams = _photoView.LayoutParameters;
            layoutParams!.Width = ImageHelper.ConvertDpToPx(112, this);
            layoutParams.Height = ImageHelper.ConvertDpToPx(120, this);
            _photoView.LayoutParameters = layoutParams;
            _photoView.RequestLayout();
            _removePhotoBn.Visibility = ViewStates.Gone;
            _photoTextView.Visibility = ViewStates.Visible;
        }

        private void ShowCamOrGallery(View? view)
        {
            // A new menu is built on each call, so its click handler belongs to that one instance
            // and never stacks.
            PopupMenu popup = new PopupMenu(this, view);
            popup.Inflate(Resource.Menu.popup_cam_or_gallery);
            popup.Menu!.FindItem(Resource.Id.cam_or_gallery_take_photo)!.SetTitle(TranslationHelper.GetString("takePhoto"));
            popup.Menu!.FindItem(Resource.Id.cam_or_gallery_upload_from_gallery)!.SetTitle(TranslationHelper.GetString("uploadFromGallery"));
            popup.MenuItemClick += OnCamOrGalleryMenuItemClick;
            popup.Show();
        }

        private void OnCamOrGalleryMenuItemClick(object? sender, PopupMenu.MenuItemClickEventArgs e)
        {
            try
            {
                switch (e.Item!.ItemId)
                {
                    case Resource.Id.cam_or_gallery_take_photo:
                        // If no app can take pictures, choosing the camera does nothing, with no
                        // message.
                        if (!_pictureMethods.IsThereAnAppToTakePictures(this))
                        {
                            return;
                        }

                        GetCameraPicture();
                        break;
                    case Resource.Id.cam_or_gallery_upload_from_gallery:
                        GetGalleryPicture();
                        break;
                }
            }
            catch
            {
                Toast.MakeText(this, TranslationHelper.GetString("failedToOpenTheCamera"), ToastLength.Long)?.Show();
            }
        }

        private void GetGalleryPicture()
        {
            // The static indicator is set before launching, and the chooser is started with
            // request code 0. Its result returns to OnActivityResult and is not the crop code, so
            // it goes to ImageViewHelper.
            PictureMethods.CameraOrGalleryIndicator = "gallery";
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(imageIntent, "Select photo"), 0);
        }

        private void GetCameraPicture()
        {
            // The picture directory is created before TakeAPicture starts the capture.
            PictureMethods.CameraOrGalleryIndicator = "camera";
            _pictureMethods.CreateDirectoryForPictures();
            _pictureMethods.TakeAPicture(this);  
        }

        private void HeaderInit()
        {
            var headerText = FindViewById<TextView>(Resource.Id.header)!;
            headerText.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
            headerText.Text = TranslationHelper.GetString("createCard");
        }

        private void MoreInfoInit()
        {
            MoreTextViewInit();
            FindViewById<LinearLayout>(Resource.Id.moreInfoLinearL)!.Click += MoreLinearLayoutOnClick;
        }

        private void InitTextPhoto()
        {
            _photoTextView = FindViewById<TextView>(Resource.Id.textPhoto)!;
            _photoTextView.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
            _photoTextView.Text = TranslationHelper.GetString("addPhoto");
            _photoTextView.Visibility = ViewStates.Visible;
        }

        private void MoreTextViewInit()
        {
            _moreTextView = FindViewById<TextView>(Resource.Id.moreInfoText)!;
            _moreTextView.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
            _moreTextView.Text = TranslationHelper.GetString("addCompanyInfo");
        }

        private void InitCheckbox()
        {
            FindViewById<TextView>(Resource.Id.AgreeToAdvText)!.Text = TranslationHelper.GetString("regAgreeAdv");
            _checkbox = FindViewById<CheckBox>(Resource.Id.checkBoxForAdv)!;
            // The checkbox only logs its changes here. Its value is read when Send or Resend
            // calls TryVerificate.
            _checkbox.CheckedChange += (_, args) =>
            {
                _firebaseAnalyticsWrapper.LogEvent("click_adv_checkbox_sign_up", "checkboxState", args.IsChecked.ToString(), true, false);
            };
        }

        private void MoreLinearLayoutOnClick(object? sender, EventArgs e)
        {
            _firebaseAnalyticsWrapper.LogEvent("click_more_info_on_sign_up", true, false);
            (sender as LinearLayout)!.Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.moreInfoL2)!.Visibility = ViewStates.Visible;
        }

        private void OnPhoneEtTextChanged(object? sender, TextChangedEventArgs e)
        {
            // Only '+' and digits are allowed. For example, typing a space after "+7" makes the
            // pattern match, so the text is rewritten through PhoneValidator and the cursor moves
            // to the end.
            var buf = new string(e.Text?.ToArray());

            if (Regex.IsMatch(buf, "[^+\\d]"))
            {
                // Setting Text fires this handler again. That second pass no longer matches and
                // reaches the else branch, which copies the text into the preview.
                _textFields.PhoneEt!.Text = PhoneValidator.DeleteNotValidChars(buf, "[^+\\d]");
                _textFields.PhoneEt.SetSelection(_textFields.PhoneEt.Length());
            }
            else
            {
                _onCardInfo.PhoneTextView!.Text = _textFields.PhoneEt?.Text;
            }
        }

        private void OnPositionEtTextChanged(object? sender, TextChangedEventArgs e)
        {
            _onCardInfo.PositionTextView!.Text = _textFields.PositionEt?.Text;
        }

        private void OnSurnameEtOrNameEtTextChanged(object? s, TextChangedEventArgs e)
        {
            // The preview shows the surname, a space, then the name. With both inputs empty it
            // shows a single space.
            _onCardInfo.NameTextView!.Text = _textFields.SurnameEt?.Text + " " + _textFields.NameEt?.Text;
        }

        private void OnCompanyEtTextChanged(object? s, TextChangedEventArgs e)
        {
            _onCardInfo.CompanyTextView!.Text = _textFields.CompanyEt?.Text;
        }

        private async void NextButtonOnClick(object? sender, EventArgs e)
        {
            // The button is disabled at once so a second tap cannot start a second verification
            // while this one is in progress.
            _nextButton.Clickable = false;

            _firebaseAnalyticsWrapper.LogEvent("click_next_on_sign_up", true, false);

            // This checks _textFields through its ISignUpFields members and returns the error text
            // to show when the form is not ready.
            var (checkReadyToFinishSignUp, errorMessage) = _signUpHelper.CheckReadySignUpToContinue(_textFields);

            if (!checkReadyToFinishSignUp)
            {
                _firebaseAnalyticsWrapper.LogEvent("unsuccessful_next_sign_up_", "error_text", errorMessage, true, false);
                Toast.MakeText(this, errorMessage, ToastLength.Short)?.Show();
                _nextButton.Clickable = true;
                return;
            }

            // Each value is trimmed before caching. The attachment is reduced to its image bytes,
            // which is the only part FillByModel reads back.
            var signInModel = new SignInModel()
            {
                Name = _textFields.NameEt.Text?.Trim(),
                Surname = _textFields.SurnameEt.Text?.Trim(),
                Company = _textFields.CompanyEt.Text?.Trim(),
                Email = _onCardInfo.EmailTextView.Text?.Trim(),
                Phone = _textFields.PhoneEt.Text?.Trim(),
                Position = _textFields.PositionEt.Text?.Trim(),
                Attachment = _attachment == null ? null :
                        new AttachmentAndroidModel()
                            {
                                ImageBytes = _attachment.ImageBytes
                            }
                
            };

            // The cache lets a recreated activity restore this form in OnCreate and continue the
            // flow.
            SignInCache.SerializedNewCard = JsonConvert.SerializeObject(signInModel);

            await SignUpHelper.HandlingAuthorizeServerErrors(
                Send,
                s => Toast.MakeText(this, s, ToastLength.Short)?.Show(),
                OnErrorFinallyAction);

            // The button stays disabled while the waiting overlay shows. A failure has already
            // hidden it through OnBackPressed, which re-enabled the button for a retry.
            _nextButton.Clickable = _waitingEmailView.RelativeLayout.Visibility != ViewStates.Visible;
        }

        /// <summary>
        /// Nothing happens once the lifecycle has fallen below Initialized, which is the state
        /// after destruction. Otherwise it calls OnBackPressed, which hides the overlay when it is
        /// showing. When the overlay is not showing, that same call leaves the screen.
        /// </summary>
        private void OnErrorFinallyAction()
        {
            if (!Lifecycle.CurrentState.IsAtLeast(Lifecycle.State.Initialized))
            {
                return;
            }
            OnBackPressed();
        }

        private async Task Send()
        {
            AccountVerificationModel accountVerificationModel;
            var actionJwt = SignInCache.ActionJwt;

            // With no cached action token, a verification request is sent with the email, the
            // stored Udid (or a new GUID when none is stored, which is not saved), and the
            // advertising consent. The token and trimmed email it returns are cached for a later
            // resume.
            if (actionJwt == null)
            {
                accountVerificationModel = await _enterHelper.TryVerificate(_onCardInfo.EmailTextView.Text, Preferences.Get("Udid", Guid.NewGuid().ToString()), _checkbox.Checked);
                SignInCache.SetEnter(accountVerificationModel.ActionJwt, _onCardInfo.EmailTextView.Text?.Trim());
            }
            else
            {
                // With a cached token, only the token is wrapped, so no new email is sent.
                accountVerificationModel = new AccountVerificationModel()
                {
                    ActionJwt = actionJwt
                };
            }

            await _waitingEmailView.TryStartAuthorize(accountVerificationModel);
        }

        /// <summary>
        /// Controls the overlay shown while the user confirms the email. It handles the resend
        /// countdown, the wait for authorization, and the steps that create the card and open the
        /// next screen afterwards.
        /// </summary>
        private class WaitingEmailView
        {
            private CountdownTimer? _countdownTimer;
            private TextView? _mainTextTv;
            private TextView? _infoTv;
            private TextView? _timerMainTv;
            private TextView? _timerValueTv;
            private TextView? _emailTv;
            private TextView? _email2Tv;
            private ProgressBar? _activityIndicator;
            private Button? _resendBn;
            private readonly SignUpActivity _context;
            private readonly IHttpService _httpService;
            private readonly DatabaseMethods _databaseMethods;

            public RelativeLayout RelativeLayout { get; private set; }

            /// <summary>
            /// Read once when the view is constructed. When no Udid is stored, this instance keeps
            /// the same random GUID for every upload.
            /// </summary>
            private readonly string _udid = Preferences.Get("Udid", Guid.NewGuid().ToString());

            public WaitingEmailView(SignUpActivity context, IHttpService httpService, DatabaseMethods databaseMethods)
            {
                _context = context;
                _httpService = httpService;
                _databaseMethods = databaseMethods;
            }

            public void Init(string email)
            {
                MainTextInit();
                InfoInit();
                TimerMainInit();
                _timerValueTv = _context.FindViewById<TextView>(Resource.Id.timerValue);
                EmailTVInit(email);
                Email2TVInit();
                ActivityIndicatorInit();
                // ResendInit uses _resendBn, which ActivityIndicatorInit looks up. Reversing these
                // two calls would leave the button null.
                ResendInit();
                // RelativeLayout is assigned last. OnBackPressed and NextButtonOnClick read its
                // Visibility, so they rely on Init having run.
                RelativeLayout = _context.FindViewById<RelativeLayout>(Resource.Id.waitingEmailView)!;
            }

            public async Task TryStartAuthorize(AccountVerificationModel accountVerificationModel)
            {
                // The overlay is shown, the form behind it is made non-clickable, and the page
                // scrolls to the top before the countdown starts and the wait begins.
                RelativeLayout.Visibility = ViewStates.Visible;
                _context._mainLinearLayout.Clickable = false;
                RelativeLayout.Clickable = true;
                _context._scrollView.FullScroll(FocusSearchDirection.Up);
                LaunchTimer();
                await TryAuthorizeAsync(accountVerificationModel);
            }

            public void SetEmail(string email)
            {
                _emailTv!.Text = email;
            }

            private void LaunchTimer()
            {
                _resendBn!.Enabled = false;
                _resendBn!.SetBackgroundResource(Resource.Drawable.resend_bn_disable);
                // The previous timer is disposed first so a resend never leaves two countdowns
                // running.
                _countdownTimer?.Dispose();
                // Each tick is formatted by HandleOnTickCallback, and the finish callback
                // re-enables resend.
                _countdownTimer = new CountdownTimer(60, HandleOnTickCallback, HandleOnFinishCallback);
            }

            private async Task TryAuthorizeAsync(AccountVerificationModel accountVerificationModel)
            {
                // ShowDataAquisition is passed in to switch the overlay to its data-acquisition
                // state, and the activity's current token lets the wait be cancelled.
                var authorizeRootObject = await _context._enterHelper.TryAuthorizeAsync(ShowDataAquisition, accountVerificationModel, _context._cancellationTokenSource.Token);
                // If the activity was destroyed while waiting, the card is not created and nothing
                // navigates. OnDestroy has already cancelled and disposed the token then.
                if (!_context.Lifecycle.CurrentState.IsAtLeast(Lifecycle.State.Initialized))
                {
                    return;
                }
                // Cancels the shared token once authorization returns, which stops any polling
                // still tied to it, and puts a fresh one in its place for a later wait (Next or
                // Resend after a failed card creation).
                _context._cancellationTokenSource.Cancel();
                _context._cancellationTokenSource = new CancellationTokenSource();
                await AfterAuthorize(authorizeRootObject);
            }

            private async Task AfterAuthorize(AuthorizeRootObject authorizeRootObject)
            {
                // If card creation throws, the success event is not logged and the screen does not
                // navigate. The exception propagates to the caller.
                await TryCreateCard(authorizeRootObject);
                _context._firebaseAnalyticsWrapper.LogEvent("success_sign_up", true, false);
                StartNextActivity();
            }

            private void StartNextActivity()
            {
                // Finish removes this activity, so back from NavigationActivity does not return to
                // sign-up.
                var intent = new Intent(_context, typeof(NavigationActivity));
                _context.StartActivity(intent);
                _context.Finish();
            }

            private async Task TryCreateCard(AuthorizeRootObject authorizeRootObject)
            {
                _mainTextTv!.Text = TranslationHelper.GetString("photosAreBeingUploaded");
                AttachmentsUploadModel? attachmentsUploadModel;
                // A photo is uploaded as a one-item list, using the access token and this view's
                // Udid.
                if (_context._attachment != null)
                {
                    attachmentsUploadModel = await UploadHelper.Upload(
                        authorizeRootObject.AccessJwt,
                        _udid,
                        new List<AttachmentAndroidModel>()
                        {
                            _context._attachment
                        },
                        null);

                }
                else
                {
                    attachmentsUploadModel = null;
                }

                _mainTextTv.Text = TranslationHelper.GetString("cardIsSynchronizing");
                IdResponse? companyId = null;
                // A company is created only when the company text is not blank, and its id goes
                // into the card model.
                if (!string.IsNullOrWhiteSpace(_context?._textFields?.CompanyEt?.Text))
                {
                    companyId = await _context._signUpHelper.CreateCompany(_context?._textFields?.CompanyEt?.Text);
                }

                var cardModel = await SignUpHelper.CreateCardModel(
                    _context?._textFields?.NameEt?.Text,
                    _context?._textFields?.SurnameEt?.Text,
                    _context?._textFields?.PhoneEt?.Text,
                    _context?._textFields?.PositionEt?.Text,
                    _context?._onCardInfo?.EmailTextView?.Text,
                    companyId?.Id);

                // Attachment ids are set only when the upload returned a non-empty list. Otherwise
                // the card model keeps whatever CreateCardModel set.
                if (attachmentsUploadModel?.AttachmentsIds != null &&
                    attachmentsUploadModel?.AttachmentsIds.Count != 0)
                {
                    cardModel.Person.Attachments = attachmentsUploadModel?.AttachmentsIds;
                }

                // The email is passed to CreateCardModel and then cleared from Employment before
                // posting.
                cardModel.Employment.Email = null;
                // The sync time is stored before the post, so it is recorded even when the post
                // throws.
                _databaseMethods.InsertLastCloudSync(DateTime.Now);
                await _httpService.CardPostAsync(cardModel);
            }

            private void ShowDataAquisition()
            {
                // This runs on the UI thread, so callers on any thread can use it. It hides the
                // timer, email texts and resend button, leaving only the status text.
                _context.RunOnUiThread(() =>
                {
                    _timerMainTv!.Visibility = ViewStates.Gone;
                    _timerValueTv!.Visibility = ViewStates.Gone;
                    _mainTextTv!.Text = TranslationHelper.GetString("dataAcquisition");
                    _infoTv!.Visibility = ViewStates.Gone;
                    _emailTv!.Visibility = ViewStates.Gone;
                    _email2Tv!.Visibility = ViewStates.Gone;
                    _resendBn!.Visibility = ViewStates.Gone;
                });
            }

            private void HandleOnTickCallback(int min, int sec)
            {
                // Minutes and seconds are padded to two digits each, so (0, 5) becomes "00:05" and
                // (1, 0) becomes "01:00".
                var timeStr = string.Format("{0:00}:{1:00}", min, sec);
                _context.RunOnUiThread(() => _timerValueTv!.Text = timeStr);
            }

            private void HandleOnFinishCallback()
            {
                // When the countdown ends, the label reads 00:00 and resend becomes enabled, with
                // its active background.
                _context.RunOnUiThread(() => 
                {
                    _timerValueTv!.Text = "00:00"; 
                    _resendBn!.Enabled = true;
                    _resendBn!.SetBackgroundResource(Resource.Drawable.resend_bn_active);
                });
            }

            private void ResendInit()
            {
                _resendBn!.Text = TranslationHelper.GetString("sendLinkRepeatedly");
                _resendBn!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);
                // The async lambda awaits the handler. Errors from Resend are handled inside
                // HandlingAuthorizeServerErrors.
                _resendBn!.Click += async (s,e) => await OnResendBnClick(s,e);
            }

            private async Task OnResendBnClick(object? sender, EventArgs e)
            {
                // With no connection, only a toast is shown. The request is skipped and no event
                // is logged.
                if (!_httpService.IsConnected)
                {
                    Toast.MakeText(_context, TranslationHelper.GetString("checkInternetConnection"), ToastLength.Short)?.Show();
                    return;
                }

                _context._firebaseAnalyticsWrapper.LogEvent("click_resend_on_sign_up", true, false);

                await SignUpHelper.HandlingAuthorizeServerErrors(
                    Resend,
                    s => Toast.MakeText(_context, s, ToastLength.Short)?.Show(),
                    _context.OnErrorFinallyAction);
            }

            private async Task Resend()
            {
                ShowActivityIndicator(true);
                AccountVerificationModel accountVerificationModel;
                try
                {
                    // A resend uses a fresh GUID and passes the advertising consent the checkbox
                    // shows, as Send does.
                    accountVerificationModel = await _context._enterHelper.TryVerificate(_emailTv.Text, Guid.NewGuid().ToString(), _context._checkbox.Checked);
                }
                finally
                {
                    // A failed request hides the spinner too, so the resend button comes back.
                    ShowActivityIndicator(false);
                }
                // On success the new token and trimmed email replace the cached ones, the
                // countdown restarts, and a new wait begins.
                SignInCache.SetEnter(accountVerificationModel.ActionJwt, _context._onCardInfo.EmailTextView.Text?.Trim());
                LaunchTimer();
                await TryAuthorizeAsync(accountVerificationModel);
            }

            private void ShowActivityIndicator(bool isShow)
            {
                // The spinner and the resend button swap visibility, so the user sees exactly one
                // of them at a time.
                _activityIndicator!.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
                _resendBn!.Visibility = isShow ? ViewStates.Gone : ViewStates.Visible;
            }

            private void ActivityIndicatorInit()
            {
                _activityIndicator = _context.FindViewById<ProgressBar>(Resource.Id.spin_kit);
                // The spinner drawable is tinted with the accent color in Multiply mode.
                _activityIndicator!.IndeterminateDrawable!.SetColorFilter(_context.Resources!.GetColor(Resource.Color.colorAccent), PorterDuff.Mode.Multiply);
                _activityIndicator.Visibility = ViewStates.Gone;
                _resendBn = _context.FindViewById<Button>(Resource.Id.resendBn);
            }

            private void Email2TVInit()
            {
                _email2Tv = _context.FindViewById<TextView>(Resource.Id.email2);
                _email2Tv!.Text = TranslationHelper.GetString("waitingEmailTextInfo");
                _email2Tv!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);
            }

            private void EmailTVInit(string email)
            {
                _emailTv = _context.FindViewById<TextView>(Resource.Id.email);
                _emailTv!.Text = email;
                _emailTv!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);
                // Middle ellipsizing keeps both the start and the end of a long address visible.
                _emailTv!.Ellipsize = TextUtils.TruncateAt.Middle;
            }

            private void TimerMainInit()
            {
                _timerMainTv = _context.FindViewById<TextView>(Resource.Id.timerMain);
                _timerMainTv!.Text = TranslationHelper.GetString("requestAfter");
                _timerMainTv!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);

                // The timer label is hidden when the display is shorter than 700 dp in pixels. For
                // example, at a density of 2 the limit is 1400 px, so a display 1280 px high hides
                // it.
                if (_context.WindowManager!.DefaultDisplay!.Height < (700 * DeviceDisplay.MainDisplayInfo.Density))
                {
                    _timerMainTv.Visibility = ViewStates.Gone;
                }
            }

            private void InfoInit()
            {
                _infoTv = _context.FindViewById<TextView>(Resource.Id.info);
                _infoTv!.Text = TranslationHelper.GetString("onYourEmailAddress");
                _infoTv!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);
            }

            private void MainTextInit()
            {
                _mainTextTv = _context.FindViewById<TextView>(Resource.Id.mainText);
                _mainTextTv!.Text = TranslationHelper.GetString("waitingConfirm");
                _mainTextTv!.SetTypeface(Typefaces.GetFiraSansRegular(_context), TypefaceStyle.Normal);

                // The main text is hidden below 675 dp in pixels. For example, at a density of 3
                // the limit is 2025 px.
                if (_context.WindowManager!.DefaultDisplay!.Height < (675 * DeviceDisplay.MainDisplayInfo.Density))
                {
                    _mainTextTv.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Owns the five inputs and exposes their texts through ISignUpFields. Every field except
        /// phone also refreshes the Next background on each change, since phone plays no part in
        /// CheckInfoValid.
        /// </summary>
        private class EditableTextFields : ISignUpFields
        {
            public TextInputEditText SurnameEt { get; private set; }
            public TextInputEditText NameEt { get; private set; }
            public TextInputEditText PositionEt { get; private set; }
            public TextInputEditText PhoneEt { get; private set; }
            public TextInputEditText CompanyEt { get; private set; }


            private List<TextInputEditText> _allTextInputEditTexts;
            private readonly SignUpActivity _context;
            public EditableTextFields(SignUpActivity context)
            {
                _context = context;
            }

            /// <summary>
            /// Every assignment fires that field's TextChanged handlers, which update the preview
            /// and the Next background.
            /// </summary>
            public void FillByModel(SignInModel signInModel)
            {
                SurnameEt.Text = signInModel.Surname;
                NameEt.Text = signInModel.Name;
                PositionEt.Text = signInModel.Position;
                PhoneEt.Text = signInModel.Phone;
                CompanyEt.Text = signInModel.Company;
            }

            public void SurnameInit(EventHandler<TextChangedEventArgs> action)
            {
                var editLayout = _context.FindViewById<TextInputLayout>(Resource.Id.surname_edit_layout)!;
                editLayout.Hint = TranslationHelper.GetString("surname");
                SurnameEt = _context.FindViewById<TextInputEditText>(Resource.Id.surname_et)!;

                SurnameEt.TextChanged += action;
                SurnameEt.TextChanged += ChangeNextBnClickable;
            }

            public void PhoneInit(EventHandler<TextChangedEventArgs> action)
            {
                var editLayout = _context.FindViewById<TextInputLayout>(Resource.Id.phone_edit_layout)!;
                editLayout.Hint = TranslationHelper.GetString("phone");
                PhoneEt = _context.FindViewById<TextInputEditText>(Resource.Id.phoneEt)!;

                PhoneEt.TextChanged += action;
            }

            public void PositionInit(EventHandler<TextChangedEventArgs> action)
            {
                var editLayout = _context.FindViewById<TextInputLayout>(Resource.Id.post_edit_layout)!;
                editLayout.Hint = TranslationHelper.GetString("position");
                PositionEt = _context.FindViewById<TextInputEditText>(Resource.Id.et_post)!;

                PositionEt.TextChanged += action;
                PositionEt.TextChanged += ChangeNextBnClickable;
            }

            public void NameInit(EventHandler<TextChangedEventArgs> action)
            {
                var editLayout = _context.FindViewById<TextInputLayout>(Resource.Id.name_edit_layout)!;
                editLayout.Hint = TranslationHelper.GetString("name");
                NameEt = _context.FindViewById<TextInputEditText>(Resource.Id.name_et)!;

                NameEt.TextChanged += action;
                NameEt.TextChanged += ChangeNextBnClickable;
            }

            public void CompanyInit(EventHandler<TextChangedEventArgs> action)
            {
                var editLayout = _context.FindViewById<TextInputLayout>(Resource.Id.company_edit_layout)!;
                editLayout.Hint = TranslationHelper.GetString("companyName");
                CompanyEt = _context.FindViewById<TextInputEditText>(Resource.Id.companyEt)!;

                CompanyEt.TextChanged += action;
                CompanyEt.TextChanged += ChangeNextBnClickable;
            }

            /// <summary>
            /// The list keeps the references that exist at call time, so it must be built after all
            /// five Init calls.
            /// </summary>
            public void CreateList()
            {
                _allTextInputEditTexts = new List<TextInputEditText>()
                {
                    NameEt, SurnameEt, PositionEt, PhoneEt, CompanyEt
                };
            }

            public string Name => NameEt.Text;
            public string Surname => SurnameEt.Text;
            public string Phone => PhoneEt.Text;
            public string Position => PositionEt.Text;
            public string Company => CompanyEt.Text;

            /// <summary>
            /// Each non-null text is trimmed in place. Each assignment fires TextChanged and so
            /// refreshes the preview.
            /// </summary>
            public void PrepareTexts()
            {
                foreach (var textInputEditText in _allTextInputEditTexts.Where(textInputEditText => textInputEditText?.Text != null))
                {
                    textInputEditText.Text = textInputEditText.Text.Trim();
                }
            }

            public bool CheckInfoValid()
            {
                // Name and surname must both be non-blank, and the company rule must hold as well.
                return CheckPersonalInfoValid() && CheckCompanyInfoValid();
            }


            private bool CheckPersonalInfoValid()
            {
                return !string.IsNullOrWhiteSpace(NameEt.Text) &&
                       !string.IsNullOrWhiteSpace(SurnameEt.Text);
            }

            private bool CheckCompanyInfoValid()
            {
                // This is false only when a position is filled while the company is blank. For
                // example, position "Manager" with no company fails, while both blank passes.
                return !string.IsNullOrWhiteSpace(CompanyEt.Text) ||
                       (string.IsNullOrWhiteSpace(PositionEt.Text) && string.IsNullOrWhiteSpace(CompanyEt.Text));
            }

            private void ChangeNextBnClickable(object s, Android.Text.TextChangedEventArgs e)
            {
                // Only the background changes, between the active and disabled drawables.
                // Clickable is not touched here.
                _context._nextButton.SetBackgroundResource(CheckInfoValid() ? Resource.Drawable.resend_bn_active : Resource.Drawable.resend_bn_disable);
            }
        }

        /// <summary>
        /// Holds the preview labels that mirror the inputs, plus the email that comes from the
        /// starting intent.
        /// </summary>
        private class OnCardInfo
        {
            public TextView EmailTextView { get; private set; }
            public TextView NameTextView { get; private set; }
            public TextView CompanyTextView { get; private set; }
            public TextView PositionTextView { get; private set; }
            public TextView PhoneTextView { get; private set; }

            public ImageView PhotoImageView { private get; set; }

            public void Init(SignUpActivity context)
            {
                EmailInit(context);
                NameInit(context);
                PositionInit(context);
                CompanyInit(context);
                PhoneTextView = context.FindViewById<TextView>(Resource.Id.phonePseudo)!;
                PhotoImageView = context.FindViewById<ImageView>(Resource.Id.photoView)!;
            }

            public void FillByModel(SignInModel signInModel)
            {
                EmailTextView.Text = signInModel.Email;
                NameTextView.Text = signInModel.Name + " " + signInModel.Surname;
                CompanyTextView.Text = signInModel.Company;
                PositionTextView.Text = signInModel.Position;
                PhoneTextView.Text = signInModel.Phone;
            }

            private void CompanyInit(Activity context)
            {
                CompanyTextView = context.FindViewById<TextView>(Resource.Id.companyPseudo)!;
                CompanyTextView.Ellipsize = TextUtils.TruncateAt.End;
            }

            private void PositionInit(Activity context)
            {
                PositionTextView = context.FindViewById<TextView>(Resource.Id.postPseudo)!;
                PositionTextView.Ellipsize = TextUtils.TruncateAt.End;
            }

            private void NameInit(Activity context)
            {
                NameTextView = context.FindViewById<TextView>(Resource.Id.namePseudo)!;
                NameTextView.Ellipsize = TextUtils.TruncateAt.End;
            }

            private void EmailInit(SignUpActivity context)
            {
                EmailTextView = context.FindViewById<TextView>(Resource.Id.emailPseudo)!;
                // Any extras count as coming from onboarding. The email is read from the
                // LogInEmail extra, and if that key is absent the text is set to null.
                if (context.Intent?.Extras != null)
                {
                    EmailTextView.Text = context.Intent.GetStringExtra(ActivityResultExtraNames.LogInEmail);
                    context._isFromOnboarding = true;
                }

                EmailTextView.Ellipsize = TextUtils.TruncateAt.End;
            }
        }

        /// <summary>
        /// The shape that NextButtonOnClick serializes to JSON in SignInCache and OnCreate reads
        /// back. Only ImageBytes is filled in Attachment.
        /// </summary>
        private class SignInModel
        {
            public string Name { get; set; }
            public string Surname { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
            public string Company { get; set; }
            public string Position { get; set; }
            public AttachmentAndroidModel Attachment { get; set; }
        }
    }
}
