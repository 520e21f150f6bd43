/*
 * String constants for the Bearer and Basic authorization schemes and for a custom client
 * identifier header name.
 */
namespace SolroBex.Common.HTTP.Constants
{
    public static class CustomHeaderNames
    {
        public const string AuthenticationHeaderValueBearer = "Bearer";
        public const string AuthenticationHeaderValueBasic = "Basic";
        public const string XClientIdentifier = "xClientIdentifier";
    }
}
