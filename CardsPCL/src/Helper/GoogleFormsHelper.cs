/*
 * Submits the rate-me form by POSTing the name, the email and a comment with device details
 * appended to the configured form address. Failures inside the try, including an unset or
 * malformed RateMeFormUrl, are logged and swallowed, so callers get no error.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Serilog;

namespace CardsPCL.Helper
{
    public class GoogleFormsHelper
    {
        /// <summary>
        /// The rate-me form's address, set from the configuration (GoogleForms:RateMeFormUrl).
        /// </summary>
        public static string RateMeFormUrl { get; set; }

        public static void FillRateMeForm(string name, string email, string comment)
        {
            // Device info is gathered outside the try, so an exception here reaches the caller.
            string commentInfo = AddInfoToComment(comment);
            try
            {
                // The keys name the form's fields and must match them exactly for the answers to
                // land.
                var myNameValueCollection = new NameValueCollection {
                    {"entry.1452197887", name},
                    {"entry.100329303", email},
                    {"entry.1364581299", commentInfo}
                };
                var myUri = new Uri(RateMeFormUrl);
                FillForm(myUri, myNameValueCollection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GoogleForm filling error, Name = {Name}, Email = {Email}, Comment = {Comment}", name, email, comment);
            }
        }

        private static string AddInfoToComment(string comment)
        {
            var (deviceModel, platformInfo) = DeviceInfoHelper.GetModelAndVersion();
            return $"{comment}\n\n{deviceModel}\n{platformInfo}";
        }

        private static string FillForm(Uri uri, NameValueCollection values)
        {
            using var myWebClient = new WebClient();
            // UploadValues blocks until the response arrives and sends the values
            // form-URL-encoded; the caller ignores the decoded body.
            byte[] resultInByteArray = myWebClient.UploadValues(uri, "POST", values);
            return Encoding.UTF8.GetString(resultInByteArray);
        }
    }
}
