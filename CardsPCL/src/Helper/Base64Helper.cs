/*
 * Decodes Base64 text to bytes and reads them as UTF-8; malformed input makes Convert throw.
 */
using System;
using System.Text;

namespace CardsPCL.Helper
{
    public class Base64Helper
    {
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
