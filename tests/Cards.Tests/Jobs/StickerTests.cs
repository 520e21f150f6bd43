using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Cards.Tests.App;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>Binding a QR or NFC sticker to a card.</summary>
    [Collection("Device")]
    public class StickerTests
    {
        /// <summary>Anna signed in with one card, on the sticker screen; stickers st-1 and st-2 exist.</summary>
        private static async Task<(AppHarness app, int cardId)> OnStickerScreen()
        {
            // Writes the two sticker ids into the harness folder before the server starts, and
            // passes that file with --stickers so the server knows the stickers exist.
            var app = await AppHarness.Start(dir => File.WriteAllText(Path.Combine(dir, "stickers.json"), "[\"st-1\",\"st-2\"]"), "--stickers", "{dir}/stickers.json");
            var (http, _) = await app.SignedIn("anna@example.com");
            // The card is created through the API before Launch, so it is already part of the
            // app's first load.
            var card = await http.CardPostAsync(new PostCardModel { Name = "Work", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });
            app.Launch();
            app.Run("click bind_sticker_ll");
            return (app, card.Id);
        }

        /// <summary>
        /// Reads the link straight from the server's in-memory store. Single throws unless exactly
        /// one link has this id, so a missing or duplicated link fails the test here.
        /// </summary>
        private static Link Link(AppHarness app, string id) =>
            app.Server.App.Services.GetRequiredService<Store>().S.Links.Single(l => l.Id == id);

        /// <summary>
        /// Renders the text as a 300x300 QR PNG in the server folder. The fixed name means each
        /// call overwrites the previous image. The using declaration closes the file when the
        /// method returns, before the caller hands the path to the scan command.
        /// </summary>
        private static string QrPng(AppHarness app, string text)
        {
            var path = Path.Combine(app.Server.Dir, "qr.png");
            using var file = File.Create(path);
            new ZXing.Mobile.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300 } }
                .Write(text).Compress(Bitmap.CompressFormat.Png, 100, file);
            return path;
        }

        [Fact]
        public async Task ScanQrSticker_BindsItToTheCard()
        {
            var (app, cardId) = await OnStickerScreen();
            await using var _ = app;

            // The flash is switched on before any scan, so the torch check runs while the scanner
            // is still open.
            app.Run("click scanQrBn", "click btn_flash");
            Assert.True(Device.Torch);
            // The sticker URL is the server address followed by l/ and the sticker id. Any other
            // form is refused, as the foreign-QR test shows.
            var printed = app.Run("scan " + QrPng(app, app.Server.Url + "l/st-1"));

            Assert.Contains("[dialog]  / The QR code is linked to the card.", printed);
            // Both the card id and the owner account must be written, so the link counts as the
            // user's.
            Assert.Equal(cardId, Link(app, "st-1").CardId);
            Assert.Equal("anna@example.com", Link(app, "st-1").Owner);
        }

        [Fact]
        public async Task Flash_OnACameraListingFewerModes_TurnsTheTorchOnAndOff()
        {
            var (app, _) = await OnStickerScreen();
            await using var __ = app;
            // Set after the sticker screen is reached but before the scanner opens, so the scanner
            // reads this shorter mode list when it starts the camera.
            Device.FlashModes = new[] { "off", "torch" };

            app.Run("click scanQrBn", "click btn_flash");
            Assert.True(Device.Torch);
            app.Run("click btn_flash");
            Assert.False(Device.Torch);
        }

        [Fact]
        public async Task TouchNfcSticker_BindsItToTheCard()
        {
            var (app, cardId) = await OnStickerScreen();
            await using var _ = app;

            // The NFC tag carries the same URL form as the QR code. The success text expected
            // below is the same QR wording, and the app stays on the sticker screen.
            var printed = app.Run("click linkNfcBn", "nfc " + app.Server.Url + "l/st-2");

            Assert.IsType<CardsAndroid.Activities.LinkStickerActivity>(Device.CurrentActivity);
            Assert.Contains("The QR code is linked to the card.", printed);
            Assert.Equal(cardId, Link(app, "st-2").CardId);
        }

        [Fact]
        public async Task StickerOfAnotherAccountOrForeignQr_IsRefused()
        {
            var (app, _) = await OnStickerScreen();
            await using var __ = app;
            // A second account binds st-1 to its own card first, so the signed-in user's scan hits
            // a sticker that is already owned.
            var (bob, _) = await app.Server.SignIn("bob@example.com");
            var bobCard = await bob.CardPostAsync(new PostCardModel { Name = "Bob", Culture = "en-US", Person = new PersonModel { FirstName = "Bob" } });
            await bob.CardLinkPutAsync("bob-phone", bobCard.Id.ToString(), "st-1");

            Assert.Contains("This QR code already belongs to another user.", app.Run("click scanQrBn", "scan " + QrPng(app, app.Server.Url + "l/st-1")));
            // The refused scan must leave the existing link unchanged.
            Assert.Equal(bobCard.Id, Link(app, "st-1").CardId);
            // Dismisses the refusal dialog so the scanner can be opened again.
            app.Run("dialog positive");
            Assert.Contains("This QR code is not supported.", app.Run("click scanQrBn", "scan " + QrPng(app, "https://example.com/menu")));
        }

        [Fact]
        public async Task DeviceWithoutTorchOrNfc_ShowsNoticeAndKeepsScanning()
        {
            var (app, _) = await OnStickerScreen();
            await using var __ = app;
            // Both features are marked missing after launch. The flash button must then fail
            // quietly and leave the scanner open, while the NFC button shows a notice.
            Device.Missing.Add("torch");
            Device.Missing.Add("nfc");

            Assert.DoesNotContain("error", app.Run("click scanQrBn", "click btn_flash"));
            Assert.IsType<CardsAndroid.Activities.ScannerActivity>(Device.CurrentActivity);

            // Cancel leaves the scanner first, so the NFC button is pressed on the sticker screen.
            Assert.Contains("This device does not support NFC.", app.Run("click btn_cancel", "click linkNfcBn"));
        }
    }
}
