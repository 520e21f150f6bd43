/*
 * Provides fixed message texts for exceptions, such as the text used when a JSON body cannot be
 * parsed.
 */
namespace SolroBex.Common.HTTP.Constants
{
    /// <summary>
    /// Class describe exceptions messages
    /// </summary>
    public class ExceptionsMessages
    {
        /// <summary>
        /// These are mutable static fields, not constants, so an assignment at runtime changes the
        /// text for every later use.
        /// </summary>
        public static string NullDeserializedErrors = "null deserializedError";
        public static string ErrorOnResponse = "Error on response";
        public static string ErrorOnErrorsDeserialization = "Error on errors' deserialization";
        public static string ErrorOnContentDeserialization = "Error on content deserialization";
        public static string ResponseIsNotSuccess = "Response is not Success";
        public static string UnknownError = "Unknown error";
        public static string UrlEmpty = "URL cannot be null or empty";
    }
}
