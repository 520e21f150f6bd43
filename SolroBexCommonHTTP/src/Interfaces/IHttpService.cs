using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Models;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace SolroBex.Common.HTTP.Interfaces
{
    /// <summary>
    /// Class describe urls for http request.
    /// </summary>
    public interface IHttpService
    {
        /// <summary>
        /// Flag for schedule request.
        /// </summary>
        [Obsolete]
        bool CycledRequestCancelled { get; set; }

        /// <summary>
        /// New Etag value.
        /// </summary>
        string ETagNew { get; }

        /// <summary>
        /// Reports network state as the service sees it.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Flag if authorization is made.
        /// </summary>
        bool IsAuthorize { get; }

        /// <summary>
        /// Set culture
        /// </summary>
        /// <param name="culture"></param>
        void SetCulture(CultureInfo culture);

        /// <summary>
        /// Set header for setup header for periodic requests
        /// </summary>
        /// <param name="accessJwt"></param>
        /// <param name="udid"></param>
        void SetupFromCache(string accessJwt, string udid);

        /// <summary>
        /// Logout for cancel periodic requests
        /// </summary>
        void LogOut();

        /// <summary>
        /// Common.HTTP.AccountActions. Verification of the account owner.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="udid">Udid.</param>
        /// <param name="model">Request model</param>
        Task<AccountVerificationModel> AccountActionsVerificationAsync(string email, string udid, AccountVerificationRequestModel model);

        /// <summary>
        /// Common.HTTP.AccountActions.MobileAccountVerification. 
        /// Получает статус верификации по токену действия. 
        /// Используется вместе с Purge в одном цикле.
        /// </summary>
        /// <param name="actionJwt">Action token.</param>
        /// <param name="udid">Udid.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="cycled"></param>
        Task<AccountActionsGetModel> AccountActionsGetAsync(string actionJwt, string udid, CancellationToken cancellationToken, bool cycled = true);

        /// <summary>
        /// Common.HTTP.AccountActions.MobileAccountVerification. 
        /// Purge.
        /// Используется вместе с Actions в одном цикле.
        /// </summary>
        /// <param name="clientName">Client name, Name of the client connected to the API.</param>
        /// <param name="email">Email.</param>
        /// <param name="udid">Udid.</param>
        /// <param name="promotionId"></param>
        Task<AccountVerificationModel> AccountPurgeAsync(string clientName, string email, string udid, string promotionId);

        /// <summary>
        /// Common.HTTP.AccountActions. Send again.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="udid">Udid.</param>
        Task AccountActionsNotificationSendAsync(string email, string udid);

        /// <summary>
        /// Common.HTTP.Account. Authorize.
        /// </summary>
        /// <param name="accountClientJwt">Account client token.</param>
        /// <param name="udid">Udid.</param>
        Task<AuthorizeRootObject> AccountAuthorizeAsync(string accountClientJwt, string udid);

        /// <summary>
        /// Account. Exists
        /// </summary>
        /// <param name="email">Email.</param>
        Task<bool> AccountExistsAsync(string email);

        /// <summary>
        /// Common.HTTP.Account. Apply User Terms.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        /// <param name="udid">Udid.</param>
        Task ApplyUserTermsAsync(DateTime? dateTime, string udid);

        /// <summary>
        /// Common.HTTP.Account. Apply User Terms.
        /// </summary>
        /// <param name="accessJwt">Access token.</param>
        /// <param name="dateTime">Date time.</param>
        /// <param name="udid">Udid.</param>
        [Obsolete("Change on ApplyUserTermsAsync and remove")]
        Task<string> ApplyUserTerms(string accessJwt, DateTime? dateTime, string udid);

        /// <summary>
        /// Try Common.HTTP.Account. Subscription send request with content.
        /// </summary>
        /// <param name="accountClientJwt">Account client token.</param>
        /// <param name="content">strContent.</param>
        [Obsolete("Change on AttemptSubscribeOnServerAsync and remove")]
        Task<SubscriptionSendStatus> AttemptSubscribeOnServer(string accountClientJwt, string content);

        /// <summary>
        /// Try Common.HTTP.Account. Subscription POST Request For Technical Support
        /// </summary>
        /// <param name="content">strContent.</param>
        Task AccountSubscriptionPostAsync(string content);

        /// <summary>
        /// Try Common.HTTP.Account. Subscribe iOS.
        /// </summary>
        /// <param name="SubscriptionId">Identifier</param>
        /// <param name="purchase">Purchased information.</param>
        /// <param name="validTill">Date time.</param>
        Task SubscribeIosAsync(
            string SubscriptionId,
            InAppBillingPurchase purchase,
            DateTime validTill);

        /// <summary>
        /// Unlike SubscribeIosAsync, this overload takes the access token explicitly and reports
        /// the outcome as a status value instead of throwing.
        /// </summary>
        [Obsolete("Change on SubscribeiOsAsync and remove")]
        Task<SubscriptionSendStatus> SubscribeiOs(
            string accessJwt,
            string SubscriptionId,
            InAppBillingPurchase purchase,
            DateTime ValidTill);

        /// <summary>
        /// Common.HTTP.Account. Subscribe Android.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="productId">Product id.</param>
        /// <param name="purchaseToken">Purchased token.</param>
        Task SubscribeAndroidAsync(int subscriptionId, string productId, string purchaseToken);

        /// <summary>
        /// This takes the account client token per call; the Async replacement relies on the state
        /// set by SetupFromCache.
        /// </summary>
        [Obsolete("Change on SubscribeiAndroidAsync and remove")]
        Task<SubscriptionSendStatus> SubscribeiAndroid(
            string accountClientJwt,
            int subscriptionId,
            string productId,
            string purchaseToken);

        /// <summary>
        /// Common.HTTP.Account. Delete.
        /// </summary>
        Task AccountDeleteAsync();

        /// <summary>
        /// Returns the status code, or null, instead of throwing like AccountDeleteAsync.
        /// </summary>
        [Obsolete("Change on AccountDeleteAsync and remove")]
        Task<HttpStatusCode?> AccountDelete(string accountClientJwt, string udid);

        /// <summary>
        /// Try Common.HTTP.AccountTokens. Get account tokens.
        /// </summary>
        Task<TokenModel> TryGetAccountTokens();

        /// <summary>
        /// Common.HTTP.AccountAppleWallet. Get apple wallet.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <param name="fourLettersCulture">Four letters culture.</param>
        Task<byte[]> AppleWalletPostAsync(int id, string fourLettersCulture);

        /// <summary>
        /// Common.HTTP.Attachments. Upload.
        /// </summary>
        /// <param name="b">Bytes.</param>
        Task<IdResponse> AttachmentsUploadAsync(byte[] b);

        /// <summary>
        /// Try Common.HTTP.CardLinks. Get.
        /// </summary>
        /// <param name="cardLinkId">Card link id.</param>
        Task<CardLinkModel> CardLinkGetAsync(string cardLinkId);

        /// <summary>
        /// Try Common.HTTP.CardLinks. Link the created card.
        /// </summary>
        /// <param name="udid">Udid.</param>
        /// <param name="cardId">Card id.</param>
        /// <param name="cardLinkId">Card link id.</param>
        Task CardLinkPutAsync(string udid, string cardId, string cardLinkId);

        /// <summary>
        /// Common.HTTP.Cards. Create personal card.
        /// </summary>
        /// <param name="cardsDataObj">Card model.</param>
        Task<IdResponse> CardPostAsync(PostCardModel cardsDataObj);

        /// <summary>
        /// Try Common.HTTP.CardsList2. Get by ETag.
        /// </summary>
        /// <param name="etagOld">Value of ETag in header.</param>
        [Obsolete("Некорректная модель на выходе")]
        Task<List<CardListModel>> CardsList2GetByEtagAsync(string etagOld);

        /// <summary>
        /// GET Cards
        /// </summary>
        Task<List<CardListModel>> CardListGetAsync();

        /// <summary>
        /// Common.HTTP.CardsList2. Get.
        /// </summary>
        [Obsolete("Некорректная модель на выходе")]
        Task<List<CardListModel>> CardsList2GetAsync();

        /// <summary>
        /// Common.HTTP.Cards. Get cards data.
        /// </summary>
        /// <param name="cardId">Card id.</param>
        Task<CardsDataModel> CardGetAsync(int cardId);

        /// <summary>
        /// Common.HTTP.Cards. Delete card.
        /// </summary>
        /// <param name="cardId">Card id.</param>
        Task CardDeleteAsync(int cardId);

        /// <summary>
        /// Common.HTTP.Cards. Update card.
        /// </summary>
        /// <param name="cardId">Card id.</param>
        /// <param name="personalCardObj">Model element.</param>
        Task CardUpdateAsync(
            int cardId,
            PostCardModel personalCardObj);

        /// <summary>
        /// Common.HTTP.Companies. Create.
        /// </summary>
        /// <param name="companyCardObj">Company card model.</param>
        Task<IdResponse> CompanyCreateAsync(
            CompanyCardModel companyCardObj);

        /// <summary>
        /// Common.HTTP.Companies. Update.
        /// </summary>
        /// <param name="companyCardObj">Company card model.</param>
        /// <param name="companyId">Company id.</param>
        Task<IdResponse> CompanyUpdateAsync(
            CompanyCardModel companyCardObj,
            int? companyId);

        /// <summary>
        /// AccountVerification
        /// </summary>
        /// <returns>AccountVerification response or null</returns>
        [Obsolete("Change on TryAccountActionVerification and remove")]
        Task<string> AccountVerification(
            string clientName,
            string email,
            string udid,
            string promotionId = "");

        /// <summary>
        /// AccountActionsGet
        /// </summary>
        /// <returns>AccountActionsGet response or null</returns>
        [Obsolete("Change on TryAccountActionVerification and remove")]
        Task<string> AccountActionsGet(
            string actionJwt,
            string udid);

        /// <summary>
        /// AccountPurge
        /// </summary>
        /// <returns>AccountPurge response or null</returns>
        [Obsolete("Change on AccountPurgeAsync and remove")]
        Task<string> AccountPurge(
            string clientName,
            string email,
            string udid,
            string promotionId = "");

        /// <summary>
        /// AccountActionsNotificationSend
        /// </summary>
        /// <returns>AccountActionsNotificationSend response or null</returns>
        [Obsolete("Change on TryAccountActionsNotificationSend and remove")]
        Task<string> AccountActionsNotificationSend(
            string email, string udid);

        /// <summary>
        /// AccountAuthorize
        /// </summary>
        /// <returns>AccountAuthorize response or null</returns>
        [Obsolete("Change on TryAuthorize and remove")]
        Task<string> AccountAuthorize(
            string accountClientJwt,
            string udid);

        /// <summary>
        /// AppleWalletGet
        /// </summary>
        /// <returns>AppleWalletGet response or null</returns>
        [Obsolete("Change on AppleWalletPostAsync and remove")]
        Task<byte[]> AppleWalletGet(
            string accessJwt,
            int id,
            string udid,
            string fourLettersCulture);

        /// <summary>
        /// AttachmentsUpload
        /// </summary>
        /// <returns>AttachmentsUpload response or null</returns>
        [Obsolete("Change on AttachmentsUploadAsync and remove")]
        Task<string> AttachmentsUpload(
            string accessJwt,
            string udid,
            byte[] bytes);

        /// <summary>
        /// CardGet
        /// </summary>
        /// <returns>CardGet response or null</returns>
        [Obsolete("Change on TryCardsLinksGet and remove")]
        Task<HttpResponseMessage> CardsLinksGet(
            string accessJwt,
            string udid,
            string cardLinkId);

        /// <summary>
        /// LinkCard
        /// </summary>
        /// <returns>LinkCard response or null</returns>
        [Obsolete("Change on TryLinkCard and remove")]
        Task<string> LinkCard(
            string accessJwt,
            string udid,
            string cardId,
            string cardLinkId);

        /// <summary>
        /// PostPersonalCard    StatusCode.Created
        /// </summary>
        /// <returns>Post response id or null</returns>
        [Obsolete("Change on CreateCardAsync and remove")]
        Task<string> CreatePersonalCard(
            string accessJwt,
            PostCardModel cardsDataObj,
            List<int> attachments,
            string udid);

        /// <summary>
        /// CardsList2GetAsync (ETag)    StatusCode.OK , 304
        /// </summary>
        /// <returns>CardsList2 response body or null</returns>
        [Obsolete("Change on GetCardsList2ByEtagAsync and remove")]
        Task<string> CardsList2GetEtag(
            string accessJwt,
            string udid,
            string etagOld);

        /// <summary>
        /// Like the other obsolete members, this returns the raw body string and takes the token
        /// and udid on every call.
        /// </summary>
        [Obsolete("Change on TryGetCardList and remove")]
        Task<string> CardsListGet(
            string accessJwt,
            string udid);

        /// <summary>
        /// CardsList2GetAsync
        /// </summary>
        /// <returns>CardsList2 response body or null</returns>
        [Obsolete("Change on TryGetCardsList2 and remove")]
        Task<string> CardsList2Get(
            string accessJwt,
            string udid);

        /// <summary>
        /// CardDataGet
        /// </summary>
        /// <returns>CardDataGet response content or null</returns>
        [Obsolete("Change on TryGetCardData and remove")]
        Task<string> CardDataGet(
            string accessJwt,
            int cardId,
            string udid);

        /// <summary>
        /// CardDelete
        /// </summary>
        /// <returns>CardDelete response content or null</returns>
        [Obsolete("Change on TryDeleteCard and remove")]
        Task<HttpResponseMessage> CardDelete(
            string accessJwt,
            int cardId,
            string udid);

        /// <summary>
        /// CardUpdate
        /// </summary>
        /// <returns>CardUpdate response or null</returns>
        [Obsolete("Change on TryUpdateCard and remove")]
        Task<HttpResponseMessage> CardUpdate(
            string accessJwt,
            int cardId,
            PostCardModel cardsDataObj,
            bool isPrimary,
            List<SocialNetworkModel> socialNetworksList,
            List<int> attachments,
            string udid);

        /// <summary>
        /// CreateCompanyCard
        /// </summary>
        /// <returns>Post CreateCompanyCard id or null</returns>
        [Obsolete("Change on TryCreateCompany and remove")]
        Task<string> CreateCompanyCard(
            string accessJwt, string udid,
            CompanyCardModel companyCardObj,
            int? logoId = null
            );

        /// <summary>
        /// UpdateCompanyCard
        /// </summary>
        [Obsolete("Change on TryUpdateCompany and remove")]
        Task<string> UpdateCompanyCard(
            string accessJwt, string udid, CompanyCardModel
            companyCardObj,
            List<SocialNetworkModel> companySocialNetworksList,
            int? companyId,
            int? logoId = null);

        /// <summary>
        /// Account contacts list
        /// </summary>
        /// <returns>List with account contacts or null</returns>
        Task<List<AccountContact>> TryGetAccountsContactList();

        /// <summary>
        /// Account contact VCF file
        /// </summary>
        /// <returns>Returns byte[] or Empty byte[] if error occurred</returns>
        Task<byte[]> GetContactVcf(int contactId);

        /// <summary>
        /// Deleting Big QR Contact
        /// </summary>
        /// <returns>
        /// True - if contact deleting was
        /// False - if not
        /// </returns>
        Task<bool> DeleteContactAsync(int[] contactId);

        /// <summary>
        /// Updating Big QR user contact
        /// </summary>
        /// <returns>
        /// True - if it was successful
        /// False - if not or an error occurred
        /// </returns>
        Task<bool> UpdateContactAsync(PostContactModel contact);

        /// <summary>
        /// Get Big QR user contact by Id
        /// </summary>
        /// <returns>
        /// AccountContact model if we got contact from server
        /// null - if it wasn't or any error occurred
        /// </returns>
        Task<AccountContact> GetContact(int contactId);

        /// <summary>
        /// Follows the "Try" naming of the other members here; the result is a ReportModel.
        /// </summary>
        Task<ReportModel> TryGetPowerBiReports();
    }
}
