using System;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// The server answered in a form the client cannot handle (wrong content type, bad JSON).
    /// </summary>
    public class UnhandledServerException : Exception
    {
        public UnhandledServerException(string message) : base(message) { }

        public UnhandledServerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
