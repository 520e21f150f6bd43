/*
 * Covers start-up routing, log-in, sign-up with the first card, resending the link, the terms
 * links, and logging out. The helpers build the expected toast lines from translated strings and
 * read the server's in-memory State. OpenMailLink opens an e-mailed confirmation link as an
 * outside browser would, and the app only moves on after the tests run "wait" commands that let it
 * continue. Tests that change server state directly do so under the Store's Sync lock. Each test
 * starts its own harness and checks the activity in front, local storage, or server state.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android;
using Android.OS;
using Cards.Tests.App;
using Cards.Tests.Server;
using CardsAndroid.Activities;
using CardsAndroid.Helpers;
using CardsPCL.Database;
using CardsPCL.Localization;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;
using Xamarin.Essentials;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>Start routing, log in, sign up with the first card, resend, terms, log out.</summary>
    [Collection("Device")]
    public class SignInTests
    {
        /// <summary>
        /// Builds the expected console line for a toast in the current language; for example,
        /// Toast(StringNames.TermsNeeded) gives "[toast] " followed by that string's translation.
        /// </summary>
        private static string Toast(string key) => "[toast] " + TranslationHelper.GetString(key);

        private static State ServerState(AppHarness app) => app.Server.App.Services.GetRequiredService<Store>().S;

        /// <summary>
        /// The server supplies the latest link mailed to that address, and it is requested outside
        /// the app, as if the user clicked it in their inbox.
        /// </summary>
        private static Task OpenMailLink(AppHarness app, string email) => CardsServerHost.Browser.GetAsync(app.Server.MailLink(email));

        /// <summary>
        /// Posts one card as the given signed-in user; used to give the account a card before or
        /// during a test.
        /// </summary>
        private static Task WithCard((HttpService http, AuthorizeRootObject auth) user) =>
            user.http.CardPostAsync(new PostCardModel { Name = "Work card", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });

        /// <summary>Types the e-mail, ticks the terms and presses next on OnBoarding.</summary>
        private static string EnterEmail(AppHarness app, string email) =>
            app.Run($"type emailForm {email}", "check termsCheckbox", "click nextBn");

        [Fact]
        public async Task StartRoutesPendingLoginSignUpAndSubscription_AndRestoresDbOnVersionChange()
        {
            await using var app = await AppHarness.Start();
            // An older installed version plus a pending log-in must route to the waiting screen
            // for that e-mail, and the stored version must become 1.0.
            Preferences.Set("InstalledAppVersion", "0.9");
            SignInCache.SetEnter("pending-login", "anna@example.com");
            app.Launch();
            Assert.IsType<WaitingEmailConfirmActivity>(Device.CurrentActivity);
            Assert.Contains("#email TextView \"anna@example.com\"", app.Console.Screen());
            Assert.Equal("1.0", Preferences.Get("InstalledAppVersion", null));

            // A saved, unsent card in the sign-in cache routes start-up to SignUpActivity, which
            // shows its waiting view.
            SignInCache.SerializedNewCard = "{\"Name\":\"Bob\",\"Surname\":\"Brown\"}";
            app.Launch();
            Assert.IsType<SignUpActivity>(Device.CurrentActivity);
            Assert.Contains("#waitingEmailView", app.Console.Screen());

            // With the cache cleared, a signed-in user and a pending purchase, start-up must pass
            // through PremiumWaitActivity to NavigationActivity and resend the stored purchase.
            SignInCache.Clean();
            await app.SignedIn("carl@example.com");
            await SecureStorage.SetAsync("subcriptionJSONSS", "{\"productId\":\"year\",\"purchaseToken\":\"t1\"}");
            Assert.Contains("[activity] PremiumWaitActivity\n[activity] NavigationActivity", app.Launch().StartOutput);
            Assert.Contains("t1", ServerState(app).SubscribeRequests.Single().Body);
        }

        [Fact]
        public async Task LogInWithExistingEmail_OpensCardsAfterTheMailLink()
        {
            await using var app = await AppHarness.Start();
            // The account and its card exist on the server before launch, so entering this e-mail
            // is a log-in rather than a sign-up.
            await WithCard(await app.Server.SignIn("anna@example.com"));
            app.Launch();
            EnterEmail(app, "anna@example.com");
            Assert.IsType<WaitingEmailConfirmActivity>(Device.CurrentActivity);

            await OpenMailLink(app, "anna@example.com");
            // Lets the app run for six seconds so it can notice the confirmed link.
            app.Run("wait 6000");
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            // The local database must hold the same access token the server issued to the account.
            Assert.Equal(ServerState(app).Accounts.Single().AccessJwt, new DatabaseMethods().GetAccessJwt());
        }

        [Fact]
        public async Task WrongEmailUntickedTermsOrOffline_ShowMessageAndSendNothing()
        {
            await using var app = await AppHarness.Start();
            app.Launch();
            // Pressing next with an empty e-mail is refused.
            Assert.Contains(Toast(StringNames.EmailIncorrect), app.Run("click nextBn"));
            // An address with no top-level domain is refused.
            Assert.Contains(Toast(StringNames.EmailIncorrect), EnterEmail(app, "anna@example"));
            // EnterEmail above already ticked the box, so this second check leaves it unticked,
            // and the terms toast appears.
            Assert.Contains(Toast(StringNames.TermsNeeded), app.Run("type emailForm anna@example.com", "check termsCheckbox", "click nextBn"));
            Device.IsConnected = false;
            // Ticking again makes the form valid, but being offline stops it with the connection
            // toast.
            Assert.Contains(Toast(StringNames.CheckInternetConnection), app.Run("check termsCheckbox", "click nextBn"));
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
            // None of these attempts reached the server.
            Assert.Empty(ServerState(app).Actions);
        }

        [Fact]
        public async Task SignUpWithPhoto_CreatesCompanyAndCardOnce()
        {
            await using var app = await AppHarness.Start();
            var photo = Path.Combine(app.Server.Dir, "me.png");
            // Writes a small single-colour PNG to use as the picked photo.
            using (var bitmap = new SKBitmap(40, 40))
            {
                bitmap.Erase(SKColors.Teal);
                File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            // An API 32 phone that has not yet granted the camera and storage: the photo asks for them.
            Device.SdkInt = BuildVersionCodes.SV2;
            Device.Ungranted.UnionWith(new[] { Manifest.Permission.Camera, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage });
            app.Launch();
            EnterEmail(app, "bob@example.com");
            Assert.IsType<SignUpActivity>(Device.CurrentActivity);
            // The phone number is typed with spaces, brackets and dashes; the server must later
            // store only "+" and the digits.
            app.Run("type surname_et Brown", "type name_et Bob", "type phoneEt +7 (900) 12-34", "click moreInfoLinearL", "type et_post CEO");
            // A position without a company name is refused.
            Assert.Contains(Toast("enterCompanyName"), app.Run("click btn_next"));
            // The photo is chosen from the gallery, and next sends the form, which leads to the
            // waiting view.
            app.Run("type companyEt Acme", "click photoView", "menu cam_or_gallery_upload_from_gallery", $"pick {photo}", $"pick {photo}", "click btn_next");
            Assert.Contains("#waitingEmailView", app.Console.Screen());

            await OpenMailLink(app, "bob@example.com");
            app.Run("wait 6000");
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            Assert.Contains("#qr_fragment_name TextView \"Bob Brown\"", app.Console.Screen());
            var state = ServerState(app);
            var card = state.Cards.Single().Data["Person"];
            // Confirms the formatting was stripped from the phone number, the uploaded photo is
            // linked as the card's first attachment, the company was created, and the terms were
            // recorded.
            Assert.Equal("+79001234", (string)card["MobilePhone"]);
            Assert.Equal(state.Attachments.Single().Id, (int)card["Attachments"][0]);
            Assert.Equal("Acme", (string)state.Companies.Single().Data["Name"]);
            Assert.NotNull(state.Accounts.Single().TermsAccepted);
        }

        [Fact]
        public async Task CardCreationFailed_NextAgainFinishesTheSignUp()
        {
            await using var app = await AppHarness.Start();
            app.Launch();
            EnterEmail(app, "bob@example.com");
            // Meanwhile the same e-mail signs up on another phone and uses its free card there.
            await WithCard(await app.Server.SignIn("bob@example.com"));
            app.Run("type surname_et Brown", "type name_et Bob", "click btn_next");
            await OpenMailLink(app, "bob@example.com");
            // After confirmation, creating this card fails, and the app shows the generic error
            // toast.
            Assert.Contains(Toast("smthngWentWrong"), app.Run("wait 6000"));

            // The other phone's card is gone, so pressing next again waits anew and creates this one.
            lock (app.Server.App.Services.GetRequiredService<Store>().Sync)
                ServerState(app).Cards.Clear();
            // Pressing next again retries the whole step, and this time the card is created.
            app.Run("click btn_next", "wait 6000");
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            Assert.Equal("Bob", (string)ServerState(app).Cards.Single().Data["Person"]["FirstName"]);
        }

        [Fact]
        public async Task MissingNamesOrPositionWithoutCompany_AreRefusedBeforeAnyMail()
        {
            await using var app = await AppHarness.Start();
            app.Launch();
            EnterEmail(app, "bob@example.com");
            // Each missing field is refused with its own toast before anything is sent.
            Assert.Contains(Toast("enterSurname"), app.Run("type name_et Bob", "click btn_next"));
            // Clearing the name while the surname is filled gives the name toast.
            Assert.Contains(Toast("enterName"), app.Run("type name_et ", "type surname_et Brown", "click btn_next"));
            // A position without a company is refused, like in the photo test.
            Assert.Contains(Toast("enterCompanyName"), app.Run("type name_et Bob", "click moreInfoLinearL", "type et_post CEO", "click btn_next"));
            // No refused form sent anything to the server.
            Assert.Empty(ServerState(app).Actions);
        }

        [Fact]
        public async Task ResendAfterCountdown_OnlyTheNewestLinkSignsUp()
        {
            await using var app = await AppHarness.Start();
            app.Launch();
            EnterEmail(app, "bob@example.com");
            app.Run("type surname_et Brown", "type name_et Bob", "click btn_next");
            var firstLink = app.Server.MailLink("bob@example.com");
            // Waiting 61 seconds lets the resend countdown finish, so resendBn issues a new link.
            app.Run("wait 61000", "click resendBn");
            Assert.NotEqual(firstLink, app.Server.MailLink("bob@example.com"));

            // The first link must now be rejected by the server, and the app must stay on
            // SignUpActivity.
            Assert.False((await CardsServerHost.Browser.GetAsync(firstLink)).IsSuccessStatusCode);
            app.Run("wait 2000");
            Assert.IsType<SignUpActivity>(Device.CurrentActivity);
            // Only the newest link completes the sign-up, and only one card is created.
            await OpenMailLink(app, "bob@example.com");
            app.Run("wait 6000");
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            Assert.Single(ServerState(app).Cards);
        }

        [Fact]
        public async Task TermsAndPrivacySpans_OpenTheTranslatedAddresses()
        {
            await using var app = await AppHarness.Start();
            app.Launch();
            // Clicking a span of the terms text by its translated label must open the translated
            // address for that span.
            Assert.Contains("[browser] " + TranslationHelper.GetString("agreementUrl"), app.Run("click termsText " + TranslationHelper.GetString("agreementTerms")));
            Assert.Contains("[browser] " + TranslationHelper.GetString("privacyPolicyUrl"), app.Run("click termsText " + TranslationHelper.GetString("agreementPolicy")));
        }

        [Fact]
        public async Task LogOut_ClearsLocalDataAndNextStartShowsOnBoarding()
        {
            await using var app = await AppHarness.Start();
            await WithCard(await app.SignedIn("anna@example.com"));
            app.Launch();
            // Taps row 10 for the signed-in user, accepts the confirmation dialog, and waits half
            // a second before checking.
            app.Run("menu more", "item rvMenu 10", "dialog positive", "wait 500");
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
            var db = new DatabaseMethods();
            // Log-out must remove the local user and account e-mail, empty the pending-purchase
            // key, and delete every stored JPEG file.
            Assert.False(db.UserExists());
            Assert.Null(db.GetAccountEmail());
            Assert.Equal("", await SecureStorage.GetAsync("subcriptionJSONSS"));
            Assert.Empty(Directory.EnumerateFiles(FileSystem.AppDataDirectory, "*.jpeg", SearchOption.AllDirectories));
            // The next launch also starts on onboarding.
            app.Launch();
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task RevokedToken_ForcesLogOutToOnBoarding()
        {
            await using var app = await AppHarness.Start();
            await app.SignedIn("anna@example.com");
            // Changing the server's token makes the token the app stored no longer match, so the
            // app's first call at launch is refused.
            lock (app.Server.App.Services.GetRequiredService<Store>().Sync)
                ServerState(app).Accounts.Single().AccessJwt = "revoked";
            app.Launch();
            // The refusal must log the user out locally and return to onboarding.
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);
            Assert.False(new DatabaseMethods().UserExists());
        }
    }
}
