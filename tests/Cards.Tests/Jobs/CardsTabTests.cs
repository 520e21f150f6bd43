/*
 * Exercises the cards tab from the device console: browsing own cards with caching across
 * restarts, offline and server-down launches, the full-screen QR and its saved picture, sharing,
 * the shop link and the rate-me panel. WithCards seeds the server before launch. More than one
 * card brings a paid grant, and the first name becomes the primary card with the optional photo.
 * CardUrl derives the card's public link from the server's single stored link, which the share,
 * browser and QR checks compare against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cards.Tests.App;
using CardsAndroid.Activities;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SolroBex.Common.HTTP.Models;
using Xamarin.Essentials;
using Xunit;
using ZXing;

namespace Cards.Tests.Jobs
{
    /// <summary>The Cards tab's jobs run from the device console against the server.</summary>
    [Collection("Device")]
    public class CardsTabTests
    {
        private const string Email = "anna@example.com";

        /// <summary>
        /// A signed-in account holding the named cards (the first is the primary one, with the photo if given);
        /// more than one card needs a paid subscription.
        /// </summary>
        private static async Task<AppHarness> WithCards(params string[] names) => await WithCards(null, names);

        /// <summary>
        /// A null photo means no upload; no names gives an account without cards. Each person's
        /// first name is the card name plus Anna, such as WorkAnna.
        /// </summary>
        private static async Task<AppHarness> WithCards(byte[] photo, params string[] names)
        {
            var h = await AppHarness.Start();
            var (http, _) = await h.SignedIn(Email);
            var photoIds = photo == null ? null : new List<int> { (await http.AttachmentsUploadAsync(photo)).Id };
            // One card fits a free account; a second needs the year's Premium, granted before any
            // card is posted.
            if (names.Length > 1)
                h.Server.App.Services.GetRequiredService<Store>().GrantPaidSubscription(Email, 3, "Premium", DateTime.UtcNow.AddYears(1));
            foreach (var name in names)
                await http.CardPostAsync(new PostCardModel { Name = name, Culture = "en-US", IsPrimary = name == names[0],
                    Person = new PersonModel { FirstName = name + "Anna", LastName = "Ivanova", Attachments = name == names[0] ? photoIds : null } });
            return h;
        }

        [Fact]
        public async Task BrowseOwnCards_PrimaryFirst_Carousel_CachedAndFlipKeptAcrossRestart()
        {
            using var red = new SKBitmap(64, 64);
            red.Erase(SKColors.Red);
            // A red PNG becomes the photo of the primary Work card; Home gets none.
            await using var h = await WithCards(SKImage.FromBitmap(red).Encode(SKEncodedImageFormat.Png, 100).ToArray(), "Work", "Home");
            h.Launch();
            h.Run("wait 2500"); // "Saving data…" while the cards are cached

            Assert.Contains("#header_tv TextView \"Work\"", h.Console.Screen());
            Assert.Contains("#header_tv TextView \"Home\"", h.Run("item qr_views_rv 1", "wait 200"));
            // One cached QR file per card, so two cards give two files.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(h.DataDir, "files", "OfflineQrCache")).Length);
            // The primary card's photo is cached as 0.jpeg; a centre red value over 200 allows for
            // JPEG loss.
            using (var cachedPhoto = SKBitmap.Decode(Path.Combine(h.DataDir, "files", "OfflinePhotoCache", "0.jpeg")))
                Assert.True(cachedPhoto.GetPixel(cachedPhoto.Width / 2, cachedPhoto.Height / 2).Red > 200);
            // Tapping the second card's front edit button turns it to its back, and quit saves
            // that state for the next launch.
            h.Run("item qr_views_rv 1 qr_card_front_edit_button", "quit");

            h.Launch();
            var screen = h.Console.Screen();
            Assert.DoesNotContain("#loading_ll", screen); // 304: the cached cards, not a new download
            Assert.Contains("#header_tv TextView \"Work\"", screen);
            Assert.Contains("(2 items)", screen);
            // Split on "[1]": the text before it is the first card, still front up, and the text
            // after it is the second, still turned.
            Assert.Contains("#qr_card_front_edit_button", screen.Split("[1]")[0]);
            Assert.Contains("#qr_card_back_edit_button", screen.Split("[1]")[1]);
            // Premium hides the create-your-card link from the shared text.
            Assert.DoesNotContain("sharelink.example", h.Run("click share_card_ll"));
        }

        [Fact]
        public async Task BrowseOwnCards_ServerDown_KeepsTheCachedCardsAndSaysSo()
        {
            await using var h = await WithCards("Work");
            h.Launch();
            h.Run("wait 2500", "quit");
            // The first launch fills the cache; stopping the server leaves the second launch only
            // the cache.
            await h.Server.App.StopAsync();

            h.Launch();

            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            Assert.Contains("#header_tv TextView \"Work\"", h.Console.Screen());
            Assert.Contains("[snackbar] Something went wrong", string.Join("\n", Device.Printed));
            // The failed refresh leaves the cache alone: still one QR file for the one card.
            Assert.Single(Directory.GetFiles(Path.Combine(h.DataDir, "files", "OfflineQrCache")));
        }

        [Fact]
        public async Task BrowseOwnCards_OfflineRightAfterACardWasCreated_EachShownCardKeepsItsName()
        {
            await using var h = await WithCards("Work", "Home");
            h.Launch();
            h.Run("wait 2500", "quit");
            // What the creating screen leaves for a card the server has not sent yet.
            CardsListFragment.JustCreatedCardName = "Second";
            // ShowWeHaveNotDownloadedCard is static, so finally resets it to keep it out of later
            // tests.
            CardsListFragment.ShowWeHaveNotDownloadedCard = true;
            try
            {
                Device.IsConnected = false;
                h.Launch();
                // Offline, the second shown card must still read Home, not the pending name
                // Second.
                Assert.Contains("#header_tv TextView \"Home\"", h.Run("item qr_views_rv 1", "wait 200"));
            }
            finally
            {
                CardsListFragment.ShowWeHaveNotDownloadedCard = false;
            }
        }

        [Fact]
        public async Task BrowseOwnCards_BackOnTheCardsTab_SendsTheAppToTheBackground()
        {
            await using var h = await WithCards("Work");
            h.Launch();

            // Back on the cards tab sends the app to the background.
            Assert.Contains("[activity] (background)", h.Run("back"));
        }

        [Fact]
        public async Task BrowseOwnCards_WithoutCards_OpensMyCard()
        {
            // No names: signed in with no cards.
            await using var h = await WithCards();
            h.Launch();

            Assert.IsType<MyCardActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task BrowseOwnCards_OfflineWithoutCache_NoConnectionUntilBackOnline()
        {
            await using var h = await WithCards("Work");
            // Offline before the first launch there is no cache, so the app stops on
            // NoConnectionActivity until it is retried online.
            Device.IsConnected = false;
            h.Launch();
            Assert.IsType<NoConnectionActivity>(Device.CurrentActivity);

            Device.IsConnected = true;
            h.Run("click tryOnceMoreBn");

            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            Assert.Contains("#header_tv TextView \"Work\"", h.Console.Screen());
        }

        [Fact]
        public async Task ShowQrFullScreen_SaveWritesJpegOfTheCardUrl()
        {
            await using var h = await WithCards("Work");
            h.Launch();

            Assert.Contains("#save_qr_bn Button", h.Run("click show_qr_ll"));
            // Substring(16) drops the 16-character "[gallery] saved " prefix, leaving the file
            // path.
            var saved = h.Run("click save_qr_bn").Split('\n').Single(l => l.StartsWith("[gallery] saved ")).Substring(16);

            Assert.StartsWith(Path.Combine(h.DataDir, "DCIM"), saved);
            using var bitmap = SKBitmap.Decode(saved);
            var pixels = bitmap.Copy(SKColorType.Rgba8888).Bytes;
            // The JPEG is decoded to RGBA bytes and read back with ZXing; its text must be the
            // card's public URL.
            var qr = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
            Assert.Equal(CardUrl(h), qr?.Text);

            // API level 28 has no relative-path column: the picture is written to the DCIM folder itself.
            File.Delete(saved);
            h.Run("quit");
            h.Launch();
            // SdkInt is lowered after launch and before the save; the harness restores it on
            // disposal.
            Device.SdkInt = Android.OS.BuildVersionCodes.P;
            Assert.Contains("[gallery] saved " + saved, h.Run("click show_qr_ll", "click save_qr_bn"));
            Assert.True(new FileInfo(saved).Length > 0);
        }

        [Fact]
        public async Task ShareOwnCard_AndOpenItsPage()
        {
            await using var h = await WithCards("Work");
            h.Launch();

            var shared = h.Run("click share_card_ll");
            // The person's name as seeded: first name WorkAnna, last name Ivanova.
            Assert.Contains("[share] WorkAnna Ivanova", shared);
            Assert.Contains(CardUrl(h), shared);
            // A free account's share text carries the create-your-card link, unlike Premium in the
            // first test.
            Assert.Contains("https://sharelink.example/app", shared);
            Assert.Contains("[browser] " + CardUrl(h), h.Run("click show_card_ll"));
        }

        [Fact]
        public async Task Shop_OpensTheShopPage()
        {
            await using var h = await WithCards("Work");
            h.Launch();

            Assert.Contains("[browser] https://cards-shop.example/shop?utm_source=app_shop_card", h.Run("click shop_ll"));
        }

        [Fact]
        public async Task RateTheApp_AfterFifthLaunch_DislikeSendsTheForm_CloseHidesForGood()
        {
            await using var h = await WithCards("Work");
            // The rate-me form is pointed at the replacement server, whose received forms end up
            // in forms.txt in its folder; finally clears it.
            Environment.SetEnvironmentVariable("GoogleForms__RateMeFormUrl", h.Server.Url + "forms/d/rate-me/formResponse");
            try
            {
                // At a count of 3, the next launch shows no panel and the one after shows it; the
                // other rate test starts at 4 and sees it at once.
                Preferences.Set("CountOfLaunches", 3);
                h.Launch();
                Assert.DoesNotContain("#rate_me_rl", h.Console.Screen());
                h.Run("quit");
                h.Launch();
                Assert.Contains("#rate_me_header_tv TextView \"Do you like the app?\"", h.Console.Screen());

                // Send is not clickable while the text is empty, so no form is written.
                Assert.Contains("error: not clickable", h.Run("click rate_me_dislike_bn", "click rate_me_dislike_send_bn"));
                Assert.False(File.Exists(Path.Combine(h.Server.Dir, "forms.txt")));
                h.Run("type dislike_text Too few colours", "click rate_me_dislike_send_bn");
                var form = File.ReadAllText(Path.Combine(h.Server.Dir, "forms.txt"));
                Assert.Contains("\"form\":\"rate-me\"", form);
                // The entries are last and first name, the account e-mail, then the typed text.
                Assert.Contains("\"entry.1452197887\":\"Ivanova WorkAnna\",\"entry.100329303\":\"" + Email + "\",\"entry.1364581299\":\"Too few colours", form);

                h.Run("click close_rate_rl", "quit");
                h.Launch();
                // After close, the panel stays hidden on the next launch.
                Assert.DoesNotContain("#rate_me_rl", h.Console.Screen());
            }
            finally
            {
                Environment.SetEnvironmentVariable("GoogleForms__RateMeFormUrl", null);
            }
        }

        [Fact]
        public async Task RateTheApp_Like_OpensTheStore()
        {
            await using var h = await WithCards("Work");
            Preferences.Set("CountOfLaunches", 4);
            h.Launch();

            // Like opens the store through a market: link and hides the panel.
            Assert.Contains("[view] market://details?id=", h.Run("click rate_me_like_bn"));
            Assert.DoesNotContain("#rate_me_rl", h.Console.Screen());
        }

        /// <summary>
        /// Single throws unless the store holds exactly one link, the one card's.
        /// </summary>
        private static string CardUrl(AppHarness h) =>
            h.Server.Url + "l/" + h.Server.App.Services.GetRequiredService<Store>().S.Links.Single().Id;
    }
}
