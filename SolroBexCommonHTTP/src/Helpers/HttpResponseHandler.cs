/*
 * Turns HTTP responses into deserialized models or exceptions, logging through the injected
 * Serilog logger. HandleModelResponse first calls ValidateResponseAsync, which returns true for
 * any 2xx status and throws otherwise; only then is the body parsed as JSON. For a failed status
 * the handler requires a JSON media type, uses the body as the exception message, and tries to
 * parse it as a list of ErrorModel, attaching null if that fails. Every failure path logs before
 * leaving, and errors of other types are wrapped in HttpServiceStatusCodeException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SolroBex.Common.HTTP.Exceptions;
using Newtonsoft.Json;
using Serilog;
using SolroBex.Common.HTTP.Models;
using SolroBex.Common.HTTP.Constants;
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Helpers
{
    internal class HttpResponseHandler
    {
        readonly ILogger _logger;

        public HttpResponseHandler(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Handle model response.
        /// </summary>
        /// <typeparam name="T">Type marker</typeparam>
        /// <param name="response">A response message of generic HTTP protocol with model.</param>
        public async Task<T> HandleModelResponse<T>(HttpResponseMessage response)
            where T : class
        {
            if (await ValidateResponseAsync(response) == false)
            {
                return null;
            }

            // Reached only after a success status, so the body is read as the model; a body that
            // is not valid JSON for T ends in UnhandledServerException.
            var result = await DeserializeResponse<T>(response);
            _logger.Debug("Успешный запрос. Результат: {Result}", result);

            return result;
        }

        /// <summary>
        /// Подтверждение статус кода запроса к серверу
        /// </summary>
        public async Task<bool> ValidateResponseAsync(HttpResponseMessage response)
        {
            string content = null;

            try
            {
                _logger.Debug("Response code: {StatusCode}", response.StatusCode);

                if (response.IsSuccessStatusCode == true)
                {
                    return true;
                }

                // Throws UnhandledServerException unless the media type is application/json, so a
                // non-JSON error body never becomes the exception message.
                content = await GetAndCheckResponseContent(response);

                // A body that parses as JSON but not as a list, such as a single object, gives
                // null errors while the status exception is still thrown.
                var errors = await TryDeserializeErrorModel(response);
                throw new HttpServiceStatusCodeException(content, response.StatusCode, errors);

            }
            catch (HttpServiceStatusCodeException e)
            {
                _logger.Error(e, "ResponseCode: {ResponseCode}, Content = {Content}", response?.StatusCode.ToString() ?? string.Empty, content);
                throw;
            }
            catch (UnhandledServerException e)
            {
                _logger.Error(e, "ResponseCode: {ResponseCode}", response?.StatusCode);
                throw;
            }
            catch (Exception e)
            {
                // Content may still be null here if the failure came before the body was read.
                _logger.Error(e, "ResponseCode: {ResponseCode}, Content = {Content}", response?.StatusCode.ToString() ?? string.Empty, content);
                throw new HttpServiceStatusCodeException(e.Message, e, response.StatusCode);
            }
        }

        /// <summary>
        /// Метод попытки сериализовать list model errors.
        /// В случае неудачи - возвратит null.
        /// </summary>
        /// <param name="response">Response</param>
        private async Task<List<ErrorModel>> TryDeserializeErrorModel(HttpResponseMessage response)
        {
            try
            {
                return await DeserializeResponse<List<ErrorModel>>(response);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Метод десериализации контента response
        /// </summary>
        /// <param name="response">Response</param>
        /// <exception cref="UnhandledServerException"></exception>
        public async Task<T> DeserializeResponse<T>(HttpResponseMessage response)
        {
            // The read sits outside the try, so a failure while reading is not turned into
            // UnhandledServerException.
            var content = await response.Content.ReadAsStringAsync();

            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception ex)
            {
                throw new UnhandledServerException(ExceptionsMessages.ErrorOnContentDeserialization, ex);
            }
        }

        /// <summary>
        /// Метод получения и проверки контента response
        /// </summary>
        /// <param name="response">Response</param>
        /// <exception cref="UnhandledServerException"></exception>
        private async Task<string> GetAndCheckResponseContent(HttpResponseMessage response)
        {
            // MediaType excludes parameters, so "application/json; charset=utf-8" passes; a null
            // response, content or content type yields null here and throws.
            if (response?.Content?.Headers?.ContentType?.MediaType != "application/json")
            {
                throw new UnhandledServerException($"Unexpected content type '{response?.Content?.Headers?.ContentType?.MediaType}'. Expected 'application/json'.");
            }

            return response.Content is null
                ? null
                : (await response.Content.ReadAsStringAsync());
        }
    }
}
