/*
 * Saves a card's company and then its person through the shared HTTP service, reporting progress
 * to the screen through the callbacks given to the constructor. UpdateCompanyInfo either creates
 * the company or updates it, then writes the server id into the CompanyDataModel this object
 * holds. UpdatePersonalInfo builds the card from that same model, so an id set by the company step
 * is visible to it. Call wraps every request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CardsPCL.Constants;
using CardsPCL.Helper;
using CardsPCL.Models;
using CommonServiceLocator;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;

namespace CardsPCL.BusinessLogic
{
    /// <summary>
    /// Saves an edited card: first its company (created when the card has none yet, else updated),
    /// then the card itself. A 401 from the server becomes UnauthorizedAccessException.
    /// </summary>
    public class EditCompanyProcessLogic
    {
        private readonly CompanyDataModel _companyData;
        private readonly PersonalDataModel _personalData;
        private readonly Action<string> _infoBlockJsonProcessing;
        private readonly Action<bool> _companyBlockVisibilityChanger;
        private readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();

        /// <param name="infoBlockJsonProcessing">Gets the company form as JSON once the server has it (with its new id).</param>
        /// <param name="companyBlockVisibilityChanger">Gets true when the card has just got a company.</param>
        public EditCompanyProcessLogic(CompanyDataModel companyData, PersonalDataModel personalData,
            Action<string> infoBlockJsonProcessing, Action<bool> companyBlockVisibilityChanger)
        {
            _companyData = companyData;
            _personalData = personalData;
            _infoBlockJsonProcessing = infoBlockJsonProcessing;
            _companyBlockVisibilityChanger = companyBlockVisibilityChanger;
        }

        public async Task UpdateCompanyInfo(AttachmentsUploadModel documentsAndLogo, bool cardHasNoCompany)
        {
            var company = DataModelsConverter.GetDataFromCompanyCard(_companyData);
            // If documentsAndLogo is null, or its LogoId is null or not above zero, the comparison
            // is false. The company then keeps the logo id the converter set; a LogoId of 12
            // replaces it with 12.
            if (documentsAndLogo?.LogoId > 0)
                company.LogoAttachmentID = documentsAndLogo.LogoId;

            // A CompanyId of zero or below means the server holds no company for this card yet. In
            // that case a create is sent even when the caller passed false.
            if (cardHasNoCompany || _companyData.CompanyId <= 0)
            {
                var created = await Call(() => _httpService.CompanyCreateAsync(company));
                // Storing the new id in the shared model makes the next save take the update
                // branch instead of creating a second company.
                _companyData.CompanyId = created.Id;
                _companyBlockVisibilityChanger?.Invoke(true);
            }
            else
            {
                await Call(() => _httpService.CompanyUpdateAsync(company, _companyData.CompanyId));
            }
            // The model is serialized only after a successful request, because an exception from
            // Call skips this line.
            _infoBlockJsonProcessing?.Invoke(JsonConvert.SerializeObject(_companyData));
        }

        public async Task UpdatePersonalInfo(List<int> imageIds, int cardId, bool isPrimary, bool isFreeSub)
        {
            // A free subscription always uses the free id. Otherwise the stored "SubscriptionId"
            // preference is used, falling back to the free id when nothing is stored.
            var subscriptionId = isFreeSub ? Other.FreeSubscriptionId : Xamarin.Essentials.Preferences.Get("SubscriptionId", Other.FreeSubscriptionId);
            var card = DataModelsConverter.GetDataFromUsersCard(_personalData, _companyData, subscriptionId);
            card.IsPrimary = isPrimary;
            card.Person.Attachments = imageIds;
            // The update's result is discarded; the lambda returns true only so the call fits
            // Call's generic signature.
            await Call(async () => { await _httpService.CardUpdateAsync(cardId, card); return true; });
        }

        /// <summary>
        /// Only a 401 is converted. Other status codes and other exceptions reach the caller
        /// unchanged.
        /// </summary>
        private static async Task<T> Call<T>(Func<Task<T>> request)
        {
            try
            {
                return await request();
            }
            catch (HttpServiceStatusCodeException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The original exception is kept as the inner exception, so its details stay
                // available.
                throw new UnauthorizedAccessException(e.Message, e);
            }
        }
    }
}
