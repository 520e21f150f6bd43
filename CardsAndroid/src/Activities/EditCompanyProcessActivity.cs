/*
 * Runs a portrait, no-history progress screen that saves an edited card and its company. It reads
 * the personal and company models from the launching intent as JSON and waits for a connection
 * check. If the check passes, it uploads documents and logo, then company info, then personal info
 * with the image ids, clears the cached edit state, and flags the cards list for redraw. Failures
 * are handled in UploadData: unauthorized access logs the user out, while other errors show a
 * message through ToastAndBack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsPCL.BusinessLogic;
using CardsPCL.Localization;
using CardsPCL.Models;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class EditCompanyProcessActivity : BaseActivity
    {
        private string _udid;
        private int _cardId;

        private TextView mainTextTv;

        private EditCompanyProcessLogic _processLogic;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _cardId = ExtrasHelper.GetCardId(this);

            var personalDataModel = JsonConvert.DeserializeObject<PersonalDataModel>(Intent.GetStringExtra(ActivityResultExtraNames.CardDataModel));
            var companyDataModel = JsonConvert.DeserializeObject<CompanyDataModel>(Intent.GetStringExtra(ActivityResultExtraNames.CompanyDataModel));

            SetContentView(Resource.Layout.activity_edit_company_process);

            // Preferences.Get does not store the default, so a fresh GUID is used for this run
            // whenever no "Udid" entry exists yet.
            _udid = Preferences.Get("Udid", Guid.NewGuid().ToString());

            InitElements();

            // When the connection check fails, the method returns before uploading and before
            // calling Finish, so this screen stays open.
            if (!ConnectionHelper.ConnectionCheck(this))
            {
                return;
            }

            // UploadData catches every exception, so Finish is reached whether or not the upload
            // succeeded.
            await UploadData(companyDataModel, personalDataModel);

            Finish();
        }

        #region Methods

        private async Task UploadData(CompanyDataModel companyDataModel, PersonalDataModel personalDataModel)
        {
            try
            {
                await UpdateCompanyAndCard(companyDataModel, personalDataModel);
            }
            catch (UnhandledServerException e)
            {
                ToastAndBack(e.Message);
            }
            catch (UnauthorizedAccessException)
            {
                ShowSeveralDevicesRestriction();
            }
            catch (Exception e)
            {
                _logger.Error(e, "EditCompanyProcessActivity.UploadData error");

                ToastAndBack(TranslationHelper.GetString("smthngWentWrong"));
            }
        }

        private async Task UpdateCompanyAndCard(CompanyDataModel companyDataModel, PersonalDataModel personalDataModel)
        {
            // Photos go first because their upload result is handed to UpdateCompanyInfo. The
            // result is null when there are no documents or logo to send.
            var resultDocumentsAndLogoJson = await UploadingPhotos();

            PrepareCompanyData(companyDataModel);

            mainTextTv.Text = TranslationHelper.GetString("cardIsSynchronizing");
            _processLogic = new EditCompanyProcessLogic(companyDataModel, personalDataModel, InfoBlockJsonProcessing, CompanyBlockVisibilityChanger);

            // Company info is sent only when the company edit screen flagged a change. The second
            // argument is true when the card had no company before.
            if (EditCompanyDataActivity.ChangedCompanyData)
            {
                await _processLogic.UpdateCompanyInfo(resultDocumentsAndLogoJson, !EditActivity.CardHasCompany);
            }

            // Only images that are non-null and carry an id are kept. For example, a list of
            // [image with id 5, null, image without id] yields [5].
            var resultListOfImagesJson = (from image in EditActivity.ImagesList where image != null && image.Id.HasValue select image.Id.Value).ToList();

            PreparePersonalData(personalDataModel);

            bool IsPrimary = Intent.GetBooleanExtra(ActivityResultExtraNames.IsPrimary, false);
            bool IsFreeSub = Intent.GetBooleanExtra(ActivityResultExtraNames.IsFreeSub, false);

            await _processLogic.UpdatePersonalInfo(resultListOfImagesJson, _cardId, IsPrimary, IsFreeSub);

            // Cleanup runs only after both updates return; any exception thrown above skips it and
            // the redraw flag.
            await CleanHelper.Clear();

            CardsListFragment.IsNeedRedraw = true;
        }

        private void PrepareCompanyData(CompanyDataModel companyDataModel)
        {
            var networks = SocialNetworkSaver.GetListOfNetworksFromIntent(this, ActivityResultExtraNames.CompanySocialModels);

            companyDataModel.SocialNetworkModelList = SocialNetworkHelper.GetCompanyNetworks(networks);
        }

        private void PreparePersonalData(PersonalDataModel personalDataModel)
        {
            var networks = SocialNetworkSaver.GetListOfNetworksFromIntent(this, ActivityResultExtraNames.PersonalSocialModels);

            personalDataModel.SocialNetworkModelList = SocialNetworkHelper.GetPersonalNetworks(networks);
        }

        private async Task<AttachmentsUploadModel> UploadingPhotos()
        {
            var accessJwt = _authService.GetAccessJwt();

            var documentsAndLogo = await _nativeMethods.GetDocumentsLogo();

            mainTextTv.Text = TranslationHelper.GetString("photosAreBeingUploaded");

            return documentsAndLogo != null ? await UploadHelper.Upload(accessJwt, _udid, null, documentsAndLogo) : null;
        }

        /// <summary>
        /// The static restriction flag is set before StartActivity so that MyCardActivity can read
        /// it when it opens.
        /// </summary>
        private void ShowSeveralDevicesRestriction()
        {
            CardsAndroid.NativeClasses.LogOutClass.LogOut(this);

            MyCardActivity.DeviceRestricted = true;

            var intent = new Intent(this, typeof(MyCardActivity));

            StartActivity(intent);
        }

        private void InitElements()
        {
            mainTextTv = FindViewById<TextView>(Resource.Id.maintextTextView);

            var progressbar = FindViewById<ProgressBar>(Resource.Id.progressbar);

            var color = Resources.GetColor(Resource.Color.color_primary_blue);

            // Multiply tints the indeterminate spinner drawable with the primary blue color.
            progressbar.IndeterminateDrawable.SetColorFilter(color, PorterDuff.Mode.Multiply);

            mainTextTv.Text = TranslationHelper.GetString("cardIsSynchronizing");

            mainTextTv.SetTypeface(Typefaces.GetFiraSansRegular(this), TypefaceStyle.Normal);
        }

        #endregion
    }
}
