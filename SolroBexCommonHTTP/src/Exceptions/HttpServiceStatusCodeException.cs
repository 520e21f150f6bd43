using System;
using System.Collections.Generic;
using System.Net;
using SolroBex.Common.HTTP.Models;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// Exception occured when an http service operation fails. Provides additional status codes and the original http response.
    /// </summary>
    public class HttpServiceStatusCodeException : Exception
    {
        /// <summary>
        /// Gets the HTTP Status Code returned by the server.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets a collection of errors returned by the server.
        /// </summary>
        public List<ErrorModel> Errors { get; }

        /// <summary>
        /// StatusCode stays at its default of 0 unless one of the status-code constructors is used.
        /// </summary>
        public HttpServiceStatusCodeException()
        { }

        /// <summary>
        /// Errors stays null when the server error body could not be parsed.
        /// </summary>
        public HttpServiceStatusCodeException(string message, List<ErrorModel> errors = null)
            : base(message)
        {
            Errors = errors;
        }

        public HttpServiceStatusCodeException(string message, Exception innerException, List<ErrorModel> errors = null)
            : base(message, innerException)
        {
            Errors = errors;
        }

        /// <summary>
        /// This overload is used for non-success responses, with the raw body as the message.
        /// </summary>
        public HttpServiceStatusCodeException(string message, HttpStatusCode httpStatusCode, List<ErrorModel> errors = null)
            : base(message)
        {
            StatusCode = httpStatusCode;
            Errors = errors;
        }

        /// <summary>
        /// This overload wraps unexpected failures while keeping the response status.
        /// </summary>
        public HttpServiceStatusCodeException(string message, Exception innerException, HttpStatusCode httpStatusCode, List<ErrorModel> errors = null)
            : base(message, innerException)
        {
            StatusCode = httpStatusCode;
            Errors = errors;
        }
    }
}
