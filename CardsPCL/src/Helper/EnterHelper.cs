/*
 * Runs the sign-in flow against the HTTP service and records its results locally. TryVerificate
 * requests verification for an email and stores the returned action token and timing limits.
 * TryAuthorizeAsync then takes that result and exchanges the action token for a client token. It
 * authorizes, saves the access token and last subscription, applies the subscriptions and accepts
 * the user terms. HandleHttpServiceStatusCodeException turns HTTP errors into a translated message
 * passed to a callback.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Validators;
using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Serilog;
using Xamarin.Essentials;

namespace CardsPCL.Helper
{
    public class EnterHelper
    {
        private readonly IHttpService _httpService;
        private readonly IDatabaseMethods _databaseMethods;
        private readonly ISubscriptionService _subscriptionService;

        public EnterHelper(IDatabaseMethods databaseMethods, IHttpService httpService, ISubscriptionService subscriptionService)
        {
            _databaseMethods = databaseMethods;
            _httpService = httpService;
            _subscriptionService = subscriptionService;
        }

        /// <summary>
        /// 409 Conflict produces a message by its inner code; any other status gives the generic
        /// message.
        /// </summary>
        public static void HandleHttpServiceStatusCodeException(
            HttpServiceStatusCodeException e,
            System.Action<string> textAction,
            ILogger logger)
        {
            logger.Error(e, $"HTTP error with status code {e.StatusCode}");
            if (e.StatusCode == HttpStatusCode.Conflict)
            {
                // Takes the first error whose code parses as an InnerCode, ignoring case, and the
                // second TryParse recovers the value. A Conflict with no such error produces no
                // message at all.
                var error = e.Errors?.FirstOrDefault(x => System.Enum.TryParse(x.Code, true, out InnerCode _));
                if (error != null && System.Enum.TryParse(error.Code, true, out InnerCode innerCode))
                    switch (innerCode)
                    {
                        case InnerCode.RetryTest:
                            textAction.Invoke(TranslationHelper.GetString("requestReExecutionTimeHasNotYetCome"));
                            break;

                        case InnerCode.AuthenticationTest:
                            textAction.Invoke(TranslationHelper.GetString("incorrectData") + ". " + TranslationHelper.GetString("tryOnceMore"));
                            break;

                        default:
                            textAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
                            break;
                    }
            }
            else
            {
                textAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
            }
        }

        public async Task<AccountVerificationModel> TryVerificate(string email, string udid, bool isAdvAccepted = false)
        {
            // Without a promotion, an empty promotion id is sent.
            var promotionId = _subscriptionService.HasPromo() ? _subscriptionService.PromotionId : string.Empty;

            var accountVerificationRequestModel = new AccountVerificationRequestModel
            {
                ClientName = DeviceInfo.Manufacturer + " " + DeviceInfo.Model,
                PromotionId = promotionId,
                IsAcceptAdvertising = isAdvAccepted
            };

            // The email is lower-cased before sending; a null email stays null.
            var accountVerificationModel = await _httpService.AccountActionsVerificationAsync(email?.ToLower(), udid, accountVerificationRequestModel);
            _databaseMethods.InsertActionJwt(accountVerificationModel.ActionJwt);
            // The timing limits are stored with the email as passed in, not the lower-cased one.
            _databaseMethods.InsertValidTillRepeatAfter(accountVerificationModel.ValidTill,
                accountVerificationModel.RepeatAfter, email);
            return accountVerificationModel;
        }

        public async Task<AuthorizeRootObject> TryAuthorizeAsync(System.Action showDataAquisitionAction, AccountVerificationModel accountVerificationModel, CancellationToken cancellationToken)
        {
            // Reads the saved device id; when none is saved, Preferences returns a fresh GUID
            // without storing it, so the value can differ between calls.
            var udid = Preferences.Get("Udid", System.Guid.NewGuid().ToString());
            var accountActionsGetModel = await _httpService.AccountActionsGetAsync(accountVerificationModel.ActionJwt, udid, cancellationToken);

            // The callback runs after the action is fetched and before authorization starts.
            showDataAquisitionAction.Invoke();
            var authorizeRootObject = await _httpService.AccountAuthorizeAsync(accountActionsGetModel.AccountClientJwt, udid);
            // [^1] takes the last subscription in the list; an empty list throws here, before
            // anything is stored.
            var lastSubscription = authorizeRootObject.Subscriptions[^1].Id;
            _databaseMethods.InsertLoginAfter(authorizeRootObject.AccessJwt, authorizeRootObject.AccountUrl, lastSubscription);
            _subscriptionService.ApplySubscriptions(authorizeRootObject.Subscriptions);

            // Terms are accepted with the new access token and the processed flag from the fetched
            // action.
            await _httpService.ApplyUserTerms(authorizeRootObject.AccessJwt, accountActionsGetModel.Processed, udid);
            return authorizeRootObject;
        }
    }
}
