using System;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// An unexpected failure of the HTTP service; the pow retry policy retries on it.
    /// </summary>
    public class UnhandledHttpServiceException : Exception
    {
    }
}
