/*
 * Builds the plain text sent when a user shares a business card or a contact. The culture decides
 * word order. A subscription feature flag, fetched from the service locator on each call, decides
 * whether an invitation line with the app link is appended. Contact text is assembled line by line
 * and leaves out lines whose parts are all missing.
 */
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Models;
using CommonServiceLocator;
using System;
using System.Globalization;
using System.Text;


namespace CardsPCL
{
    public static class SharingService
    {
        public static string CombineTextMsgForSharing(string firstName, string lastName, string url, 
            CultureInfo cultureI)
        {
            var subscriptionService = ServiceLocator.Current.GetInstance<ISubscriptionService>();

            var firstPart = TranslationHelper.GetString("shareWithYouABusinessCard");

            // Culture names containing "ru", such as ru-RU, put the translated phrase before the
            // name; others, such as en-US, put it after. Null parts become empty but their spaces
            // stay, so a missing last name leaves a double space.
            var res = cultureI.Name.Contains("ru", StringComparison.OrdinalIgnoreCase)
                ? $"{firstPart ?? string.Empty} {firstName ?? string.Empty} {lastName ?? string.Empty}\n\n{url}"
                : $"{firstName ?? string.Empty} {lastName ?? string.Empty} {firstPart ?? string.Empty}\n\n{url}";

            // Subscribers with this feature get the message without the trailing invitation and
            // link.
            if (subscriptionService.Features.IsAvailableHideCardCreateLink)
                return res;

            var createPart = TranslationHelper.GetString("createBusinessCardToYourself");

            res += $"\n\n{createPart ?? string.Empty} https://sharelink.example/app";

            return res;
        }

        public static string CombineTextMsgForSharingContact(AccountContact contact, CultureInfo cultureI)
        {
            var subscriptionService = ServiceLocator.Current.GetInstance<ISubscriptionService>();

            string res = cultureI.Name.Contains("ru", StringComparison.OrdinalIgnoreCase)
                ? SetSharingMsgIfRu(contact)
                : SetSharingMsgIfEn(contact);

            if (subscriptionService.Features.IsAvailableHideCardCreateLink)
                return res;

            var createPart = TranslationHelper.GetString("createBusinessCardToYourself");

            res += $"\n\n{createPart ?? string.Empty} https://sharelink.example/app";

            return res;
        }

        private static string SetSharingMsgIfEn(AccountContact contact)
        {
            var sb = new StringBuilder();

            // The name line always holds at least the separating space, so it is appended even
            // when both names are null.
            AppendWithNewLine(sb, $"{contact.FirstName ?? string.Empty} {contact.LastName ?? string.Empty}");
            // With company "Acme" and no position this yields "Acme"; with both it yields "Acme,
            // Manager"; with neither the line is empty and skipped.
            AppendWithNewLine(sb, $"{contact.CompanyName ?? string.Empty}{AppendWithComma(contact.CompanyName, contact.Position)}{contact.Position ?? string.Empty}");
            AppendWithNewLine(sb, $"{contact.Email ?? string.Empty}{AppendWithComma(contact.Email, contact.MobilePhone)}{contact.MobilePhone ?? string.Empty}");

            return sb.ToString();
        }

        private static string SetSharingMsgIfRu(AccountContact contact)
        {
            var sb = new StringBuilder();

            AppendWithNewLine(sb, $"{contact.FirstName ?? string.Empty} {contact.LastName ?? string.Empty}");
            AppendWithNewLine(sb, $"{contact.CompanyName ?? string.Empty}{AppendWithComma(contact.CompanyName, contact.Position)}{contact.Position ?? string.Empty}");
            AppendWithNewLine(sb, $"{contact.Email ?? string.Empty}{AppendWithComma(contact.Email, contact.MobilePhone)}{contact.MobilePhone ?? string.Empty}");

            return sb.ToString();
        }

        private static void AppendWithNewLine(StringBuilder builder, string text)
        {
            if (!string.IsNullOrEmpty(text))
                builder.AppendLine(text);
        }

        /// <summary>
        /// Returns the separator only when both neighbours are non-empty, so a lone value never
        /// gets a dangling comma.
        /// </summary>
        private static string AppendWithComma(string part1, string part2)
        {
            if (string.IsNullOrEmpty(part1) || string.IsNullOrEmpty(part2))
                return string.Empty;
            else
                return ", ";
        }
    }
}
