/*
 * Checks the text built for sharing a card or a contact. The invitation line comes from a
 * translated phrase and a fixed share link, and is left off once the hide-link feature is on.
 */
using System.Globalization;
using CardsPCL;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Models;
using CommonServiceLocator;
using Xunit;

namespace Cards.Tests.Library
{
    public class SharingServiceTests : LibraryTest
    {
        /// <summary>
        /// Two newlines, the translated invitation, a space and the share link: the tail added to a
        /// shared card's text.
        /// </summary>
        static string Invitation => $"\n\n{TranslationHelper.GetString("createBusinessCardToYourself")} https://sharelink.example/app";

        [Fact]
        public void CardShareTextPutsNameByLanguageAndInvites()
        {
            var shared = TranslationHelper.GetString("shareWithYouABusinessCard");
            // For English the full name comes before the phrase.
            Assert.Equal($"Ivan Petrov {shared}\n\nhttp://c/1" + Invitation,
                SharingService.CombineTextMsgForSharing("Ivan", "Petrov", "http://c/1", new CultureInfo("en")));
            // For Russian the phrase comes first. A null last name leaves a trailing space after
            // the first name, before the blank line.
            Assert.Equal($"{shared} Ivan \n\nhttp://c/1" + Invitation,
                SharingService.CombineTextMsgForSharing("Ivan", null, "http://c/1", new CultureInfo("ru-RU")));
        }

        [Fact]
        public void HideLinkFeatureDropsTheInvitation()
        {
            // Turns the feature on in the shared subscription service that SharingService reads.
            ServiceLocator.Current.GetInstance<ISubscriptionService>().Features.IsAvailableHideCardCreateLink = true;
            var contact = new AccountContact { FirstName = "Ivan", LastName = "Petrov", CompanyName = "Acme", MobilePhone = "+7912" };
            // Name, company and phone each end with the platform newline, and the invitation is
            // left off.
            Assert.Equal("Ivan Petrov\r\nAcme\r\n+7912\r\n".Replace("\r\n", System.Environment.NewLine),
                SharingService.CombineTextMsgForSharingContact(contact, new CultureInfo("en")));
            Assert.DoesNotContain("sharelink", SharingService.CombineTextMsgForSharing("a", "b", "u", new CultureInfo("en")));
        }
    }
}
