using System;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// The server rejected the request as malformed.
    /// </summary>
    public class BadRequestException : Exception
    {
    }
}
