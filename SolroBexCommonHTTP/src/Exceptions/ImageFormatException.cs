using System;

namespace SolroBex.Common.HTTP.Exceptions
{
    /// <summary>
    /// The bytes are not an image of a known format.
    /// </summary>
    public class ImageFormatException : Exception
    {
    }
}
