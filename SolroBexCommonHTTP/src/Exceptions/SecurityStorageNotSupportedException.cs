using System;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// The device's secure storage could not be used.
    /// </summary>
    public class SecurityStorageNotSupportedException : Exception
    {
        public SecurityStorageNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
