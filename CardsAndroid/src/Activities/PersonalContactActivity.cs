/*
 * Shows one collected contact: it loads the contact whose id comes in the intent through
 * ContactHelper.GetContact, fills the text views, hides empty ones and actions that cannot be
 * used, then downloads the photo. The buttons are wired before the contact arrives and do nothing
 * while it is null. Edit sends the contact as JSON to EditPersonalContactDataActivity, and a saved
 * edit reloads it through LoadContact.
 */
using System;
using System.Threading.Tasks;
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
using CardsAndroid.NativeClasses;
using CardsPCL.Localization;
using Newtonsoft.Json;
using AccountContact = CardsPCL.Models.AccountContact;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// One collected contact with its photo, and the ways to reach, share or edit it.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PersonalContactActivity : BaseActivity
    {
        /// <summary>
        /// Null until the first load succeeds; a failed reload keeps the contact that was loaded
        /// before.
        /// </summary>
        private AccountContact _contact;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_personal_contact);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("сontactHeader");
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
            InitButton(Resource.Id.emailBn, "email", () => ContactHelper.SendEmail(_contact.Email));
            InitButton(Resource.Id.smsBn, "send", () => ContactHelper.SendSMSContact(this, _contact.MobilePhone));
            InitButton(Resource.Id.callBn, "call_with_contact", () => ContactHelper.CallContact(this, _contact.MobilePhone));
            InitButton(Resource.Id.shareBn, "shareContact", () => ContactHelper.OnShareClickPersonal(this, _contact));
            InitButton(Resource.Id.editBn, "editContact", OpenEdit);

            // A missing extra gives id 0, which is still passed to GetContact.
            await LoadContact(Intent.GetIntExtra(ActivityResultExtraNames.ContactId, 0));
        }

        /// <summary>
        /// A saved edit returns the contact id and the contact is read again from the server.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == ActivityRequestCodes.EditedContact && resultCode == Result.Ok &&
                data?.HasExtra(ActivityResultExtraNames.ContactId) == true)
            {
                // The reload uses the id of the contact already shown, not the id returned in the
                // result.
                await LoadContact(_contact.ContactID);
            }
        }

        private void InitButton(int id, string textKey, Action action)
        {
            var button = FindViewById<Button>(id);
            button.Text = TranslationHelper.GetString(textKey);
            button.Click += (s, e) =>
            {
                // Taps before the contact has loaded are ignored rather than failing on a null
                // contact.
                if (_contact != null)
                {
                    action();
                }
            };
        }

        private async Task LoadContact(int contactId)
        {
            try
            {
                _contact = await ContactHelper.GetContact(contactId);
            }
            catch (Exception e)
            {
                _logger.Error(e, "PersonalContactActivity.LoadContact error");
                // A failed load returns here, before any view has been filled.
                ToastAndBack(TranslationHelper.GetString("smthngWentWrong"));
                return;
            }

            // The last name comes first; when one part is missing the extra space is trimmed, so
            // FirstName "X" with no LastName shows "X".
            SetText(Resource.Id.contactNameTv, $"{_contact.LastName} {_contact.FirstName}".Trim());
            SetText(Resource.Id.contactCompanyTv, _contact.CompanyName);
            SetText(Resource.Id.contactPositionTv, _contact.Position);
            SetText(Resource.Id.contactPhoneTv, _contact.MobilePhone);
            SetText(Resource.Id.contactEmailTv, _contact.Email);
            SetText(Resource.Id.contactCommentTv, _contact.Description);

            // The phone actions need a number, the e-mail action an address.
            var hasPhone = !string.IsNullOrWhiteSpace(_contact.MobilePhone);
            FindViewById<Button>(Resource.Id.callBn).Visibility = hasPhone ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<Button>(Resource.Id.smsBn).Visibility = hasPhone ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<Button>(Resource.Id.emailBn).Visibility = string.IsNullOrWhiteSpace(_contact.Email) ? ViewStates.Gone : ViewStates.Visible;

            // The photo is loaded after the texts, and its own catch keeps a download failure from
            // affecting the fields already shown.
            var photoIv = FindViewById<ImageView>(Resource.Id.contactPhotoIv);
            try
            {
                // Without an image URL nothing is downloaded and the default photo is shown.
                var photo = _contact.Image?.Url != null ? await NativeMethods.DownloadFromUrl(_contact.Image.Url, _contact.Image.Id) : null;
                if (photo?.Bitmap != null)
                {
                    photoIv.SetImageBitmap(photo.Bitmap);
                }
                else
                {
                    photoIv.SetImageResource(Resource.Drawable.defaultUserPhotoIc);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "PersonalContactActivity photo download error");
                photoIv.SetImageResource(Resource.Drawable.defaultUserPhotoIc);
            }
        }

        /// <summary>
        /// Empty fields are hidden rather than shown blank.
        /// </summary>
        private void SetText(int id, string text)
        {
            var textView = FindViewById<TextView>(id);
            textView.Text = text;
            textView.Visibility = string.IsNullOrWhiteSpace(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        private void OpenEdit()
        {
            var intent = new Intent(this, typeof(EditPersonalContactDataActivity));
            // The whole contact goes to the edit screen as JSON; the result is handled under
            // ActivityRequestCodes.EditedContact.
            intent.PutExtra(ActivityResultExtraNames.EditedContactModels, JsonConvert.SerializeObject(_contact));
            StartActivityForResult(intent, ActivityRequestCodes.EditedContact);
        }
    }
}
