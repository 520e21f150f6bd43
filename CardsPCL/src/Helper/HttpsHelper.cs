/*
 * Normalizes user-entered social links to HTTPS before passing them to a social-network validator,
 * either for a preview link or for the final validated result with its validity flag.
 */
using System;
using CardsPCL.Constants;
using CardsPCL.Validators;

namespace CardsPCL.Helper
{
    public class HttpsHelper
    {
        public static string GetShowPreviewLink(string url, SocialNetworksValidator socialNetworksValidator, string header)
        {
            string correctInput = HttpToHttps(url);

            // When the validator treats the input as a nickname, it builds the link from the
            // header instead of the input.
            if (socialNetworksValidator.NicknameChecker(correctInput))
                return socialNetworksValidator.JoinIdAndLink(header);

            return AddHttpsToLink(correctInput);
        }

        public static (string result, bool isValid) GetResultLink(string url, SocialNetworksValidator socialNetworksValidator, string header)
        {
            string correctInput = HttpToHttps(url);
            return socialNetworksValidator.InputValidation(header, correctInput);
        }

        private static string HttpToHttps(string url)
        {
            if (url.Contains("http:", StringComparison.OrdinalIgnoreCase))
                url = url.Replace("http:", "https:", StringComparison.OrdinalIgnoreCase);

            return url;
        }

        private static string AddHttpsToLink(string url)
        {
            if (!url.Contains("http", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }

            return url;
        }
    }
}
