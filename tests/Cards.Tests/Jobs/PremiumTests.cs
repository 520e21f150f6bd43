using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cards.Tests.App;
using CardsAndroid.Activities;
using CardsPCL.Database;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using SolroBex.Common.HTTP.Models;
using Xamarin.Essentials;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>
    /// Premium jobs (and the pending-purchase route at start) behind the purchase check: the
    /// billing stand-in refuses unless a test says otherwise; only a test grants a paid subscription.
    /// </summary>
    [Collection("Device")]
    public class PremiumTests : IAsyncLifetime
    {
        private const string Email = "anna@example.com";
        /// <summary>
        /// Created in InitializeAsync and disposed in DisposeAsync, so each test method has its own
        /// app and server.
        /// </summary>
        private AppHarness _app;

        public async Task InitializeAsync() => _app = await AppHarness.Start();

        public async Task DisposeAsync()
        {
            CrossInAppBilling.Store.Products.Clear();
            CrossInAppBilling.Store.Owned.Clear();
            CrossInAppBilling.Store.ApprovePurchases = false;
            await _app.DisposeAsync();
        }

        /// <summary>
        /// The server's in-memory Store, resolved from its service container each time it is used.
        /// </summary>
        private Store Server => _app.Server.App.Services.GetRequiredService<Store>();

        /// <summary>
        /// A fixed expiry keeps the "paid until" text asserted below the same on every run.
        /// </summary>
        private void GrantPaid() => Server.GrantPaidSubscription(Email, 3, "Premium", new DateTime(2031, 6, 30, 0, 0, 0, DateTimeKind.Utc));

        /// <summary>Signed in with a card (the Cards tab shows the premium banner).</summary>
        private async Task SignedInWithCard()
        {
            var (http, _) = await _app.SignedIn(Email);
            await http.CardPostAsync(new PostCardModel { Name = "Work card", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });
        }

        /// <summary>Signed in, started, and on the premium screen from the Cards banner.</summary>
        private async Task<string> OpenPremium()
        {
            await SignedInWithCard();
            _app.Launch();
            // "click adv_rl" taps the premium banner on the Cards tab, and the screen dump of the
            // premium screen is returned.
            return _app.Run("click adv_rl", "screen");
        }

        [Fact]
        public async Task SeeSubscription_FreeShowsBuyButton_PaidShowsPaidTillAndCancelLink()
        {
            var free = await OpenPremium();
            // A free account sees the buy button and the list of premium advantages.
            Assert.Contains("#premButton Button \"Try for free\"", free);
            Assert.Contains("#premiumAdvantageText TextView \"Up to 10 business cards\"", free);

            GrantPaid();
            // The screen is reopened after the grant so it reloads the subscription state from the
            // server.
            var paid = _app.Run("back", "click adv_rl", "screen");

            Assert.Contains("#subTimeInfo TextView \"Your subscription is paid until 06/30/2031\"", paid);
            Assert.Contains("cancel the subscription", paid);
            Assert.DoesNotContain("#premButton", paid);
        }

        [Fact]
        public async Task BuyPremium_StoreRefuses_ErrorPopUpAndServerToldNothingGranted()
        {
            // The directory may not exist yet, so it is created before the product list file is
            // written into it.
            Directory.CreateDirectory(_app.DataDir);
            File.WriteAllText(Path.Combine(_app.DataDir, "store-products.json"), "[{\"productId\":\"year_with_promo_auto_subscription\",\"localizedPrice\":\"$29.99\"}]");
            await OpenPremium();

            var printed = _app.Run("click premButton");

            Assert.Contains("#layoutIAPHead TextView \"The purchase did not go through\"", printed);
            Assert.DoesNotContain("[snackbar]", printed);
            // The server's outbox file must record a subscription notice mailed to the account,
            // while no paid period or subscribe request is stored.
            Assert.Contains($"[mail] to={Email} subject=Subscription notification", File.ReadAllText(Path.Combine(_app.Server.Dir, "outbox.txt")));
            Assert.Empty(Server.S.Accounts.Single().Paid);
            Assert.Empty(Server.S.SubscribeRequests);
        }

        [Fact]
        public async Task BuyPremium_NoticeCannotBeSentOrServerUnreachable_NoCrashAndTheBuyButtonComesBack()
        {
            await OpenPremium();
            // The store refuses, and the failure notice cannot go out: the account's e-mail is not stored yet.
            new DatabaseMethods().InsertAccountEmail(null);

            // A refusal with no stored e-mail must not crash the app, and the buy button must come
            // back.
            var printed = _app.Run("click premButton", "screen");
            Assert.DoesNotContain("[crash]", printed);
            Assert.Contains("#layoutIAPHead TextView \"The purchase did not go through\"", printed);
            Assert.Contains("#premButton Button \"Try for free\"", printed);

            // With the server stopped, the next attempt cannot reach it. layoutIAPButton closes
            // the earlier error pop-up first, and the screen must end with the buy button back and
            // no progress bar left behind.
            await _app.Server.App.StopAsync();
            printed = _app.Run("click layoutIAPButton", "click premButton", "screen");
            Assert.DoesNotContain("[crash]", printed);
            Assert.Contains("#premButton Button \"Try for free\"", printed);
            Assert.DoesNotContain("#progressBar", printed);
        }

        [Fact]
        public async Task BuyPremium_StoreApproves_ServerRecordsReceiptGrantsNothing()
        {
            CrossInAppBilling.Store.Products.Add(new InAppBillingProduct { ProductId = "year_with_promo_auto_subscription", LocalizedPrice = "$29.99" });
            CrossInAppBilling.Store.ApprovePurchases = true;
            await OpenPremium();

            var printed = _app.Run("click premButton", "screen");

            Assert.Contains("[toast] Syncing with the server. Please wait.", printed);
            var request = Assert.Single(Server.S.SubscribeRequests);
            Assert.Contains(CrossInAppBilling.Store.Owned.Single().PurchaseToken, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                System.Text.Json.JsonDocument.Parse(request.Body).RootElement.GetProperty("Receipt").GetString())));
            // The server only records the receipt; no paid period is granted, so the buy button
            // stays.
            Assert.Empty(Server.S.Accounts.Single().Paid);
            Assert.Contains("#premButton Button \"Try for free\"", printed);
        }

        [Fact]
        public async Task BuyPremium_NotSignedInOrOffline_LoginDialogOrNoConnection()
        {
            // With no signed-in user there is no Cards banner, so PremiumActivity is started
            // directly on the UI thread.
            _app.Launch();
            UiThread.Invoke(() => Device.CurrentActivity.StartActivity(typeof(PremiumActivity)));
            var dialog = _app.Run("click premButton");
            Assert.Contains("Sign in to buy a subscription.", dialog);
            // Accepting the sign-in dialog must lead to onboarding.
            _app.Run("dialog positive");
            Assert.IsType<OnBoardingActivity>(Device.CurrentActivity);

            await OpenPremium();
            // Once signed in and offline, the buy button must open NoConnectionActivity instead of
            // starting a purchase.
            Device.IsConnected = false;
            _app.Run("click premButton");
            Assert.IsType<NoConnectionActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task PendingPurchaseAtStart_WaitScreenResendsItThenCards()
        {
            await SignedInWithCard();
            // A pending purchase is stored under the key the app reads at start, before launch, so
            // start-up routes through the wait screen.
            await SecureStorage.SetAsync("subcriptionJSONSS", "{\"SubscriptionId\":3,\"Receipt\":\"eyJ9\"}");

            var console = _app.Launch();

            Assert.Contains("[activity] PremiumWaitActivity", console.StartOutput);
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            // The stored JSON must be sent to the server unchanged, as the body of exactly one
            // subscribe request.
            Assert.Equal("{\"SubscriptionId\":3,\"Receipt\":\"eyJ9\"}", Assert.Single(Server.S.SubscribeRequests).Body);
            // After resending, the key holds an empty string, and no paid period has been granted.
            Assert.Equal("", await SecureStorage.GetAsync("subcriptionJSONSS"));
            Assert.Empty(Server.S.Accounts.Single().Paid);

            var premium = _app.Run("click adv_rl", "screen");
            // While the request is unresolved, the premium screen shows a processing notice
            // instead of the buy button.
            Assert.Contains("#subTimeInfo TextView \"Your purchase is being processed\"", premium);
            Assert.DoesNotContain("#premButton", premium);
        }

        [Fact]
        public async Task CancelInstructions_PopUpYesOpensCancelScreenWithLinks()
        {
            await SignedInWithCard();
            GrantPaid();
            _app.Launch();
            var menu = _app.Run("menu more").Split('\n').ToList();
            // Finds the Premium row's index from the menu dump instead of a constant. It locates
            // the line containing "Premium", then searches backwards from it for the nearest line
            // starting with "[". For example, a "[4]" line just above the label gives the command
            // "item rvMenu 4".
            var row = menu.FindLastIndex(menu.FindIndex(l => l.Contains("\"Premium\"")), l => l.TrimStart().StartsWith("["));
            _app.Run("item rvMenu " + menu[row].Trim().Trim('[', ']'));

            var popUp = _app.Run("click subInfo");
            Assert.Contains("#cancel_relative_layout_tv TextView \"Cancel Premium? You will lose:\"", popUp);
            Assert.Contains("#premiumAdvantageText TextView \"Your extra cards\"", popUp);
            // Answering "no" closes the pop-up; opening it again shows it can reappear and still
            // offers "yes".
            _app.Run("click cancel_popup_no", "click subInfo");
            Assert.Contains("#cancel_popup_yes Button", _app.Console.Screen());

            _app.Run("click cancel_popup_yes");
            Assert.IsType<PremiumCancelActivity>(Device.CurrentActivity);
            // Five links are tapped; each label after an id picks a span within that view.
            var links = _app.Run("click premiumCancelSite", "click premiumCancelAppStore", "click premiumCancelGooglePlay open your store subscriptions",
                "click premiumCancelGooglePlay Step-by-step guide", "click premiumCancelSupport");
            // Four of the taps must open the browser and the support tap must compose an e-mail.
            Assert.Equal(4, links.Split('\n').Count(l => l.StartsWith("[browser] ")));
            Assert.Contains("[email] to=help@support.example", links);
        }
    }
}
