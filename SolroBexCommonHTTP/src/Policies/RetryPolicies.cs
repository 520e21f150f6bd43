/*
 * Builds Polly async retry policies: one retries a chosen exception type with exponential backoff,
 * the other polls account actions until they are processed.
 */
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;
using Polly;
using Polly.Retry;
using System;
using System.Net;

namespace SolroBex.Common.HTTP.Policies
{
    internal class RetryPolicies
    {
        public static AsyncRetryPolicy GetPowRetryPolicy<T>(int retryAttemptsNum = 3) where T : Exception
        {
            // Waits 2^attempt seconds, so the default three retries pause 2, 4 and 8 seconds.
            static TimeSpan sleepFunc(int retryAttempt)
            {
                return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
            }

            return Policy.Handle<T>().WaitAndRetryAsync(retryAttemptsNum, sleepFunc);
        }

        public static AsyncRetryPolicy<AccountActionsGetModel> AccountActionsGetRetryPolicy()
        {
            static bool isNotProcessed(AccountActionsGetModel model) => model is null || model.Processed is null;
            static TimeSpan sleepFunc(int retryAttempt) => TimeSpan.FromSeconds(5);

            static bool isUnauthorized(HttpServiceStatusCodeException e) => e.StatusCode == HttpStatusCode.Unauthorized;

            // Retries on Unauthorized status exceptions or a null or unprocessed result, up to 360
            // times 5 seconds apart, about 30 minutes, then yields the last outcome.
            return Policy
                .Handle<HttpServiceStatusCodeException>(isUnauthorized)
                .OrResult<AccountActionsGetModel>(isNotProcessed)
                .WaitAndRetryAsync(360, sleepFunc);
        }
    }
}
