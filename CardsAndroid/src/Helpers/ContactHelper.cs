/*
 * Handles contact operations for the Android screens. Listing, fetching, deleting and updating go
 * through the service-located IHttpService, and DTOs are wrapped in AccountContact. Saving to the
 * phone builds an ActionInsert intent with ContactsContract data rows for company, phone, email,
 * note and an optional photo. If the IPermissionGranted host says contact permission must be
 * requested first, the save is deferred to its OnPermissionGranted callback. Sharing downloads the
 * contact's vCard bytes, writes them to the app's external files folder and sends them through a
 * FileProvider URI along with a text message. Dial and SMS pass the number to the system with '+'
 * escaped.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Widget;
using CardsAndroid.Interfaces;
using CardsAndroid.NativeClasses;
using CardsPCL;
using CardsPCL.Localization;
using CardsPCL.Models;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using CardsAndroid.Models;
using CardsPCL.Helper;
using AccountContact = CardsPCL.Models.AccountContact;

namespace CardsAndroid.Helpers
{
    public class ContactHelper
    {
        /// <summary>
        /// One shared instance, used here only to pick the contact image in UploadingPhotos.
        /// </summary>
        private static readonly NativeMethods _nativeMethods = new NativeMethods();

        /// <summary>
        /// This is an expression-bodied property, so the service locator is asked again on every
        /// access rather than once when the type loads.
        /// </summary>
        private static IHttpService _httpService =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IHttpService>();

        /// <summary>
        /// Returns an empty list, not null, when the service returns null. Otherwise each model is
        /// wrapped in an AccountContact in the order received.
        /// </summary>
        public static async Task<List<AccountContact>> GetContactsList()
        {
            var contacts = new List<AccountContact>();
            var contactModels = await _httpService.TryGetAccountsContactList();

            if (contactModels == null) return contacts;

            foreach (var p in contactModels.Select(model => new AccountContact(model))) contacts.Add(p);

            return contacts;
        }

        public static async Task<AccountContact> GetContact(int contactId)
        {
            var contactDto = await _httpService.GetContact(contactId);
            return new AccountContact(contactDto);
        }

        public static async Task<bool> IsDeleteContact(int[] contactId)
        {
            return await _httpService.DeleteContactAsync(contactId);
        }

        public static async Task<bool> UpdateContact(AccountContact contact)
        {
            // UploadingPhotos returns null when no image was picked, which leaves AttachmentID
            // null below.
            var photo = await UploadingPhotos();
            var contactDto = contact.GetDataFromContact();

            // The uploaded LogoId becomes the attachment only when it is greater than zero. A null
            // upload result or a LogoId of 0 both send null, meaning no attachment.
            contactDto.AttachmentID = photo?.LogoId > 0 ? Convert.ToInt32(photo?.LogoId) : (int?) null;

            return await _httpService.UpdateContactAsync(contactDto);
        }

        /// <summary>
        /// The callback given to IsNeedRequestContactPermission invokes the prompt action it
        /// receives. When a request is needed, the save waits in OnPermissionGranted; otherwise it
        /// runs at once.
        /// </summary>
        public static void SaveContact(Context context, IPermissionGranted permissionGranted, AccountContact contact)
        {
            if (permissionGranted
                .IsNeedRequestContactPermission((showPermission) => { showPermission.Invoke(); }))
            {
                permissionGranted.OnPermissionGranted = () => { SaveContactAfterPermission(context, contact); };
                return;
            }

            SaveContactAfterPermission(context, contact);
        }

        /// <summary>
        /// This is async void, so the caller cannot await it. The chooser opens only after the
        /// photo download finishes, and failures inside the try end as a toast.
        /// </summary>
        private static async void SaveContactAfterPermission(Context context, AccountContact contact)
        {
            // The name goes in as plain intent extras. The other fields travel as ContentValues
            // rows in the "data" extra.
            var intent = new Intent(Intent.ActionInsert, ContactsContract.RawContacts.ContentUri);
            var contactData = new List<ContentValues>
            {
                SetContactCompanyInfo(contact.CompanyName, contact.Position),
                SetContactPhone(contact.MobilePhone),
                SetContactEmail(contact.Email),
                SetContactDescription(contact.Description)
            };

            SetContactName(contact.FirstName, contact.LastName, intent);
            // Awaited before the extras are written, so the photo row is already in contactData
            // when the list is turned into an array.
            await SaveImageContact(context, contact, contactData);

            try
            {
                intent.PutParcelableArrayListExtra("data", contactData.ToArray());
                context.StartActivity(Intent.CreateChooser(intent, TranslationHelper.GetString("chooseToSaveContact")));
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to save the contact");
                Toast.MakeText(context, "Failed to save the contact", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// A photo row is added only when the contact has an Image. A failed download or compress
        /// shows a toast, and the contact is still saved without a photo.
        /// </summary>
        private static async Task SaveImageContact(Context context, AccountContact contact, List<ContentValues> ops)
        {
            if (contact.Image != null)
            {
                try
                {
                    var imageModel = await NativeMethods.DownloadFromUrl(contact?.Image?.Url);

                    var stream = new MemoryStream();

                    // Android ignores the quality argument for PNG, so 0 still gives a lossless
                    // image.
                    imageModel.Bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    var imageBytes = stream.ToArray();
                    ops.Add(SetContactPhoto(imageBytes));
                }
                catch (Exception)
                {
                    Toast.MakeText(context, "Failed to save photo contact", ToastLength.Short).Show();
                }
            }
        }

        private static void SetContactName(string firstName, string lastName, Intent intent)
        {
            // The name is written last name first, and a null part becomes empty. For example, a
            // missing first name gives "Doe " with a trailing space.
            intent.PutExtra("name", $@"{lastName ?? string.Empty} {firstName ?? string.Empty}");
            intent.PutExtra("mimetype", "vnd.android.cursor.item/name");
        }

        /// <summary>
        /// Each Set* helper returns one data row. The mimetype selects the ContactsContract kind,
        /// and data1 holds the main value.
        /// </summary>
        private static ContentValues SetContactPhone(string phoneNumber)
        {
            var phone = new ContentValues();
            phone.Put("data1", phoneNumber);
            phone.Put("mimetype", "vnd.android.cursor.item/phone_v2");
            return phone;
        }

        private static ContentValues SetContactCompanyInfo(string companyName, string position)
        {
            var company = new ContentValues();
            company.Put("data1", companyName ?? string.Empty);
            // In the organization row, data4 is the title column, so the position goes there.
            company.Put("data4", position ?? string.Empty);
            company.Put("mimetype", "vnd.android.cursor.item/organization");
            return company;
        }

        private static ContentValues SetContactEmail(string contactEmail)
        {
            var email = new ContentValues();
            email.Put("mimetype", "vnd.android.cursor.item/email_v2");
            email.Put("data1", contactEmail);
            return email;
        }

        private static ContentValues SetContactDescription(string contactDescription)
        {
            var personalDescription = new ContentValues();
            personalDescription.Put("mimetype", "vnd.android.cursor.item/note");
            personalDescription.Put("data1", contactDescription ?? string.Empty);
            return personalDescription;
        }

        private static ContentValues SetContactPhoto(byte[] imageBytes)
        {
            var photo = new ContentValues();
            photo.Put("mimetype", "vnd.android.cursor.item/photo");
            // In the photo row, data15 holds the image blob.
            photo.Put("data15", imageBytes);
            return photo;
        }

        /// <summary>
        /// '+' is percent-encoded before parsing so the tel: URI keeps it; for example, "+123"
        /// becomes "tel:%2B123". ActionDial only opens the dialer with the number filled in and
        /// does not place the call.
        /// </summary>
        public static void CallContact(Context context, string mobilePhone)
        {
            var intent = new Intent(Intent.ActionDial);
            var phone = mobilePhone.Replace("+", "%2B");
            Android.Net.Uri number = Android.Net.Uri.Parse("tel:" + phone);
            intent.SetData(number);
            context.StartActivity(intent);
        }

        public static async void SendEmail(string email)
        {
            var recipients = new List<string> {email};
            await EmailService.SendEmail(null, null, recipients, null);
        }

        /// <summary>
        /// Uses the same '+' escaping as CallContact. ActionView on an smsto: URI opens a messaging
        /// app addressed to the number.
        /// </summary>
        public static void SendSMSContact(Context context, string mobilePhone)
        {
            var intent = new Intent(Intent.ActionView);
            var phone = mobilePhone.Replace("+", "%2B");
            Android.Net.Uri number = Android.Net.Uri.Parse("smsto:" + phone);
            intent.SetData(number);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Builds the share text for the current culture and passes it, with the contact, to
        /// CreateShare.
        /// </summary>
        public static async void OnShareClick(Context context, AccountContact contact)
        {
            var message = SharingService.CombineTextMsgForSharingContact(contact, CultureInfo.CurrentCulture);
            await CreateShare(context, contact, message);
        }

        /// <summary>
        /// Performs the same steps as OnShareClick.
        /// </summary>
        public static async void OnShareClickPersonal(Context context, AccountContact contact)
        {
            var message = SharingService.CombineTextMsgForSharingContact(contact, CultureInfo.CurrentCulture);
            await CreateShare(context, contact, message);
        }

        /// <summary>
        /// Any exception, including from the vCard download or FileProvider, is logged and shown as
        /// the generic error toast. Nothing propagates to the async void callers.
        /// </summary>
        private static async Task CreateShare(Context context, AccountContact contact, string message)
        {
            try
            {
                var file = await SaveFile(context, contact.LastName, contact.FirstName, contact.ContactID);

                // A true result means there is no usable file: either the path is empty because
                // the server returned no vCard, or the path does not exist on disk.
                if (CheckOnNullOrExistsFile(file))
                {
                    Toast.MakeText(context, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Long)?.Show();

                    return;
                }

                // The authority must match a FileProvider declared in the app manifest. Otherwise
                // GetUriForFile throws and the catch below shows the error.
                var uri = FileProvider.GetUriForFile(context, "com.solrobexs.android.fileprovider",
                    new Java.IO.File(file));

                var shareIntent = new Intent();
                shareIntent.SetAction(Intent.ActionSend);
                shareIntent.SetType("text/plain");
                shareIntent.PutExtra(Intent.ExtraText, message);
                shareIntent.PutExtra(Intent.ExtraStream, uri);
                // Grants the receiving app read access to the content URI. Without it, the
                // attached vCard could not be opened.
                shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                context?.StartActivity(Intent.CreateChooser(shareIntent, TranslationHelper.GetString("share")));
            }
            catch (Exception e)
            {
                Toast.MakeText(context, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Long)?.Show();
                Log.Error(e, "Error save file contact");
            }
        }

        /// <summary>
        /// Returns null when no image was picked, and the upload is skipped.
        /// </summary>
        private static async Task<AttachmentsUploadModel> UploadingPhotos()
        {
            var resultImagesModel = await _nativeMethods.GetDocumentsContact();
            return resultImagesModel != null ? await UploadHelper.UploadContactImg(resultImagesModel) : null;
        }

        /// <summary>
        /// Returns the written path, or an empty string when the service returns no vCard bytes.
        /// The file name is built only from the last and first names, so sharing the same name
        /// again overwrites the earlier file.
        /// </summary>
        private static async Task<string> SaveFile(Context context, string lastName, string firstName, int id)
        {
            var contact = await _httpService.GetContactVcf(id);

            if (contact != null)
            {
                var vcfNameFile = System.IO.Path.Combine(context.GetExternalFilesDir(null).AbsolutePath,
                    $@"SolroBexs {lastName} {firstName}.vcf");
                File.WriteAllBytes(vcfNameFile, contact);
                return vcfNameFile;
            }

            return string.Empty;
        }

        private static bool CheckOnNullOrExistsFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return true;

            if (!File.Exists(file))
                return true;

            return false;
        }
    }
}
