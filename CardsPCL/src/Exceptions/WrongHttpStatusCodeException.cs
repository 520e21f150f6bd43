/*
 * Exception that carries the HTTP status code with its message, so a handler can branch on the
 * code.
 */
using System;
using System.Net;

namespace CardsPCL.Exceptions
{
    public class WrongHttpStatusCodeException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public WrongHttpStatusCodeException(string message, HttpStatusCode httpStatusCode) : base(message)
        {
            StatusCode = httpStatusCode;
        }
    }
}
