/*
 * Loads one card from the server and splits it into a personal form and a company form. Each form
 * is edited on its own screen started for result, while the card name is edited here. OnCreate
 * clears drafts from earlier edits, fetches the card and fills the forms, photos and company logo.
 * OnActivityResult replaces a form with what its screen returns, and _changedSomething makes back
 * ask before leaving. Save checks the name, uploads photos without an id, then passes forms,
 * networks and flags to EditCompanyProcessActivity and closes. Statics here and on
 * EditCompanyDataActivity carry state between these screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Constants;
using CardsPCL.Localization;
using CardsPCL.Models;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Models;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using ApiSocialNetworkModel = SolroBex.Common.HTTP.Models.SocialNetworkModel;
using SocialNetworkModel = CardsAndroid.Models.SocialNetworkModel;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Edits one card: its name here, its personal and company parts on their own screens. Saving
    /// hands everything to EditCompanyProcessActivity, which sends it to the server.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditActivity : BaseActivity
    {
        /// <summary>
        /// These codes tell OnActivityResult which part screen has returned.
        /// </summary>
        private const int PersonalDataRequestCode = 1;
        private const int CompanyDataRequestCode = 2;

        /// <summary>
        /// Set from the loaded card and by BaseActivity.CompanyBlockVisibilityChanger. It decides
        /// whether the company button opens the edit screen or the add screen.
        /// </summary>
        public static bool CardHasCompany { get; set; }

        /// <summary>
        /// The company of a corporate card is managed by the corporation and only shown.
        /// </summary>
        public static bool IsCompanyReadOnly { get; private set; }

        /// <summary>
        /// The card's photos; those without an Id are uploaded when the card is saved.
        /// </summary>
        public static List<AttachmentAndroidModel> ImagesList { get; set; } = new List<AttachmentAndroidModel>();

        private int _cardId;
        private CardsDataModel _card;
        private PersonalDataModel _personalData;
        private CompanyDataModel _companyData;
        private List<SocialNetworkModel> _personalNetworks;
        private List<SocialNetworkModel> _companyNetworks;
        /// <summary>
        /// Set by edits to the name or by a returned part; while true, back asks for confirmation.
        /// </summary>
        private bool _changedSomething;

        private TextInputEditText _cardNameEt;
        private LinearLayout _contentLl;
        private LinearLayout _loadingLl;
        private TextView _loadingTv;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_edit);
            _alertBuilder = new AlertDialog.Builder(this);
            _cardId = this.GetCardId();
            InitElements();

            // When the check fails, the screen stays on its loading view and nothing is fetched.
            if (!ConnectionHelper.ConnectionCheck(this))
            {
                return;
            }

            // Drafts of an earlier edit (logo, photos, networks) must not leak into this one.
            await CleanHelper.Clear();
            // Resetting must happen before FillFromCard, which writes this card's logo into
            // EditCompanyDataActivity and its photos into ImagesList.
            EditCompanyDataActivity.ChangedCompanyData = false;
            ImagesList = new List<AttachmentAndroidModel>();

            _card = await SimpleCatchResult(() => _httpService.CardGetAsync(_cardId));
            // Null means SimpleCatchResult has already reported the failure; the loading view
            // stays.
            if (_card == null)
            {
                return;
            }

            await FillFromCard();
            // Content is shown only after the forms are filled, so the part buttons never
            // serialize unfilled forms.
            _loadingLl.Visibility = ViewStates.Gone;
            _contentLl.Visibility = ViewStates.Visible;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled part screen, or one returning no data, leaves the current forms as they
            // are.
            if (resultCode != Result.Ok || data == null)
            {
                return;
            }

            switch (requestCode)
            {
                case PersonalDataRequestCode:
                    // A returned part replaces its whole form and network list, not single fields.
                    _personalData = JsonConvert.DeserializeObject<PersonalDataModel>(data.GetStringExtra(ActivityResultExtraNames.CardDataModel));
                    _personalNetworks = SocialNetworkHelper.DeserializeSocialNetworkModels(data.GetStringExtra(ActivityResultExtraNames.PersonalSocialModels));
                    _changedSomething = true;
                    break;
                case CompanyDataRequestCode:
                    _companyData = JsonConvert.DeserializeObject<CompanyDataModel>(data.GetStringExtra(ActivityResultExtraNames.CompanyDataModel));
                    _companyNetworks = SocialNetworkHelper.DeserializeSocialNetworkModels(data.GetStringExtra(ActivityResultExtraNames.CompanySocialModels));
                    _changedSomething = true;
                    break;
            }
        }

        public override void OnBackPressed()
        {
            if (_changedSomething)
            {
                // Confirming closes without saving; the empty action keeps the user on this
                // screen.
                AlertTemplate.ShowBackAlert(_alertBuilder, AlertTemplate.EmptyAction, (s, e) => Finish());
                return;
            }

            base.OnBackPressed();
        }

        private void InitElements()
        {
            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("editing");
            _loadingLl = FindViewById<LinearLayout>(Resource.Id.loading_ll);
            _loadingTv = FindViewById<TextView>(Resource.Id.main_text_tv);
            _loadingTv.Text = TranslationHelper.GetString("dataAcquisition");
            _contentLl = FindViewById<LinearLayout>(Resource.Id.contentLl);
            FindViewById<TextInputLayout>(Resource.Id.cardNameTil).Hint = TranslationHelper.GetString("cardName");
            _cardNameEt = FindViewById<TextInputEditText>(Resource.Id.cardNameEt);
            // The name is set before TextChanged is subscribed, so filling it in does not count as
            // a change.
            _cardNameEt.Text = Intent.GetStringExtra(ActivityResultExtraNames.CurrentCardName);
            _cardNameEt.TextChanged += (s, e) => _changedSomething = true;

            var personalDataBn = FindViewById<Button>(Resource.Id.personalDataBn);
            personalDataBn.Text = TranslationHelper.GetString("personalData");
            // The form is serialized when the button is tapped, so each part screen gets the
            // latest version returned to this screen.
            personalDataBn.Click += (s, e) => OpenPart(typeof(PersonalDataActivity), PersonalDataRequestCode,
                ActivityResultExtraNames.CardDataModel, JsonConvert.SerializeObject(_personalData), _personalNetworks, null);

            // The target screen is chosen at tap time from CardHasCompany, which can change after
            // the card loads.
            FindViewById<Button>(Resource.Id.companyDataBn).Click += (s, e) => OpenPart(
                CardHasCompany ? typeof(EditCompanyDataActivity) : typeof(CompanyDataActivity), CompanyDataRequestCode,
                ActivityResultExtraNames.CompanyDataModel, JsonConvert.SerializeObject(_companyData), null, _companyNetworks);

            var saveBn = FindViewById<Button>(Resource.Id.saveBn);
            saveBn.Text = TranslationHelper.GetString("save");
            saveBn.Click += async (s, e) => await Save();
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
        }

        private void OpenPart(Type screen, int requestCode, string modelKey, string model,
            List<SocialNetworkModel> personalNetworks, List<SocialNetworkModel> companyNetworks)
        {
            var intent = new Intent(this, screen);
            intent.PutExtra(modelKey, model);
            // Only one list goes to each part; the other key is left out.
            if (personalNetworks != null)
            {
                intent.PutExtrasSocialNetworks(personalNetworks);
            }
            else
            {
                intent.PutExtra(ActivityResultExtraNames.CompanySocialModels, JsonConvert.SerializeObject(companyNetworks));
            }

            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// Copies the server card into the forms the part screens edit, and downloads its photos
        /// and company logo.
        /// </summary>
        private async Task FillFromCard()
        {
            // A missing person is replaced by an empty one, so every field below reads null
            // instead of throwing.
            var person = _card.Person ?? new PersonModel();
            // The company comes from the card or else from its employment. It counts only with an
            // Id above 0, so a company with Id 0 is treated as none.
            var company = _card.Company ?? _card.Employment?.Company;
            CardHasCompany = company != null && company.Id > 0;
            // The company is read-only only when the card has a company and the subscription
            // features are loaded with the prohibition set to true.
            IsCompanyReadOnly = CardHasCompany && _subscriptionService.Features?.IsProhibitionCorporateCardData == true;

            _personalData = new PersonalDataModel
            {
                MyCardName = _card.Name,
                MyName = person.FirstName,
                MySurname = person.LastName,
                MyMiddlename = person.MiddleName,
                MyPhone = person.MobilePhone,
                MyHomePhone = person.HomePhone,
                MyBirthDate = person.BirthDate,
                MyEmail = person.Email,
                MySite = person.SiteUrl,
                MyDegree = person.Education,
                MyPosition = _card.Employment?.Position,
                Location = person.Location ?? new LocationModel()
            };
            _personalNetworks = ToAppNetworks(person.SocialNetworks);

            // CompanyId 0 stands for no company. FoundationYear becomes text and is null when the
            // year is unknown; Location is never null.
            _companyData = new CompanyDataModel
            {
                CompanyId = CardHasCompany ? company.Id : 0,
                CompanyName = company?.Name,
                CompanyPhone = company?.Phone,
                CorporativePhone = _card.Employment?.Phone,
                CompanyEmail = company?.Email,
                Fax = company?.Fax,
                CorporativeSite = company?.SiteUrl,
                LinesOfBusiness = company?.Activity,
                Clients = company?.Customers,
                FoundationYear = company?.FoundedYear?.ToString(),
                Location = company?.Location ?? new LocationModel()
            };
            _companyNetworks = ToAppNetworks(company?.SocialNetworks);

            // The button text follows whether the card has a company, matching the screen the
            // button will open.
            FindViewById<Button>(Resource.Id.companyDataBn).Text =
                TranslationHelper.GetString(CardHasCompany ? "aboutCompany" : "addCompanyInfo");

            try
            {
                _loadingTv.Text = TranslationHelper.GetString("previousPhotosAcquisition");
                // Photos are processed one at a time, in gallery order; a null gallery adds
                // nothing.
                foreach (var photo in _card.Gallery?.ToArray() ?? Array.Empty<SolroBex.Common.HTTP.Models.AttachmentModel>())
                {
                    await UploadHelper.AddPhotosToListAttachment(ImagesList, photo);
                }

                // The logo is fetched only when it has a URL. Its id and the fetched attachment go
                // into EditCompanyDataActivity's statics.
                if (company?.Logo?.Url != null)
                {
                    EditCompanyDataActivity.LogoId = company.Logo.Id;
                    EditCompanyDataActivity.CroppedResult = await NativeMethods.GetAttachmentFromUrl(company.Logo.Url, company.Logo.Id);
                }
            }
            catch (Exception e)
            {
                // A failed photo or logo download is only logged, and the card still opens with
                // whatever was loaded before the failure.
                _logger.Error(e, "EditActivity photos download error");
            }
        }

        /// <summary>
        /// The app's fifteen networks, each with the link the server holds for it, if any.
        /// </summary>
        private static List<SocialNetworkModel> ToAppNetworks(List<ApiSocialNetworkModel> networks)
        {
            // Every default network is kept. Each name is mapped to a server id, and the first
            // server entry with that id supplies the link. A network the server lacks, or a null
            // list, leaves UsersUrl null.
            var list = SocialNetworkModel.GetDefaultList();
            foreach (var item in list)
            {
                var id = SocialNetworks.GetIdBySocialMediaName(item.SocialNetworkName);
                item.UsersUrl = networks?.FirstOrDefault(x => x.SocialNetworkID == id)?.ContactUrl;
            }

            return list;
        }

        private async Task Save()
        {
            var cardName = _cardNameEt.Text?.Trim();
            var currentCardName = Intent.GetStringExtra(ActivityResultExtraNames.CurrentCardName);
            // The other cards' names arrive as JSON in the intent; a missing extra gives an empty
            // list.
            var cardNames = JsonConvert.DeserializeObject<List<string>>(Intent.GetStringExtra(ActivityResultExtraNames.CardNames) ?? "[]");
            // The card's own current name is left out of the clash check. With names ["Work",
            // "Home"] and current "Work", typing "work" passes while "home" fails.
            var error = string.IsNullOrEmpty(cardName) ? TranslationHelper.GetString("cardNameIncorrect")
                : cardNames.Any(x => x != currentCardName && string.Equals(x?.Trim(), cardName, StringComparison.OrdinalIgnoreCase))
                    ? TranslationHelper.GetString("cardWithThisNameExists")
                    : null;
            if (error != null)
            {
                Toast.MakeText(this, error, ToastLength.Short)?.Show();
                return;
            }

            // Name checks run before the connection check, so a bad name is reported even when
            // offline.
            if (!ConnectionHelper.ConnectionCheck(this))
            {
                return;
            }

            // The name typed here overrides whatever name the personal form holds.
            _personalData.MyCardName = cardName;
            _contentLl.Visibility = ViewStates.Gone;
            _loadingLl.Visibility = ViewStates.Visible;
            _loadingTv.Text = TranslationHelper.GetString("photosAreBeingUploaded");

            // The server takes only photos it already has, so new ones are uploaded first and get
            // their ids in list order.
            var newPhotos = ImagesList.Where(x => !x.Id.HasValue && x.ImageBytes != null).ToList();
            if (newPhotos.Count > 0)
            {
                // When no Udid is stored, a new GUID is passed for this call only, since
                // Preferences.Get does not save its default.
                var uploaded = await SimpleCatchResult(() => UploadHelper.Upload(_authService.GetAccessJwt(),
                    Preferences.Get("Udid", Guid.NewGuid().ToString()), newPhotos));
                // The failure was already reported by SimpleCatchResult; the form is shown again
                // so the user can retry.
                if (uploaded?.AttachmentsIds == null)
                {
                    _loadingLl.Visibility = ViewStates.Gone;
                    _contentLl.Visibility = ViewStates.Visible;
                    return;
                }

                for (var i = 0; i < newPhotos.Count; i++)
                {
                    // newPhotos holds the same objects as ImagesList, so setting Id here marks
                    // them as uploaded there too. The response must hold at least as many ids as
                    // new photos.
                    newPhotos[i].Id = uploaded.AttachmentsIds[i];
                }
            }

            var intent = new Intent(this, typeof(EditCompanyProcessActivity));
            intent.PutExtra(ActivityResultExtraNames.CardIdKey, _cardId);
            intent.PutExtra(ActivityResultExtraNames.CardDataModel, JsonConvert.SerializeObject(_personalData));
            intent.PutExtra(ActivityResultExtraNames.CompanyDataModel, JsonConvert.SerializeObject(_companyData));
            // IsPrimary comes from the loaded card; IsFreeSub is passed through from this screen's
            // intent and is false when absent.
            intent.PutExtra(ActivityResultExtraNames.IsPrimary, _card.IsPrimary);
            intent.PutExtra(ActivityResultExtraNames.IsFreeSub, Intent.GetBooleanExtra(ActivityResultExtraNames.IsFreeSub, false));
            intent.PutExtrasSocialNetworks(_personalNetworks, _companyNetworks);
            StartActivity(intent);
            // Finishing removes the editor from the back stack, so leaving the process screen does
            // not return here.
            Finish();
        }
    }
}
