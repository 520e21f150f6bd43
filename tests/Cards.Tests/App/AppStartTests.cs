/*
 * Launches the app through AppHarness on a fresh device folder and checks where the launch lands.
 * With no stored sign-in, it lands on the onboarding activity, showing the e-mail form, terms
 * checkbox and next button. With a signed-in user who owns one card, it lands on the navigation
 * activity, with the cards tab selected and that card's name in the header.
 */
using System.Threading.Tasks;
using CardsAndroid.Activities;
using DeviceStandIn;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.App
{
    /// <summary>
    /// The app started on the device stand-in as the launcher starts it, on a fresh data folder.
    /// </summary>
    [Collection("Device")]
    public class AppStartTests
    {
        [Fact]
        public async Task FreshDevice_RoutesToOnboarding()
        {
            await using var app = await AppHarness.Start();

            var screen = app.Launch().Screen();

            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
            Assert.Contains("#emailForm", screen);
            Assert.Contains("#termsCheckbox", screen);
            Assert.Contains("#nextBn", screen);
        }

        [Fact]
        public async Task StoredSignedInUser_RoutesToTheCardsTab()
        {
            await using var app = await AppHarness.Start();
            var (http, _) = await app.SignedIn("anna@example.com");
            await http.CardPostAsync(new PostCardModel { Name = "Work card", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });

            var screen = app.Launch().Screen();

            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            // The cards tab item is matched whatever its quoted label, so only its checked state
            // is tested.
            Assert.Matches("#cards \"[^\"]*\" \\[checked\\]", screen);
            Assert.Contains("#header_tv TextView \"Work card\"", screen);
        }
    }
}
