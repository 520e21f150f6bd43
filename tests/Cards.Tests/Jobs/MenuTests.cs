using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;
using Cards.Tests.App;
using CardsAndroid.Activities;
using CardsAndroid.ViewHolders;
using CardsPCL.Database;
using CardsServer;
using CommonServiceLocator;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>The menu tab's rows.</summary>
    [Collection("Device")]
    public class MenuTests
    {
        // Rows of a free or premium personal account, in the order the menu lists them.
        private const int GetCard = 1, Corp = 2, Shop = 3, Friend = 4, Partner = 5, Settings = 7, Support = 8, About = 9, Enter = 10;

        /// <summary>Anna signed in (optionally premium), the app on its menu tab.</summary>
        private static async Task<AppHarness> OnMenu(bool premium = false)
        {
            // Every test wraps the harness in await using, so each one gets a fresh app and server
            // and tears them down at the end.
            var app = await AppHarness.Start();
            if (premium)
            {
                // The e-mail is signed in on the server first so that GrantPaidSubscription below
                // has an account for that e-mail to attach to.
                await app.Server.SignIn("anna@example.com");
                // The expiry is one year from now, so the subscription is still current whenever
                // the app checks it during the test.
                app.Server.App.Services.GetRequiredService<Store>().GrantPaidSubscription("anna@example.com", 3, "Premium", DateTime.UtcNow.AddYears(1));
            }
            // Only the HTTP service is needed, to post the card as the signed-in account; the auth
            // result is discarded.
            var (http, _) = await app.SignedIn("anna@example.com");
            // The account gets one card before launch, so the app starts with existing card data
            // rather than an empty account.
            await http.CardPostAsync(new PostCardModel { Name = "Work", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });
            app.Launch();
            // Every test starts from here on the menu tab, and Row positions are counted within
            // this list.
            app.Run("menu more");
            return app;
        }

        /// <summary>The language header the app's HTTP client sends with every call.</summary>
        private static string AcceptLanguage() => ((HttpClient)typeof(HttpService).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(ServiceLocator.Current.GetInstance<IHttpService>())).DefaultRequestHeaders.AcceptLanguage.ToString();

        /// <summary>
        /// Builds the console command that taps the n-th item of the rvMenu list; for example,
        /// Row(Settings) gives "item rvMenu 7".
        /// </summary>
        private static string Row(int n) => $"item rvMenu {n}";

        [Fact]
        public async Task ChooseRussian_ScreensAndServerCallsUseIt_AndItSurvivesARestart()
        {
            await using var app = await OnMenu();

            // Ticking the Russian box must change both the visible strings and the Accept-Language
            // header of the HTTP client, so both are checked.
            app.Run(Row(Settings), "check languageRuCheckBox");
            Assert.Contains("#tvTitle TextView \"Меню\"", app.Run("back", "screen"));
            Assert.Equal("ru-RU", AcceptLanguage());

            // The relaunch shows the choice was kept across a restart: after reopening, the menu
            // labels are still Russian and the header is still "ru-RU".
            app.Launch();
            Assert.Contains("#contacts \"Контакты\"", app.Run("menu more", "screen"));
            Assert.Equal("ru-RU", AcceptLanguage());
            // Ticking the English box puts the language back; the Settings header must then read
            // in English.
            Assert.Contains("#header_tv TextView \"Settings\"", app.Run(Row(Settings), "check languageEnCheckBox", "screen"));
        }

        [Fact]
        public async Task About_ShowsTextAndVersion()
        {
            await using var app = await OnMenu();

            var screen = app.Run(Row(About), "screen");

            // The About row must open AboutActivity, and the screen must show the app's
            // description and a version line built from version 1.0.
            Assert.IsType<AboutActivity>(Device.CurrentActivity);
            Assert.Contains("Create digital business cards", screen);
            Assert.Contains("#appVersionTv TextView \"App version: 1.0\"", screen);
        }

        [Fact]
        public async Task Support_ComposesMailWithAccountAndDevice_OrSaysThereIsNoMailApp()
        {
            await using var app = await OnMenu();

            var mail = app.Run(Row(Support));
            Assert.Matches(@"\[email\] to=help@support\.example subject=\S.* body=.*anna@example\.com.*App version: 1\.0.*DeviceStandIn", mail);

            Device.Missing.Add("email");
            Assert.Contains("Sending e-mail is not supported on this device.", app.Run(Row(Support)));
        }

        [Fact]
        public async Task InviteFriend_SharesTheInviteWithTheUserId_AndThePremiumBannerAnswersAfterTheChooser()
        {
            await using var app = await OnMenu();
            // The server's account id is read so the test can check it appears as the ref
            // parameter of the shared invite link.
            var id = app.Server.App.Services.GetRequiredService<Store>().AccountByEmail("anna@example.com").Id;

            Assert.Contains($"[share] https://cardsapp.example/invite?ref={id}", app.Run(Row(Friend)));

            // The share chooser covered the menu and closed: the menu paused and resumed, never stopped.
            UiThread.Invoke(Host.PauseAndResume);
            // After the pause and resume, the premium banner on the menu must still respond and
            // open PremiumActivity.
            app.Run("click includeAdv");
            Assert.IsType<PremiumActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task RecycledRow_RunsOnlyTheItemItShowsNow()
        {
            await using var app = await OnMenu();
            // Records the printed count now, so only lines produced by the click below are
            // examined.
            var printed = Device.Printed.Count;

            UiThread.Invoke(() =>
            {
                // What the list does when a scrolled-away row comes back as another item.
                var list = Device.CurrentActivity.FindViewById<RecyclerView>(CardsAndroid.Resource.Id.rvMenu);
                // Creates a holder directly through the adapter, skipping normal scrolling, so the
                // test controls exactly which items get bound to it.
                var row = (MenuViewHolder)list.GetAdapter().OnCreateViewHolder(list, 0);
                // Binding Friend first and then Shop to the same holder mimics a recycled row. The
                // click must run Shop's action, a browser line, and never Friend's share.
                list.GetAdapter().OnBindViewHolder(row, Friend);
                list.GetAdapter().OnBindViewHolder(row, Shop);
                row.MenuRl.PerformClick();
            });

            // Only lines printed after the recorded count come from this click.
            var tapped = Device.Printed.Skip(printed).ToList();
            Assert.Contains("[browser] https://cardsapp.example/shop?utm_source=app_shop_menu", tapped);
            Assert.DoesNotContain(tapped, l => l.StartsWith("[share]"));
        }

        [Fact]
        public async Task WebLinks_OpenInTheBrowser_GetCardAsksAFreeUserForPremium()
        {
            await using var app = await OnMenu();

            // Each web row prints its own browser line with its own tracking query; the partners
            // row has no query.
            Assert.Contains("[browser] https://cardsapp.example/corporate?utm_source=app_menu", app.Run(Row(Corp)));
            Assert.Contains("[browser] https://cardsapp.example/shop?utm_source=app_shop_menu", app.Run(Row(Shop)));
            Assert.Contains("[browser] https://cardsapp.example/partners", app.Run(Row(Partner)));
            // For a free account the GetCard row does not open a page; it sends the user to
            // PremiumActivity.
            app.Run(Row(GetCard));
            Assert.IsType<PremiumActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task GetCard_OpensTheCardPageForAPremiumUser()
        {
            await using var app = await OnMenu(premium: true);

            // With the paid grant from OnMenu(premium: true), the same row opens the card page in
            // the browser instead.
            Assert.Contains("[browser] https://cardsapp.example/nfc-card-free", app.Run(Row(GetCard)));
        }

        [Fact]
        public async Task NoSignedInUser_LastRowOpensOnboarding_WhoseSupportLinkTakesTheTypedEmail()
        {
            await using var app = await OnMenu();
            // Removes the local signed-in user while the app is running. Visiting About and going
            // back redraws the menu, which then offers "Sign in" and makes the Enter row open
            // onboarding.
            new DatabaseMethods().CleanLoginAfterTable();

            Assert.Contains("\"Sign in\"", app.Run(Row(About), "back", "screen"));
            app.Run(Row(Enter));
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);

            // The support link on onboarding must use the e-mail typed into the form as the
            // account in the mail body.
            Assert.Matches(@"\[email\] to=help@support\.example .*body=.*bob@example\.com", app.Run("type emailForm bob@example.com", "click mailToSupport"));
        }
    }
}
