using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Extension;
using SolroBex.Common.HTTP.Helpers;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using SolroBex.Common.HTTP.Policies;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.InAppBilling;
using Polly.Retry;
using Serilog;
using Xamarin.Essentials;
using ILogger = Serilog.ILogger;

namespace SolroBex.Common.HTTP.HTTPServices
{
    /// <summary>
    /// Client for the card service's HTTP API. One HttpClient is shared by every call, and most
    /// methods work through its DefaultRequestHeaders. Because of that, the auth state is whatever
    /// the last SetupBaseAuth or SetupBaseHeader call left there. Methods running at the same time
    /// on one instance will overwrite each other's Authorization and xClientIdentifier headers.
    /// </summary>
    public class HttpService : IHttpService
    {
        /// <summary>
        /// This policy is used when AccountActionsGetAsync runs in cycled mode. It is typed on
        /// AccountActionsGetModel, so it can retry based on the returned model as well as on
        /// exceptions.
        /// </summary>
        private readonly AsyncRetryPolicy<AccountActionsGetModel> _accountActionsGetCycledRetryPolicy =
            RetryPolicies.AccountActionsGetRetryPolicy();

        /// <summary>
        /// This policy retries only on UnhandledHttpServiceException, with 3 retries. It is one
        /// shared instance, and its state is reused across every call that runs through it.
        /// </summary>
        private readonly AsyncRetryPolicy _asyncPowRetryPolicyOnUnhandledHttpServiceException =
            RetryPolicies.GetPowRetryPolicy<UnhandledHttpServiceException>(3);

        /// <summary>
        /// This field stays null until SetCulture has been called. SetupBaseHeader reads it to put
        /// the Accept-Language header back after it clears all the headers.
        /// </summary>
        private string _cultureString;

        private readonly HttpClient _client;
        private readonly ILogger _logger;
        private readonly HttpResponseHandler _responseHandler;

        /// <summary>
        /// This is the Id of the report that TryGetPowerBiReports picks out of the full report
        /// list.
        /// </summary>
        private const int idReport = 2;

        /// <summary>
        /// The url must be non-empty. It becomes the BaseAddress, and every endpoint below is
        /// resolved relative to it. HttpClient accepts a BaseAddress change only before its first
        /// request, so the service must be built before the client is used.
        /// </summary>
        public HttpService(string url, HttpClient client, ILogger logger)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException(ExceptionsMessages.UrlEmpty, nameof(url));

            _logger = logger;
            _client = client;
            _responseHandler = new HttpResponseHandler(logger);
            _client.BaseAddress = new Uri(url);
        }

        /// <summary>
        /// This shows only whether the device has a network connection. It says nothing about
        /// whether the server can be reached.
        /// </summary>
        public bool IsConnected => CrossConnectivity.Current.IsConnected;

        /// <summary>
        /// This is set only by AccountAuthorizeAsync and cleared only by LogOut. The obsolete
        /// methods that set up headers directly never change it.
        /// </summary>
        public bool IsAuthorize { get; private set; }

        /// <summary>
        /// Languages missing from CultureMap fall back to the map's first entry. An empty map would
        /// leave the culture string null, and building the header from null would throw.
        /// </summary>
        public void SetCulture(CultureInfo culture)
        {
            // The header is cleared first so that repeated calls replace the language instead of
            // piling up several values.
            _client.DefaultRequestHeaders.AcceptLanguage.Clear();
            if (!CultureStrings.CultureMap.TryGetValue(culture.TwoLetterISOLanguageName, out _cultureString))
                _cultureString = CultureStrings.CultureMap.FirstOrDefault().Value;

            _client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(_cultureString));
        }

        /// <summary>
        /// This restores an authorized session from saved tokens without a round trip to the
        /// server. It does not set IsAuthorize.
        /// </summary>
        public void SetupFromCache(string accessJwt, string udid)
        {
            SetupBaseHeader(accessJwt, udid);
        }

        /// <summary>
        /// This removes all default headers, including Accept-Language. SetCulture must be called
        /// again before unauthenticated calls if the server language matters.
        /// </summary>
        public void LogOut()
        {
            ClearHeaders();
            IsAuthorize = false;
        }

        private void ClearHeaders()
        {
            _client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// This clears the headers and then rebuilds bearer auth, the device id and the language.
        /// It is the standard header set for authorized calls.
        /// </summary>
        private void SetupBaseHeader(string accessJwt, string udid)
        {
            _client.DefaultRequestHeaders.Clear();
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, accessJwt);
            _client.DefaultRequestHeaders.Add(CustomHeaderNames.XClientIdentifier, udid);
            _client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(_cultureString));
        }

        /// <summary>
        /// This sets Basic auth for the account verification, purge and notification steps. It
        /// drops any bearer token and also the Accept-Language header.
        /// </summary>
        private void SetupBaseAuth(string email, string udid)
        {
            _client.DefaultRequestHeaders.Clear();
            email = email.Replace(" ", string.Empty);
            var encodedEmail = WebUtility.UrlEncode(email.ToLower());
            var encodedUdid = WebUtility.UrlEncode(udid);
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBasic,
                Convert.ToBase64String(
                    Encoding.UTF8.GetBytes($"{encodedEmail}:{encodedUdid}")));
            _client.DefaultRequestHeaders.Add(CustomHeaderNames.XClientIdentifier, udid);
        }

        /// <summary>
        /// AccountActionsGet reads this flag. Once set, it stops the recursive retry that follows a
        /// 401 and the polling until the action is processed.
        /// </summary>
        [Obsolete]
        public bool CycledRequestCancelled { get; set; }


        [Obsolete]
        private async Task<string> GetStringAsync(string url)
        {
            _logger.Debug("Get request for: {Url} ", url);
            var res = await _client.GetStringAsync(url);
            _logger.Debug("Get response: {Result} ", res);
            return res;
        }

        [Obsolete]
        private async Task<T> GetAsync<T>(string url)
        {
            _logger.Debug("Get request for: {Url} ", url);
            var responseMessage = await _client.GetAsync(url);
            _logger.Debug("Get response code: {StatusCode} ", responseMessage.StatusCode);
            if (!responseMessage.IsSuccessStatusCode)
                throw new HttpServiceStatusCodeException("Wrong response for " + url,
                    responseMessage.StatusCode, null);
            return JsonConvert.DeserializeObject<T>(await responseMessage.Content.ReadAsStringAsync());
        }

        [Obsolete]
        private async Task<HttpResponseMessage> PutAsync<T>(string url, T content = null) where T : class
        {
            _logger.Debug("Put to: {Url}", url);

            if (content == null)
                return await _client.PutAsync(url , null);

            // If the content is already HttpContent, it is sent without touching it, so callers
            // can set their own content type.
            if (content is HttpContent realContent)
                return await _client.PutAsync(url, realContent);

            var stringContent = (content as string) ?? JsonConvert.SerializeObject(content);
            var postContent = new StringContent(stringContent, Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            _logger.Debug("Content {SerializedContent}", stringContent);
            return await _client.PutAsync(url, postContent);
        }

        [Obsolete]
        private async Task<HttpResponseMessage> PostAsync(string url)
        {
            return await PostAsync<string>(url);
        }

        [Obsolete]
        private async Task<HttpResponseMessage> PostAsync<T>(string url, T content = null) where T : class
        {
            _logger.Debug("POST to: {Url}",
                url);

            if (content == null)
                return await _client.PostAsync(url, null);

            if (content is HttpContent realContent)
                return await _client.PostAsync(url, realContent);

            var stringContent = (content as string) ?? JsonConvert.SerializeObject(content);
            var postContent = new StringContent(stringContent, Encoding.UTF8, "application/json");
            postContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            _logger.Debug("Content {SerializedContent}",
                stringContent);
            return await _client.PostAsync(url, postContent);
        }

        [Obsolete]
        public async Task<string> AccountVerification(string clientName, string email, string udid,
            string promotionId = "")
        {
            // The verification call authenticates with Basic email:udid rather than a bearer
            // token.
            SetupBaseAuth(email, udid);
            var model = new AccountVerificationRequestModel
            {
                ClientName = clientName,
                PromotionId = promotionId,
                IsAcceptAdvertising = false
            };
            var response = await PostAsync(SolroBexApi.AccountActionsMobileAccountVerificationUrl, model);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// This starts verification of the email on this device. The header state changes before
        /// the request is sent, so a later authorized call needs SetupBaseHeader to run again.
        /// </summary>
        public async Task<AccountVerificationModel> AccountActionsVerificationAsync(string email, string udid,AccountVerificationRequestModel model)
        {
            SetupBaseAuth(email, udid);

            var url = SolroBexApi.AccountActionsMobileAccountVerificationUrl;
            _logger.Debug("POST to: {Url}", url);

            // Serialize the content as JSON using Newtonsoft.Json
            string jsonContent = JsonConvert.SerializeObject(model);

            // Create the request
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);
            // Perform the API call
            var httpResponse = await _client.PostAsync(url, content);

            return await _responseHandler.HandleModelResponse<AccountVerificationModel>(httpResponse);
        }

        [Obsolete]
        public async Task<string> AccountActionsGet(string actionJwt, string udid)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, actionJwt);
            // Headers.Add does not replace an existing value, so the one of the previous call goes first.
            _client.DefaultRequestHeaders.Remove(CustomHeaderNames.XClientIdentifier);
            _client.DefaultRequestHeaders.Add(CustomHeaderNames.XClientIdentifier, udid);
            string response = "";

            try
            {
                response = await _client.GetStringAsync(SolroBexApi.AccountActionsGetUrl);
            }
            catch (HttpRequestException exception)
            {
                if (exception.Message.Contains("401") && !CycledRequestCancelled)
                    response = await AccountActionsGet(actionJwt, udid); // giving a new chance to try login
            }

            // proceed status asynchronously
            if (!response.Contains("processed") && !CycledRequestCancelled)
            {
                await Task.Delay(5000);
                response = await AccountActionsGet(actionJwt, udid);
            }

            return response;
        }


        /// <summary>
        /// cycled=true polls with the model-aware policy until the action finishes. cycled=false
        /// makes one attempt with up to 3 retries on unhandled errors.
        /// </summary>
        public async Task<AccountActionsGetModel> AccountActionsGetAsync(string actionJwt, string udid,
            CancellationToken cancellationToken, bool cycled = true)
        {
            if (cycled)
                return await _accountActionsGetCycledRetryPolicy.ExecuteAsync(() => AccountActionsGetRepeatableAsync(actionJwt, udid, cancellationToken));

            return await _asyncPowRetryPolicyOnUnhandledHttpServiceException.ExecuteAsync(() =>
                AccountActionsGetRepeatableAsync(actionJwt, udid, cancellationToken));
        }


        /// <summary>
        /// The headers go on the request message, not on the client defaults, so this call leaves
        /// the shared auth state alone and is safe to run alongside other calls. The cancellation
        /// check at the start lets a retry loop stop before it sends another request.
        /// </summary>
        private async Task<AccountActionsGetModel> AccountActionsGetRepeatableAsync(string actionJwt, string udid,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var request = new HttpRequestMessage(HttpMethod.Get, SolroBexApi.AccountActionsGetUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, actionJwt);
            request.Headers.Add(CustomHeaderNames.XClientIdentifier, udid);
            _logger.Debug("Get to: {Url}", request.RequestUri.ToString());
            // The bearer value is masked on purpose, so the token never reaches the logs.
            _logger.Debug("Content: Bearer = {Bearer}, udid = {udid}", "***", udid);

            var response = await _client.SendAsync(request, cancellationToken);
            return await _responseHandler.HandleModelResponse<AccountActionsGetModel>(response);
        }


        [Obsolete]
        public async Task<string> AccountPurge(string clientName, string email, string udid, string promotionId = "")
        {
            SetupBaseAuth(email, udid);

            var model = new
            {
                ClientName = clientName,
                PromotionId = promotionId
            };
            var url = SolroBexApi.AccountActionsPurgeUrl;
            var response = await PostAsync(url, model);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Purge uses the same Basic email:udid credentials as verification, and its result is
        /// parsed as the same verification model.
        /// </summary>
        public async Task<AccountVerificationModel> AccountPurgeAsync(string clientName, string email, string udid,
            string promotionId = "")
        {
            SetupBaseAuth(email, udid);

            var model = new
            {
                ClientName = clientName,
                PromotionId = promotionId
            };

            var url = SolroBexApi.AccountActionsPurgeUrl;
            _logger.Debug("POST to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(model);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PostAsync(url, content);

            return await _responseHandler.HandleModelResponse<AccountVerificationModel>(response);
        }

        /// <summary>
        /// This asks the server to send the account notification for this device. An empty Strategy
        /// is sent explicitly.
        /// </summary>
        public async Task AccountActionsNotificationSendAsync(string email, string udid)
        {
            SetupBaseAuth(email, udid);

            var url = SolroBexApi.AccountActionsMobileAccountNotificationSend;
            _logger.Debug("POST to: {Url}", url);

            var body = new { Strategy = string.Empty, DeviceId = udid }; 
            var jsonContent = JsonConvert.SerializeObject(body);

            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PostAsync(url, content);
            await _responseHandler.ValidateResponseAsync(response); 
        }

        [Obsolete]
        public async Task<string> AccountActionsNotificationSend(string email, string udid)
        {
            SetupBaseAuth(email, udid);
            var res = await PostAsync(SolroBexApi.AccountActionsMobileAccountNotificationSend,
                new
                {
                    Strategy = string.Empty,
                    DeviceId = udid
                });
            return await res.Content.ReadAsStringAsync();
        }

        [Obsolete]
        public async Task<string> AccountAuthorize(string accountClientJwt, string udid)
        {
            SetupBaseHeader(accountClientJwt, udid);
            try
            {
                var url = SolroBexApi.AccountsAuthorizeUrl;
                var res = await PostAsync(url);
                var content = await res.Content.ReadAsStringAsync();
                _logger.Debug("Response code: \"{StatusCode}\"", res.StatusCode);
                // The status is compared through its enum name, so only 401 and 409 become
                // sentinel strings. Every other status, including errors, returns the raw body.
                switch (res.StatusCode.ToString().ToLower())
                {
                    case StatusCodes.statusCode401:
                        return StatusCodes.statusCode401;
                    case StatusCodes.statusCode409:
                        return StatusCodes.statusCode409;
                }

                _logger.Debug("Result: {Response}", content);
                return content;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "AccountAuthorize: {ExceptionMessage}", exception.Message);
                return null;
            }
        }

        /// <summary>
        /// This authorizes with the client JWT and then swaps the default bearer to the returned
        /// access JWT. Every later call on this instance uses the access token. If parsing throws,
        /// the headers still hold the client JWT and IsAuthorize stays false.
        /// </summary>
        public async Task<AuthorizeRootObject> AccountAuthorizeAsync(string accountClientJwt, string udid)
        {
            SetupBaseHeader(accountClientJwt, udid);

            // Эндпоинт авторизации
            var url = SolroBexApi.AccountsAuthorizeUrl;
            _logger.Debug("POST to: {Url}", url);

            // Посылаем без тела. HttpResponseHandler потом сам прочитает
            var response = await _client.PostAsync(url, null);

            // Парсим через HttpResponseHandler
            var parsed = await _responseHandler.HandleModelResponse<AuthorizeRootObject>(response);

            // Теперь переключаем "анонимный хедер" на accessJwt
            SetupBaseHeader(parsed.AccessJwt, udid);
            IsAuthorize = true;

            return parsed;
        }

        /// <summary>
        /// This uses the current default headers, so it expects to run after authorization. A null
        /// date is serialized as JSON null.
        /// </summary>
        public async Task ApplyUserTermsAsync(DateTime? dateTime, string udid)
        {
            var url = SolroBexApi.AccountsAcceptUserTermsUrl;
            _logger.Debug("PUT to: {Url}", url);

            var body = new
            {
                TermsAndServicesAcceptedDate = dateTime,
                DeviceId = udid
            };
            var jsonBody = JsonConvert.SerializeObject(body);
            var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", content);

            var response = await _client.PutAsync(url, content);
            await _responseHandler.ValidateResponseAsync(response);
            
        }

        /// <summary>
        /// The email is form-url-encoded into a query string, and the request is sent as a GET even
        /// though the log says POST. The retry lambda reuses the same query string on every
        /// attempt.
        /// </summary>
        public async Task<bool> AccountExistsAsync(string email)
        {
            var url = SolroBexApi.AccountsExists;
            _logger.Debug("POST to: {Url}", url);

            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string,string>("email", email)
            });

            try
            {
                _logger.Debug("Content {SerializedContent}", content);

                // Build the query string by reading the content
                string query = await content.ReadAsStringAsync();

                // Return the result of the retried operation
                return await _asyncPowRetryPolicyOnUnhandledHttpServiceException.ExecuteAsync(async () =>
                {
                    // Perform the GET request
                    var response = await _client.GetAsync(url + "?" + query);

                    // Validate the response (throws if an error code is encountered)
                    await _responseHandler.ValidateResponseAsync(response);


                    // Deserialize the JSON response into a boolean
                    return await _responseHandler.DeserializeResponse<bool>(response);
                });
            }
                
            finally
            {
                // The form content is only used to build the query string, so it can be disposed
                // once the retries are finished.
                content?.Dispose();
            }
        }

        [Obsolete]
        public async Task<string> ApplyUserTerms(string accessJwt, DateTime? dateTime, string udid)
        {
            var httpContent = new StringContent(JsonConvert.SerializeObject(new
            {
                TermsAndServicesAcceptedDate = dateTime,
                DeviceId = udid
            }), Encoding.UTF8, "application/json");

            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, accessJwt);
            var result = await _client.PutAsync(SolroBexApi.AccountsAcceptUserTermsUrl, httpContent);
            return result.StatusCode.ToString();
        }

        /// <summary>
        /// Sends the subscription content to the server.
        /// </summary>
        /// <param name="content">The serialized subscription.</param>
        /// <returns></returns>
        public async Task AccountSubscriptionPostAsync(string content)
        {
            var url = SolroBexApi.AccountsSubscriptionUrl;
            _logger.Debug("POST to: {Url}", url);

            var stringContent = new StringContent(content, Encoding.UTF8, "application/json");

            // Create a cancellation token that cancels automatically after 10 seconds
            var cancelTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            _logger.Debug("Content {SerializedContent}", stringContent);

           // The same StringContent instance is reused across retries.
           var response = await _asyncPowRetryPolicyOnUnhandledHttpServiceException.ExecuteAsync(() =>
                _client.PostAsync(url, stringContent, cancelTokenSource.Token));

            await _responseHandler.ValidateResponseAsync(response);
            // The content is copied to the local file only after the server accepts it.
            await SaveContentToSecurityStorage(content);
        }

        /// <summary>
        /// Subscribes the i os.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="purchase">The purchase.</param>
        /// <param name="validTill">The valid till.</param>
        /// <returns></returns>
        public async Task SubscribeIosAsync(string subscriptionId, InAppBillingPurchase purchase, DateTime validTill)
        {
            var content = SerializeIosPurchase(subscriptionId, purchase, validTill);
            await SaveSubscriptionJsonToSecurityStorageAsync(content);
            await AccountSubscriptionPostAsync(content);
        }
        /// <summary>
        /// Subscribes the i android.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="productId">The product identifier.</param>
        /// <param name="purchaseToken">The purchase token.</param>
        /// <returns></returns>
        public async Task SubscribeAndroidAsync(int subscriptionId, string productId, string purchaseToken)
        {
            var content = SerializeAndroidPurchase(subscriptionId, productId, purchaseToken);
            await SaveSubscriptionJsonToSecurityStorageAsync(content);
            await AccountSubscriptionPostAsync(content);
        }

        /// <summary>
        /// This deletes the current account using the default auth headers.
        /// </summary>
        public async Task AccountDeleteAsync()
        {
            
            var url = SolroBexApi.AccountsDeleteUrl ?? "";
            _logger.Debug("DELETE to: {Url}", url);

            var response = await _client.DeleteAsync(url);
            await _responseHandler.ValidateResponseAsync(response);
        }

        [Obsolete]
        public async Task<SubscriptionSendStatus> AttemptSubscribeOnServer(string accountClientJwt, string content)
        {
            try
            {
                if (await SendSubscribeOnServer(accountClientJwt, content) != null)
                    return SubscriptionSendStatus.Success;
            }
            catch (TimeoutException)
            {
                return SubscriptionSendStatus.NoInternetConnection;
            }
            catch (Exception)
            {
                return SubscriptionSendStatus.ServerException;
            }

            return SubscriptionSendStatus.ServerException;
        }

        [Obsolete]
        public async Task<SubscriptionSendStatus> SubscribeiOs(string accessJwt, string subscriptionId,
            InAppBillingPurchase purchase, DateTime validTill)
        {
            var content = SerializeIosPurchase(subscriptionId, purchase, validTill);
            var subscribeStatus = await SendSubscriptionSuccessOnServer(accessJwt, content);
            return subscribeStatus;
        }

        [Obsolete]
        public async Task<SubscriptionSendStatus> SubscribeiAndroid(string accountClientJwt, int subscriptionId,
            string productId, string purchaseToken)
        {
            var content = SerializeAndroidPurchase(subscriptionId, productId, purchaseToken);

            var subscribeStatus = await SendSubscriptionSuccessOnServer(accountClientJwt, content);

            return subscribeStatus;
        }

        [Obsolete]
        public async Task<HttpStatusCode?> AccountDelete(string accessJwt, string udid)
        {
            SetupBaseHeader(accessJwt, udid);
            HttpResponseMessage response;
            try
            {
                response = await _client.DeleteAsync(SolroBexApi.AccountsDeleteUrl);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "AccountDelete: {ExceptionMessage}",
                    exception.Message);
                return HttpStatusCode.BadRequest;
            }

            return response?.StatusCode;
        }

        /// <summary>
        /// This maps failures to statuses: storage failure becomes SecurityStorageException, a
        /// timeout becomes NoInternetConnection, and an exception with the message "conflict"
        /// becomes AlreadyConnected. That last case depends on SendSubscribeOnServer throwing the
        /// lower-cased status name.
        /// </summary>
        private async Task<SubscriptionSendStatus> SendSubscriptionSuccessOnServer(string accessJwt, string content)
        {
            try
            {
                await SaveJsonAndSendSubscribeOnServer(accessJwt, content);
            }
            catch (SecurityStorageNotSupportedException e)
            {
                const SubscriptionSendStatus res = SubscriptionSendStatus.SecurityStorageException;
                _logger.Debug("PremiumViewController.SendSubscriptionSuccessOnServer(): result: " + res +
                              Environment.NewLine + e.Message);
                return res;
            }
            catch (TimeoutException e)
            {
                const SubscriptionSendStatus res = SubscriptionSendStatus.NoInternetConnection;
                _logger.Debug("PremiumViewController.SendSubscriptionSuccessOnServer(): result: " + res +
                              Environment.NewLine + e.Message);
                return res;
            }
            catch (Exception e)
            {
                _logger.Debug("PremiumViewController.SendSubscriptionSuccessOnServer(): result: " +
                              SubscriptionSendStatus.ServerException +
                              Environment.NewLine + e.Message);
                return e.Message == "conflict"
                    ? SubscriptionSendStatus.AlreadyConnected
                    : SubscriptionSendStatus.ServerException;
            }

            _logger.Debug("PremiumViewController.SendSubscriptionSuccessOnServer(): result: " +
                          SubscriptionSendStatus.Success);
            return SubscriptionSendStatus.Success;
        }

        private async Task SaveJsonAndSendSubscribeOnServer(string accountClientJwt, string content)
        {
            try
            {
                // The key spelling "subcriptionJSONSS" must match every other reader and writer of
                // this entry.
                await SecureStorage.SetAsync("subcriptionJSONSS", content);
                _logger.Debug("Saving subscribe body to SecureStorage: " + content);
            }
            catch (Exception e)
            {
                throw new SecurityStorageNotSupportedException(e.Message, e.InnerException);
            }

            var res = await SendSubscribeOnServer(accountClientJwt, content);
            _logger.Debug("Accounts.AccountSubscribe: res of SendSubscribeOnServer(): " + res);
        }

        /// <summary>
        /// This stores the last subscription JSON under the same key that the obsolete path uses.
        /// Any storage failure is wrapped as SecurityStorageNotSupportedException.
        /// </summary>
        private async Task SaveSubscriptionJsonToSecurityStorageAsync(string content)
        {
            try
            {
                await SecureStorage.SetAsync("subcriptionJSONSS", content);
                _logger.Debug("Сохранение информации о подпискe в защищённое хранилище: {content}", content);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Устройства не поддерживает защищённое хранилище");
                throw new SecurityStorageNotSupportedException(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// This writes the subscription once per install. If a log path is already stored, or the
        /// content is empty, it does nothing. Otherwise it writes the JSON with AccountId put first
        /// into a timestamped file, for example log_20240131_154500.txt.
        /// </summary>
        private async Task SaveContentToSecurityStorage(string content)
        {
            var pathSs = await SecureStorage.GetAsync("pathToLogSS");
            // Because the stored path is checked first, only the first successful subscription is
            // written to a file. Later ones are skipped.
            if (!string.IsNullOrEmpty(pathSs) || string.IsNullOrEmpty(content))
            {
                return;
            }

            var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(content);
            var accountId = await SecureStorage.GetAsync("accountIdSS");
            parsedContent.AddFirst(new Newtonsoft.Json.Linq.JProperty("AccountId", accountId));
            _logger.Debug("Сохранение информации о подписки в файл: {parsedContent}", parsedContent);

            var fileName = $"log_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
            var path = Path.Combine(FileSystem.AppDataDirectory, fileName);

            _logger.Debug("Путь файла в файловой системе: {path}", path);

            try
            {
                // The path is saved before the file is written. A write failure after this point
                // still marks the log as done.
                await SecureStorage.SetAsync("pathToLogSS", path);
            }
            catch (Exception e)
            {
                throw new SecurityStorageNotSupportedException(e.Message, e.InnerException);
            }

            await using var file = File.Exists(path) ? File.AppendText(path) : File.CreateText(path);

            await file.WriteAsync(parsedContent.ToString());
        }

        private async Task SaveSubscriptionContentOnDevice(string content)
        {
            var pathSs = await SecureStorage.GetAsync("pathToLogSS");
            if (string.IsNullOrEmpty(pathSs))
            {
                if (!string.IsNullOrEmpty(content))
                {
                    var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(content);
                    var accountId = await SecureStorage.GetAsync("accountIdSS");
                    parsedContent.AddFirst(new Newtonsoft.Json.Linq.JProperty("AccountId", accountId));
                    _logger.Debug("Saving subscribe body to file: " + parsedContent);
                    var fileName = $"log_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                    var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
                    _logger.Debug("Path to file in filesystem: " + path);
                    try
                    {
                        await SecureStorage.SetAsync("pathToLogSS", path);
                    }
                    catch (Exception e)
                    {
                        throw new SecurityStorageNotSupportedException(e.Message, e.InnerException);
                    }
                    await using var file = File.Exists(path) ? File.AppendText(path) : File.CreateText(path);
                    await file.WriteAsync(parsedContent.ToString());
                }
            }
        }

        /// <summary>
        /// The purchase fields are JSON-encoded and then Base64-encoded into Receipt, so the server
        /// receives them as one opaque string. ValidTill goes in the outer object.
        /// </summary>
        private string SerializeIosPurchase(string subscriptionId, InAppBillingPurchase purchase, DateTime validTill)
        {
            var purchaseJson = JsonConvert.SerializeObject(new
            {
                purchase.AutoRenewing,
                purchase.Id,
                purchase.Payload,
                purchase.ProductId,
                purchase.PurchaseToken,
                purchase.State,
                purchase.TransactionDateUtc
            });
            var receipt = Convert.ToBase64String(Encoding.UTF8.GetBytes(purchaseJson));
            return JsonConvert.SerializeObject(new
            {
                SubscriptionId = subscriptionId,
                Receipt = receipt,
                ValidTill = validTill
            });
        }

        /// <summary>
        /// The Android receipt holds only the product id and the purchase token, Base64-encoded the
        /// same way as on iOS.
        /// </summary>
        private string SerializeAndroidPurchase(int subscriptionId, string productId, string purchaseToken)
        {
            var receiptJson = JsonConvert.SerializeObject(new Receipt
            {
                ProductId = productId,
                PurchaseToken = purchaseToken
            });
            var receipt = Convert.ToBase64String(Encoding.UTF8.GetBytes(receiptJson));
            return JsonConvert.SerializeObject(new
            {
                SubscriptionId = subscriptionId,
                Receipt = receipt
            });
        }

        /// <summary>
        /// The content is written to the device whether the post succeeded or failed. An
        /// unsuccessful status throws an Exception whose message is the lower-cased status name,
        /// for example "conflict".
        /// </summary>
        private async Task<string> SendSubscribeOnServer(string accountClientJwt, string content)
        {
            var res = await PostAsync(SolroBexApi.AccountsSubscriptionUrl, content, accountClientJwt);
            await SaveSubscriptionContentOnDevice(content);
            if (res == null)
                throw new NullReferenceException();
            var str = await res.Content.ReadAsStringAsync();
            if (!res.IsSuccessStatusCode) throw new Exception(res.StatusCode.ToString().ToLower());

            return str;
        }

        public async Task<TokenModel?> TryGetAccountTokens()
        {
            _logger.Debug("POST to: {Url}", SolroBexApi.AccountTokensGetUrl);

            var response = await _client.PostAsync(SolroBexApi.AccountTokensGetUrl, null);

            return await _responseHandler.HandleModelResponse<TokenModel>(response);

        }

        /// <summary>
        /// Auth is set on each request, and the request has a 10-second timeout. A timeout raises
        /// TaskCanceledException, not TimeoutException.
        /// </summary>
        private async Task<HttpResponseMessage> PostAsync(string url, string myContent, string accountClientJwt,
            string baseUrl = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, accountClientJwt);
            request.Content = new StringContent(myContent, Encoding.UTF8, "application/json");

            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var cancelTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            HttpResponseMessage response = null;

            response = await _client.SendAsync(request, cancelTokenSource.Token);

            if (response != null)
                WriteInOutput(url, response, accountClientJwt, request.Content);
            return response;
        }

        /// <summary>
        /// The logging runs in the background and is never awaited, so its errors are lost. It
        /// reads the response content at the same moment the caller may be reading it.
        /// </summary>
        private void WriteInOutput(string url, HttpResponseMessage response, string accountClientJwt,
            HttpContent postData = null)
        {
            Task.Run(async () =>
            {
                var responseMessage = await response.Content.ReadAsStringAsync();

                var formatedOutput = string.Empty;
                formatedOutput += Environment.NewLine + Environment.NewLine;
                formatedOutput += "# REQUEST " + Environment.NewLine;
                // The request auth header is written out masked. The actual token is never logged.
                var requestheaders = "Auth: Bearer ***";
                var responseHeaders = response.Headers;
                formatedOutput += "## Request headers " + Environment.NewLine + "```" + Environment.NewLine +
                                  requestheaders + Environment.NewLine + "```" + Environment.NewLine;
                formatedOutput += "## Url" + Environment.NewLine + "`" + url + "`" +
                                  Environment.NewLine;
                formatedOutput += $"## Status code{Environment.NewLine}`{(int) response.StatusCode}`{Environment.NewLine}{Environment.NewLine}";

                if (postData != null)
                {
                    var requestMessage = await postData.ReadAsStringAsync();
                    formatedOutput += "## Request message" + Environment.NewLine + "`" +
                                      requestMessage + "`" + Environment.NewLine;
                }

                formatedOutput += "# RESPONSE" + Environment.NewLine + Environment.NewLine;
                formatedOutput += $"## Response length{Environment.NewLine}`{responseMessage?.Length ?? 0}`{Environment.NewLine}{Environment.NewLine}";
                formatedOutput += $"## Response headers{Environment.NewLine}```{Environment.NewLine}{responseHeaders}{Environment.NewLine}```{Environment.NewLine}{Environment.NewLine}";
                formatedOutput += "## Response message" + Environment.NewLine + "```" + Environment.NewLine +
                                  responseMessage + Environment.NewLine + "```" + Environment.NewLine +
                                  Environment.NewLine;

                _logger.Debug(formatedOutput);
            });
        }

        [Obsolete]
        public async Task<byte[]> AppleWalletGet(string accessJwt, int id, string udid, string fourLettersCulture)
        {
            SetupBaseHeader(accessJwt, udid);

            var bytes = Array.Empty<byte>();
            try
            {
                var postContent = new StringContent(string.Empty);
                postContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.apple.pkpass");
                var res = await PostAsync(SolroBexApi.AccountsAppleWalletGetUrl + "/" + id,
                    postContent);
                bytes = await res.Content.ReadAsByteArrayAsync();
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "AppleWalletDownload: {ExceptionMessage}", exception.Message);
            }
            catch (ArgumentNullException)
            {
                return null;
            }

            return bytes;
        }

        /// <summary>
        /// This posts an empty body typed as a pkpass and returns the pass bytes. A non-success
        /// status is logged and thrown as HttpServiceStatusCodeException.
        /// </summary>
        public async Task<byte[]> AppleWalletPostAsync(int id, string fourLettersCulture)
        {
            var path = $"{SolroBexApi.AccountsAppleWalletGetUrl}/{id}";
            _logger.Debug("POST to: {Url}", path);

            var httpContent = new StringContent(string.Empty);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.apple.pkpass");
            _logger.Debug("Content {SerializedContent}", httpContent);

            var responseMessage = await _client.PostAsync(path, httpContent);
            _logger.Debug("Response code: {StatusCode}", responseMessage.StatusCode);

            if (!responseMessage.IsSuccessStatusCode)
            {
                var ex = new HttpServiceStatusCodeException(ExceptionsMessages.ResponseIsNotSuccess,
                    responseMessage.StatusCode, null);
                _logger.Error(ex, "ResponseCode: {ResponseCode}", responseMessage?.StatusCode.ToString());
                throw ex;
            }

            return await responseMessage.Content.ReadAsByteArrayAsync();
        }

        [Obsolete]
        public async Task<string> AttachmentsUpload(string accessJwt, string udid, byte[] bytes)
        {
            SetupBaseHeader(accessJwt, udid);
            var content = FillFormData(bytes);
            var response = await _client.PostAsync(SolroBexApi.AttachmentsPostUrl, content);
            if (response.StatusCode.ToString().ToLower().Contains(StatusCodes.statusCode401)
                || response.StatusCode.ToString().ToLower().Contains("401"))
            {
                return StatusCodes.statusCode401;
            }

            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                var exeptionMessage = await response.Content.ReadAsStringAsync();
                Log.Error("Error: {ExeptionMessage} on {MethodName}", exeptionMessage, "AttachmentsUpload");
                throw new BadImageFormatException();
            }

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The image format is found once, so the content type and the file extension always match.
        /// Unknown formats fall back to JPEG.
        /// </summary>
        public async Task<IdResponse> AttachmentsUploadAsync(byte[] bytes)
        {
            // формат получаем один раз и подставляем в content-type и имя файла единообразно
            var (contentType, fileExt) = GetImageFormat(bytes); // "image/jpeg" / "image/png" и ".jpg" / ".png"

            var url = SolroBexApi.AttachmentsPostUrl;
            _logger.Debug("POST to: {Url}", url);

            var imageContent = new ByteArrayContent(bytes, 0, bytes.Length);
            imageContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);

            var formData = new MultipartFormDataContent
            {
                { imageContent, "File", "image" + fileExt }
            };

            _logger.Debug("Content {SerializedContent}", formData);

            var response = await _client.PostAsync(url, formData);
            return await _responseHandler.HandleModelResponse<IdResponse>(response);
        }

        /// <summary>
        /// This falls back to ("image/jpg", ".jpg") when FormatParser cannot recognise the bytes.
        /// </summary>
        private static (string contentType, string fileExt) GetImageFormat(byte[] byteArray)
        {
            try
            {
                return FormatParser.BytesToImageFormat(byteArray);
            }
            catch (ImageFormatException)
            {
                // если формат неизвестен — безопасные дефолты как в старом коде
                return ("image/jpg", ".jpg");
            }
        }

        private static MultipartFormDataContent FillFormData(byte[] b)
        {
            string contentType;
            string fileExt;
            try
            {
                (contentType, fileExt) = FormatParser.BytesToImageFormat(b);
            }
            catch (ImageFormatException)
            {
                contentType = "image/jpg";
                fileExt = ".jpg";
            }

            var content = new ByteArrayContent(b, 0, b.Length);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            return new MultipartFormDataContent
            {
                {content, "File", "image" + fileExt}
            };
        }

        /// <summary>
        /// Failures turn into a fake response: 503 Service Unavailable, unless keywords in the exception
        /// message name another status. Later checks win, and "ok" matches many messages, so the mapping
        /// depends on the order of the checks.
        /// </summary>
        [Obsolete]
        public async Task<HttpResponseMessage> CardsLinksGet(string accessJwt, string udid, string cardLinkId)
        {
            SetupBaseHeader(accessJwt, udid);

            HttpResponseMessage httpResponseMessage = null;

            try
            {
                httpResponseMessage = await _client.GetAsync(SolroBexApi.CardLinksGetUrl + "/" + cardLinkId);
            }
            catch (HttpRequestException exception)
            {
                var res = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) res.StatusCode = HttpStatusCode.Unauthorized;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode403)) res.StatusCode = HttpStatusCode.Forbidden;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode404)) res.StatusCode = HttpStatusCode.NotFound;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode409)) res.StatusCode = HttpStatusCode.Conflict;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode200)) res.StatusCode = HttpStatusCode.OK;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode204)) res.StatusCode = HttpStatusCode.NoContent;

                return res;
            }

            return httpResponseMessage;
        }

        [Obsolete]
        public async Task<string> LinkCard(string accessJwt, string udid, string cardId, string cardLinkId)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                DeviceId = udid
            }), Encoding.UTF8, "application/json");

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(CustomHeaderNames.AuthenticationHeaderValueBearer, accessJwt);
            HttpResponseMessage httpResponseMessage = null;
            try
            {
                httpResponseMessage = await _client.PutAsync(SolroBexApi.CardLinksPutUrl + "/" + cardId + "/" +
                                                             SolroBexApi.CardLinksPutExt + "/" + cardLinkId, content);
            }
            catch (HttpRequestException exception)
            {
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) return StatusCodes.statusCode401;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode403)) return StatusCodes.statusCode403;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode404)) return StatusCodes.statusCode404;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode200)) return StatusCodes.statusCode200;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode204)) return StatusCodes.statusCode204;
            }

            return httpResponseMessage?.StatusCode.ToString();
        }

        /// <summary>
        /// Получить данные карточки по идентификатору карты обмена данными
        /// </summary>
        /// <param name="cardLinkId"></param>
        /// <returns></returns>
        public async Task<CardLinkModel> CardLinkGetAsync(string cardLinkId)
        {
            var url = $"{SolroBexApi.CardLinksGetUrl}/{cardLinkId}";
            _logger.Debug("GET to: {Url}", url);

            var response = await _client.GetAsync(url);
            return await _responseHandler.HandleModelResponse<CardLinkModel>(response);
        }

        /// <summary>
        /// This links the card to the card link for this device. Any non-success status is surfaced
        /// by ValidateResponseAsync.
        /// </summary>
        public async Task CardLinkPutAsync(string udid, string cardId, string cardLinkId)
        {
            var putUrl = $"{SolroBexApi.CardLinksPutUrl}/{cardId}/{SolroBexApi.CardLinksPutExt}/{cardLinkId}";
            _logger.Debug("GET to: {Url}", putUrl);

            var httpContent = new StringContent(
                JsonConvert.SerializeObject(new {DeviceId = udid}),
                Encoding.UTF8,
                "application/json"
            );
            _logger.Debug("Content {SerializedContent}", httpContent);

            var response = await _client.PutAsync(putUrl, httpContent);

            await _responseHandler.ValidateResponseAsync(response);

        }

        /// <summary>
        /// This holds the ETag of the most recent card-list response that carried one. Send it back
        /// as etagOld to get a 304 when nothing has changed.
        /// </summary>
        public string ETagNew { get; private set; }

        [Obsolete]
        public async Task<string> CreatePersonalCard(string accessJwt, PostCardModel cardsDataObj,
            List<int> attachments, string udid)
        {
            cardsDataObj.SubscriptionID = default;
            if (attachments is {Count: > 0}) cardsDataObj.Person.Attachments = attachments;

            SetupBaseHeader(accessJwt, udid);
            cardsDataObj.Employment.Email = null;
            var personalCardContent = JsonConvert.SerializeObject(cardsDataObj);

            try
            {
                var res = await PostAsync(SolroBexApi.CardsCRUDUrl, personalCardContent);
                if (res.StatusCode.ToString().ToLower().Contains(StatusCodes.statusCode401) ||
                    res.StatusCode.ToString().ToLower().Contains("401"))
                {
                    return (-401).ToString();
                }

                return await res.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CreatePersonalCard: {ExceptionMessage}",
                    exception.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A null model throws InvalidDataException before any request is made.
        /// </summary>
        public async Task<IdResponse> CardPostAsync(PostCardModel postCardModel)
        {
            if (postCardModel == null)
            {
                throw new InvalidDataException();
            }

            var url = SolroBexApi.CardsCRUDUrl;
            _logger.Debug("POST to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(postCardModel);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PostAsync(url, content);
            return await _responseHandler.HandleModelResponse<IdResponse>(response);
        }

        [Obsolete]
        public async Task<string> CardsList2GetEtag(string accessJwt, string udid, string etagOld)
        {
            SetupBaseHeader(accessJwt, udid);
            // TryAddWithoutValidation on the default headers adds another If-None-Match value on
            // every call, and only the next SetupBaseHeader clears them.
            if (!string.IsNullOrEmpty(etagOld))
                _client.DefaultRequestHeaders.TryAddWithoutValidation("If-None-Match", etagOld);

            var response = "";
            try
            {
                var responseMessage = await _client.GetAsync(SolroBexApi.CardsGetV2Url);
                response = await responseMessage.Content.ReadAsStringAsync();
                switch (responseMessage.StatusCode)
                {
                    case HttpStatusCode.NoContent:
                        return StatusCodes.NoContentStatusCode;
                    case HttpStatusCode.NotModified:
                        return StatusCodes.NotModifiedStatusCode;
                }

                // GetValues throws if the ETag header is missing. The exception is logged and
                // rethrown by the general catch below.
                ETagNew = responseMessage.Headers.GetValues("ETag").FirstOrDefault();
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardsList2GetEtag: {ExceptionMessage}",
                    exception.Message);
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) return StatusCodes.statusCode401;
                // No answer is not "no cards" (""): the caller's error path handles it.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "HttpService.CardsList2GetEtag");
                throw;
            }

            return response;
        }

        /// <summary>
        /// If-None-Match goes on this request only, so ETags do not build up in the shared headers.
        /// ETagNew is updated before the status is handled, even on error responses.
        /// </summary>
        public async Task<List<CardListModel>> CardsList2GetByEtagAsync(string etagOld)
        {
            _logger.Debug("GET to: {Url}", SolroBexApi.CardsCRUDUrl);

            using var request = new HttpRequestMessage(HttpMethod.Get, SolroBexApi.CardsGetV2Url);
            if (!string.IsNullOrEmpty(etagOld))
                request.Headers.TryAddWithoutValidation("If-None-Match", etagOld);

            HttpResponseMessage response = await _client.SendAsync(request);

            // Extract the new ETag, if any
            if (response.Headers.TryGetValues("ETag", out var etags))
            {
                ETagNew = etags.FirstOrDefault();
            }
            return await _responseHandler.HandleModelResponse<List<CardListModel>>(response);
        }

        [Obsolete]
        public async Task<string> CardsListGet(string accessJwt, string udid)
        {
            SetupBaseHeader(accessJwt, udid);
            var response = "";
            try
            {
                response = await GetStringAsync(SolroBexApi.CardsCRUDUrl);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardsListGet: {ExceptionMessage}",
                    exception.Message);
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) return StatusCodes.statusCode401;
            }

            return response;
        }

        public async Task<List<CardListModel>> CardListGetAsync()
        {
            _logger.Debug("GET to: {Url}", SolroBexApi.CardsCRUDUrl);

            var response = await _client.GetAsync(SolroBexApi.CardsCRUDUrl);
            return await _responseHandler.HandleModelResponse<List<CardListModel>>(response);

           
        }

        [Obsolete]
        public async Task<string> CardsList2Get(string accessJwt, string udid)
        {
            SetupBaseHeader(accessJwt, udid);
            var response = "";
            try
            {
                response = await GetStringAsync(SolroBexApi.CardsGetV2Url);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardsList2Get: {ExceptionMessage}",
                    exception.Message);
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) return StatusCodes.statusCode401;
            }

            return response;
        }

        public async Task<List<CardListModel>> CardsList2GetAsync()
        {
            _logger.Debug("GET to: {Url}", SolroBexApi.CardsCRUDUrl);
            var response = await _client.GetAsync(SolroBexApi.CardsGetV2Url);
            return await _responseHandler.HandleModelResponse<List<CardListModel>>(response);

        }

        [Obsolete]
        public async Task<string> CardDataGet(string accessJwt, int cardId, string udid)
        {
            SetupBaseHeader(accessJwt, udid);
            var response = "";
            try
            {
                response = await _client.GetStringAsync(SolroBexApi.CardsCRUDUrl + "/" + cardId);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardDataGet: {ExceptionMessage}", exception.Message);
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode401)) return StatusCodes.statusCode401;
                if (exception.Message.ToLower().Contains(StatusCodes.statusCode409)) return StatusCodes.statusCode409;
            }
            catch (ArgumentNullException)
            {
                return null;
            }

            return response;
        }

        public async Task<CardsDataModel> CardGetAsync(int cardId)
        {
            var url = $"{SolroBexApi.CardsCRUDUrl}/{cardId}";
            _logger.Debug("GET to: {Url}", url);

            var response = await _client.GetAsync(url);
            return await _responseHandler.HandleModelResponse<CardsDataModel>(response);
        }

        [Obsolete]
        public async Task<HttpResponseMessage> CardDelete(string accessJwt, int cardId, string udid)
        {
            SetupBaseHeader(accessJwt, udid);

            HttpResponseMessage response = null;
            try
            {
                response = await _client.DeleteAsync(SolroBexApi.CardsCRUDUrl + "/" + cardId);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardDelete: {ExceptionMessage}",
                    exception.Message);
            }

            return response;
        }

        public async Task CardDeleteAsync(int cardId)
        {
            var url = $"{SolroBexApi.CardsCRUDUrl}/{cardId}";
            _logger.Debug("DELETE to: {Url}", url);

            var response = await _client.DeleteAsync(url);
            await _responseHandler.ValidateResponseAsync(response);
        }

        [Obsolete]
        public async Task<HttpResponseMessage> CardUpdate(string accessJwt, int cardId, PostCardModel cardsDataObj,
            bool isPrimary, List<SocialNetworkModel> personalSocialNetworksList, List<int> attachments, string udid)
        {
            // When no model is passed, the current card is fetched and deserialized. A failed
            // fetch returns a sentinel string that cannot be parsed as a card.
            if (cardsDataObj == null) cardsDataObj = JsonConvert.DeserializeObject<PostCardModel>(await CardDataGet(accessJwt, cardId, udid));

            cardsDataObj.SubscriptionID = default;
            if (attachments.Count > 0)
                cardsDataObj.Person.Attachments = attachments;

            if (cardsDataObj.Person.SocialNetworks == null || cardsDataObj.Person.SocialNetworks.Count == 0)
                cardsDataObj.Person.SocialNetworks = personalSocialNetworksList;

            cardsDataObj.Employment.Email = null;
            string putContent;
            // A non-primary update sends a model without the IsPrimary field, so the server's
            // primary flag is left as it is.
            if (isPrimary)
            {
                cardsDataObj.IsPrimary = true;
                putContent = JsonConvert.SerializeObject(cardsDataObj);
            }
            else
            {
                putContent = JsonConvert.SerializeObject(new PersonalCardModelWithoutPrimary
                {
                    Person = cardsDataObj.Person,
                    Name = cardsDataObj.Name,
                    Employment = cardsDataObj.Employment,
                    Culture = cardsDataObj.Culture
                });
            }

            SetupBaseHeader(accessJwt, udid);

            HttpResponseMessage response = null;
            try
            {
                var url = SolroBexApi.CardsCRUDUrl + "/" + cardId;
                return await PutAsync(url, putContent);
            }
            catch (HttpRequestException exception)
            {
                _logger.Error(exception, "CardUpdate: {ExceptionMessage}",
                    exception.Message);
            }

            return response;
        }

        /// <summary>
        /// The whole card is sent to the card's own URL. Errors surface through
        /// ValidateResponseAsync.
        /// </summary>
        public async Task CardUpdateAsync(int cardId, PostCardModel personalCardObj)
        {
            var putUrl = $"{SolroBexApi.CardsCRUDUrl}/{cardId}";
            _logger.Debug("PUT to: {Url}", SolroBexApi.CardsCRUDUrl);

            var jsonContent = JsonConvert.SerializeObject(personalCardObj);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PutAsync(putUrl, content);

            await _responseHandler.ValidateResponseAsync(response);
        }

        [Obsolete]
        public async Task<string> CreateCompanyCard(string accessJwt, string udid,
            CompanyCardModel companyCardObj, int? logoId = default)
        {
            if (companyCardObj == null) return null;

            SetupBaseHeader(accessJwt, udid);
            if (logoId > 0) companyCardObj.LogoAttachmentID = logoId;
            var companyRes = await PostAsync(SolroBexApi.CompaniesCRUDUrl, companyCardObj);
            _logger.Debug("Response code: {StatusCode}", companyRes.StatusCode);
            if (companyRes.StatusCode.ToString().ToLower().Contains(StatusCodes.statusCode401) ||
                companyRes.StatusCode.ToString().ToLower().Contains("401")) return (-401).ToString();
            return await companyRes.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// A null model returns null without making a request. CardPostAsync throws in the same
        /// case.
        /// </summary>
        public async Task<IdResponse> CompanyCreateAsync(CompanyCardModel companyCardObj)
        {
            if (companyCardObj == null)
            {
                return null;
            }

            var url = SolroBexApi.CompaniesCRUDUrl;
            _logger.Debug("POST to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(companyCardObj);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PostAsync(url, content);
            return await _responseHandler.HandleModelResponse<IdResponse>(response);
        }

        [Obsolete]
        public async Task<string> UpdateCompanyCard(string accessJwt, string udid,
            CompanyCardModel companyCardObj, List<SocialNetworkModel> companySocialNetworksList, int? companyId,
            int? logoId = default)
        {
            if (companyId == null || companyId <= 0)
            {
                Log.Warning("Update card with incorrect id");

                return string.Empty;
            }

            SetupBaseHeader(accessJwt, udid);
            // A logo id of zero, negative or null clears the logo instead of keeping the old one.
            if (logoId > 0) companyCardObj.LogoAttachmentID = logoId;
            else companyCardObj.LogoAttachmentID = null;

            if (companyCardObj.SocialNetworks == null || companyCardObj.SocialNetworks.Count == 0)
                companyCardObj.SocialNetworks = companySocialNetworksList;

            var url = $"{SolroBexApi.CompaniesCRUDUrl}/{companyId}";
            var contentReponse = await PutAsync(url, companyCardObj);

            _logger.Debug("Response code: {StatusCode}", contentReponse.StatusCode);
            if (contentReponse.StatusCode.ToString().ToLower().Contains(StatusCodes.statusCode401) ||
                contentReponse.StatusCode.ToString().ToLower().Contains("401")) return (-401).ToString();

            var result = await contentReponse.Content.ReadAsStringAsync();
            _logger.Debug("Response result: {ContentResponse}", result);

            return result;
        }

        /// <summary>
        /// A null companyId is refused as well: it would make a URL with an empty id.
        /// </summary>
        public async Task<IdResponse> CompanyUpdateAsync(CompanyCardModel companyCardObj, int? companyId)
        {

            if (companyCardObj == null || companyId == null || companyId <= 0)
            {
                throw new InvalidDataException();
            }

            var url = $"{SolroBexApi.CompaniesCRUDUrl}/{companyId}";
            _logger.Debug("Put to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(companyCardObj);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PutAsync(url, content);
            return await _responseHandler.HandleModelResponse<IdResponse>(response);
        }

        public async Task<List<AccountContact>> TryGetAccountsContactList()
        {
            var url = SolroBexApi.AccountsContactCRUDUrl;
            _logger.Debug("GET to: {Url}", url);

            var response = await _client.GetAsync(url);
            return await _responseHandler.HandleModelResponse<List<AccountContact>>(response);
        }

        /// <summary>
        /// A non-success status returns null instead of throwing. Callers must check for null.
        /// </summary>
        public async Task<byte[]> GetContactVcf(int contactId)
        {
            var url = SolroBexApi.AccountsContactCRUDUrl;
            _logger.Debug("GET to: {Url}", url);

            var downloadUrl = $"{url}/{contactId}/download";
            var responseMessage = await _client.GetAsync(downloadUrl);

            if (!responseMessage.IsSuccessStatusCode)
            {
                var ex = new HttpServiceStatusCodeException(ExceptionsMessages.ResponseIsNotSuccess,
                    responseMessage.StatusCode, null);
                _logger.Error(ex, "ResponseCode: {ResponseCode}", responseMessage?.StatusCode.ToString());
                return null;
            }

            return await responseMessage.Content.ReadAsByteArrayAsync();
        }

        public async Task<AccountContact> GetContact(int contactId)
        {
            var url = SolroBexApi.AccountsContactCRUDUrl;
            _logger.Debug("GET to: {Url}", url);

            var contactUrl = $"{url}/{contactId}";
            var response = await _client.GetAsync(contactUrl);
            return await _responseHandler.HandleModelResponse<AccountContact>(response);
        }

        /// <summary>
        /// DELETE with a JSON body of ids, so several contacts can be removed in one request.
        /// </summary>
        public async Task<bool> DeleteContactAsync(int[] contactId)
        {
            var url = SolroBexApi.AccountsContactCRUDUrl ?? "";
            _logger.Debug("DELETE to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(contactId);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var request = new HttpRequestMessage(HttpMethod.Delete, url) { Content = content };
            var response = await _client.SendAsync(request);
            return await _responseHandler.ValidateResponseAsync(response);
        }

        public async Task<bool> UpdateContactAsync(PostContactModel contact)
        {
            var url = SolroBexApi.AccountsContactCRUDUrl ?? "";
            _logger.Debug("PUT to: {Url}", url);

            var jsonContent = JsonConvert.SerializeObject(contact);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            _logger.Debug("Content {SerializedContent}", jsonContent);

            var response = await _client.PutAsync(url, content);
            return await _responseHandler.ValidateResponseAsync(response);
        }

        /// <summary>
        /// Пытается получить отчет PowerBI с идентификатором idReport.
        /// </summary>
        /// <returns>Возвращает отчет PowerBI или null, если отчеты не получены.</returns>
        public async Task<ReportModel?> TryGetPowerBiReports()
        {

            // Получаем список всех отчетов
            var reports = await TryGetAllPowerBiReports();

            // Ищем отчет по Id = idReport
           if (reports.IsNullOrEmpty())
            {
                return null;
            }

            return reports.FirstOrDefault(x => x.Id == idReport);

        }

        private async Task<List<ReportModel>?> TryGetAllPowerBiReports()
        {
            _logger.Debug("GET to: {Url}", SolroBexApi.PowerBIReportsGetUrl);

            var response = await _client.GetAsync(SolroBexApi.PowerBIReportsGetUrl);
            return await _responseHandler.HandleModelResponse<List<ReportModel>>(response);

        }

    }
}
