/*
 * Holds status values in three forms: lowercase names that equal HttpStatusCode member names
 * lowercased (BadRequest gives "badrequest"), numeric status strings such as "304", and plain
 * integers.
 */
namespace SolroBex.Common.HTTP.Constants
{
    public static class StatusCodes
    {
        public const string statusCode400 = "badrequest";
        public const string statusCode401 = "unauthorized";
        public const string statusCode403 = "forbidden";
        public const string statusCode404 = "notfound";
        public const string statusCode200 = "ok";
        public const string statusCode202 = "accepted";
        public const string statusCode204 = "nocontent";
        public const string statusCode409 = "conflict";
        public const string statusCode500 = "internalservererror";
        public const int requestPermissionCode = 1000;
        public const int imageUploadStatusCode401 = -401;
        public const string NotModifiedStatusCode = "304";
        public const string NoContentStatusCode = "204";
    }
}
