/*
 * Checks how HttpsHelper.GetResultLink, with the social networks validator, normalises a link
 * entered for a network or rejects it. A rejected link comes back unchanged with false, and an
 * alert dialog may be opened.
 */
using CardsPCL.Helper;
using CardsPCL.Localization;
using CardsPCL.Validators;
using DeviceStandIn;
using Xunit;

namespace Cards.Tests.Library
{
    public class SocialLinkTests : LibraryTest
    {
        [Fact]
        public void SocialLinkIsNormalisedOrRejectedWithAnAlert()
        {
            // An http link is upgraded to https.
            Assert.Equal(("https://t.me/ivan_petrov", true), HttpsHelper.GetResultLink("http://t.me/ivan_petrov", new SocialNetworksValidator(), "Telegram"));
            // A bare @handle is expanded to the network's https profile URL.
            Assert.Equal(("https://vk.com/ivanp", true), HttpsHelper.GetResultLink("@ivanp", new SocialNetworksValidator(), "Vkontakte"));
            // The trailing slash is removed.
            Assert.Equal(("https://www.linkedin.com/in/ivan-petrov", true), HttpsHelper.GetResultLink("https://www.linkedin.com/in/ivan-petrov/", new SocialNetworksValidator(), "Linkedin"));
            Assert.Null(Device.OpenDialog);

            // Too short a handle is refused: the input comes back unchanged and the
            // wrongDataFormat dialog opens.
            Assert.Equal(("iv", false), HttpsHelper.GetResultLink("iv", new SocialNetworksValidator(), "Telegram"));
            Assert.Equal(TranslationHelper.GetString("wrongDataFormat"), Device.OpenDialog.Message);
            Assert.Equal(("/", false), HttpsHelper.GetResultLink("/", new SocialNetworksValidator(), "Telegram"));
            // Empty input is returned as empty with false.
            Assert.Equal(("", false), HttpsHelper.GetResultLink("", new SocialNetworksValidator(), "Viber"));
        }
    }
}
