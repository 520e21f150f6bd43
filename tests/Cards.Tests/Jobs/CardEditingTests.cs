using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Graphics.Drawables;
using Android.Widget;
using Cards.Tests.App;
using CardsAndroid;
using CardsAndroid.Activities;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>Create a card, edit its personal data, photos, company, logo and address.</summary>
    [Collection("Device")]
    public class CardEditingTests
    {
        /// <summary>A signed-in account (paid or a corporation's if asked) with one card (and a company), the app started.</summary>
        private static async Task<(AppHarness h, HttpService http)> Start(string card, bool company = false, bool paid = false,
            bool corporate = false, string places = null)
        {
            var h = await AppHarness.Start();
            var (http, _) = await h.SignedIn("anna@example.com");
            // The subscription is granted in the server's Store directly, before the app is
            // launched; corporate passes the same grant with its corporation flag set.
            if (paid || corporate)
                h.Server.App.Services.GetRequiredService<Store>().GrantPaidSubscription("anna@example.com", 7, "Premium", DateTime.UtcNow.AddDays(30), corporate);
            // A null card leaves the account with no cards. With company, a company named Acme is
            // created first and its Id is put on the card's employment; otherwise CompanyID is
            // null.
            if (card != null)
                await http.CardPostAsync(new PostCardModel
                {
                    Name = card, Culture = "en-US", Person = new PersonModel { FirstName = "Anna", LastName = "Smirnova" },
                    Employment = new EmploymentModel { CompanyID = company ? (await http.CompanyCreateAsync(new CompanyCardModel { Name = "Acme" })).Id : null }
                });
            // The places file goes into the device folder before launch. A test that replaces it
            // later must call Device.LoadPlaces for the change to be read.
            if (places != null)
                File.WriteAllText(Path.Combine(h.DataDir, "places.json"), places);
            // Launching last means every server record and file already exists when the app first
            // loads.
            h.Launch();
            return (h, http);
        }

        private static string Picture(AppHarness h, string name, SKColor color)
        {
            // The picture is a single colour, so the centre pixel Shown reads has that colour
            // whatever part of the image ends up displayed; the returned path is what the
            // console's pick command takes.
            var path = Path.Combine(h.DataDir, name);
            using var bitmap = new SKBitmap(64, 64);
            bitmap.Erase(color);
            File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return path;
        }

        /// <summary>The middle pixel of the picture a view shows (JPEG may shift a channel by one or two).</summary>
        private static (int, int, int) Shown(int viewId)
        {
            // Each channel is divided by 8 so small JPEG shifts land in the same bucket: pure lime
            // (0, 255, 0) gives (0, 31, 0), and a shifted 253 still gives 31.
            var c = ((BitmapDrawable)Device.CurrentActivity.FindViewById<ImageView>(viewId).Drawable).Bitmap.Sk.GetPixel(32, 32);
            return (c.Red / 8, c.Green / 8, c.Blue / 8);
        }

        /// <summary>The user leaves the top screen for another one and comes back to it; returns the screen then.</summary>
        private static string LeftAndCameBack(AppHarness h)
        {
            // The about screen is started on the UI thread so it covers the current top screen;
            // the wait lets it open before back returns to the first one.
            UiThread.Invoke(() => Device.CurrentActivity.StartActivity(typeof(AboutActivity)));
            return h.Run("wait 100", "back", "screen");
        }

        /// <summary>The cards screen once its cards are downloaded ("Saving data…" gone).</summary>
        private static string Synced(AppHarness h)
        {
            var screen = h.Console.Screen();
            // Polls at most 20 times, 250 ms apart, about 5 seconds, while #loading_ll is on
            // screen; if it is still there, the last screen is returned anyway.
            for (var i = 0; i < 20 && screen.Contains("#loading_ll"); i++)
                screen = h.Run("wait 250", "screen");
            return screen;
        }

        [Fact]
        public async Task AccountWithoutCards_CreatesItsFirstFromMyCard()
        {
            var (h, http) = await Start(null);
            await using var _ = h;
            // With no card, the app opens MyCardActivity, and creating with an empty name is
            // refused by a toast.
            Assert.IsType<MyCardActivity>(Device.CurrentActivity);
            Assert.Contains("[toast] Enter a card name.", h.Run("click createCardBn", "click createBn"));
            h.Run("type cardNameEt Work", "click createBn");
            Assert.Contains("#header_tv TextView \"Work\"", Synced(h));
            // Single also proves the server holds exactly one card, the one just created.
            Assert.Equal("Work", (await http.CardListGetAsync()).Single().Name);
        }

        [Fact]
        public async Task CreateCard_CopyingAnExistingOne()
        {
            // Paid, because a free account already at one card gets the premium splash instead of
            // the create screen.
            var (h, http) = await Start("Work", paid: true);
            await using var _ = h;
            h.Run("click adder_rl", "type cardNameEt work");
            // The name check ignores case: "work" clashes with the existing "Work".
            Assert.Contains("[toast] A card with this name already exists.", h.Run("click createBn"));
            // Selecting item 0 of cardsRv picks the existing card as the one to copy, so the new
            // card takes over its person data.
            h.Run("type cardNameEt Second", "item cardsRv 0", "click createBn", "wait 500");

            var second = (await http.CardListGetAsync()).Single(c => c.Name == "Second");
            Assert.Equal(("Anna", "Smirnova"), (second.Person.FirstName, second.Person.LastName));
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
            // Two items in the carousel: the original card and its copy.
            Assert.Contains("qr_views_rv RecyclerView (2 items)", Synced(h));
        }

        [Fact]
        public async Task FreeAccountAtItsLimit_GetsPremiumSplash_OfflineIsRefused()
        {
            // A free account with one card is at its limit, so the adder opens the premium splash;
            // offline, the same tap only shows a toast.
            var (h, _) = await Start("Work");
            await using var __ = h;
            Assert.Contains("[activity] PremiumSplashActivity", h.Run("click adder_rl"));
            h.Run("back");
            // DisposeAsync sets IsConnected back to true, so later tests run online.
            Device.IsConnected = false;
            Assert.Contains("[toast] An internet connection is required.", h.Run("click adder_rl"));
            Assert.IsType<NavigationActivity>(Device.CurrentActivity);
        }

        [Fact]
        public async Task EditPersonalDataAndPhotos()
        {
            var (h, http) = await Start("Work");
            await using var _ = h;
            string red = Picture(h, "red.png", SKColors.Red), green = Picture(h, "green.png", SKColors.Lime);
            // The phone is typed too long first, so the first save below is refused.
            h.Run("click edit_card_ll", "click personalDataBn", "type nameEt Anya", "type mobilePhoneEt +7 (900) 111-22-33-44-55-66-77");
            // A cancelled camera opens no cropper.
            var cancelled = h.Run("item photosRv 0", "menu itemTakePhoto", "back");
            Assert.Contains("[camera] waiting", cancelled);
            Assert.DoesNotContain("[crop]", cancelled);
            // The over-long number is refused at save, before anything is sent.
            Assert.Contains("[toast] The mobile phone number is incorrect.", h.Run("click saveBn"));
            // Red and then green go in through photo slot 0, and slot 1 is deleted, leaving the
            // single gallery picture the asserts expect, with green shown as the avatar.
            h.Run("type mobilePhoneEt +7 (900) 111-22-33", "type emailEt anya@example.com", "type siteEt anya.example.com",
                "item photosRv 0", "menu itemUploadFromGallery", $"pick {red}", $"pick {red}",
                "item photosRv 0", "menu itemUploadFromGallery", $"pick {green}", $"pick {green}",
                "item photosRv 1", "menu itemDeletePersonalImage", "click saveBn", "click saveBn", "wait 500");

            var card = (await http.CardListGetAsync()).Single();
            // The saved phone keeps only the plus and digits: "+7 (900) 111-22-33" becomes
            // "+79001112233".
            Assert.Equal(("Anya", "+79001112233", "anya@example.com", "anya.example.com"),
                (card.Person.FirstName, card.Person.MobilePhone, card.Person.Email, card.Person.SiteUrl));
            Assert.Single(card.Gallery);
            Assert.Contains("#qr_fragment_name TextView \"Anya Smirnova\"", Synced(h));
            // (0, 31, 0) is pure green after Shown's division by 8, so the avatar is the green
            // picture.
            Assert.Equal((0, 31, 0), Shown(Resource.Id.qr_fragment_avatar));
        }

        [Fact]
        public async Task EditCompanyAndLogo()
        {
            var (h, http) = await Start("Work", company: true, paid: true);
            await using var _ = h;
            var blue = Picture(h, "blue.png", SKColors.Blue);
            // 3000 is refused as a founding year when saving.
            h.Run("click edit_card_ll", "click companyDataBn", "type companyNameEt Acme Ltd", "type foundationYearEt 3000");
            Assert.Contains("[toast] The year founded is incorrect.", h.Run("click saveBn"));
            var cancelled = h.Run("click logoIv", "menu takePhoto", "back");
            Assert.Contains("[camera] waiting", cancelled);
            Assert.DoesNotContain("[crop]", cancelled);
            h.Run("type foundationYearEt 1999", "type companyEmailEt info@acme.example", "click logoIv", "menu uploadFromGal",
                $"pick {blue}", $"pick {blue}", "click saveBn", "click saveBn", "wait 500");

            // Waits for the cards screen to reload before the card is read and the logo sampled.
            Synced(h);
            var company = (await http.CardListGetAsync()).Single().Company;
            Assert.Equal(("Acme Ltd", 1999, "info@acme.example"), (company.Name, company.FoundedYear, company.Email));
            Assert.NotNull(company.Logo);
            // Blue (0, 0, 255) gives (0, 0, 31) after the division by 8.
            Assert.Equal((0, 0, 31), Shown(Resource.Id.qr_fragment_logo));
        }

        [Fact]
        public async Task CorporateCompany_IsReadOnly()
        {
            var (h, http) = await Start("Work", company: true, corporate: true);
            await using var _ = h;
            h.Run("click edit_card_ll", "click companyDataBn");
            var screen = h.Console.Screen();
            // A corporation's company shows its fields disabled and no save button; typing is
            // refused and tapping the logo only shows a toast.
            Assert.Contains("#companyNameEt TextInputEditText \"Acme\" [disabled]", screen);
            Assert.DoesNotContain("#saveBn", screen);
            Assert.Contains("error: disabled", h.Run("type companyNameEt Other"));
            Assert.Contains("[toast] Company details are managed by your company", h.Run("click logoIv"));
            // After going back, saving the card must leave the company name unchanged on the
            // server.
            h.Run("back", "click saveBn", "wait 500");
            Assert.Equal("Acme", (await http.CardListGetAsync()).Single().Company.Name);
        }

        [Fact]
        public async Task AddressFromTheMap()
        {
            // Two places: the first, flagged "here", is the device's current position; the second
            // is another known place shown as a marker.
            var (h, http) = await Start("Work", places: "[" +
                "{\"country\":\"Russia\",\"region\":\"Moscow\",\"city\":\"Moscow\",\"street\":\"Arbat\",\"house\":\"10\",\"postalCode\":\"119002\",\"latitude\":55.7512,\"longitude\":37.5947,\"here\":true}," +
                "{\"country\":\"Russia\",\"region\":\"Moscow\",\"city\":\"Moscow\",\"street\":\"Tverskaya\",\"house\":\"7\",\"postalCode\":\"125009\",\"latitude\":55.7575,\"longitude\":37.613}]");
            await using var _ = h;
            h.Run("click edit_card_ll", "click personalDataBn", "click addressBn", "type cityEt Moscow");
            // Going back with an unsaved city asks first; the negative answer keeps the address
            // screen open for more typing.
            Assert.Contains("Go back without saving the changes?", h.Run("back"));
            h.Run("dialog negative", "type detailAddressEt Tverskaya 7");

            h.Run("click mapAddressBn");
            var map = h.Console.Screen();
            // The current position gets the pressed icon and the other place an unpressed marker.
            Assert.Contains("pressed_icon 55.7512,37.5947", map);
            Assert.Contains("unpressed_marker 55.7575,37.613", map);
            // A long press marks a new point; after it, the Tverskaya marker is no longer listed,
            // as the next check shows.
            h.Run("longpress mapFragment 55.7513 37.5948");
            // The map is left for another screen and come back to: its markers and the chosen point stay.
            Assert.Contains("markers: pressed_icon 55.7512,37.5947; unpressed_marker 55.7513,37.5948", LeftAndCameBack(h));
            h.Run("click applyAddress");
            Assert.Contains("Replace the address with the one of the marked point?", Device.OpenDialog?.Message);
            // After the negative answer, the detail field holds Arbat 10, and the saved location
            // pairs that address with the marked point's coordinates.
            Assert.Contains("#detailAddressEt EditText \"Arbat 10\"", h.Run("dialog negative"));
            h.Run("click confirmAdressBn");
            // The address line joins country, region, city, street with house, and postal code,
            // separated by commas.
            Assert.Contains("#addressTv TextView \"Russia, Moscow, Moscow, Arbat 10, 119002\"", h.Console.Screen());

            h.Run("click saveBn", "click saveBn", "wait 500");
            var location = (await http.CardListGetAsync()).Single().Person.Location;
            // Latitude and longitude come back from the server as strings.
            Assert.Equal(("Arbat 10", "55.7513", "37.5948"), (location.Address, location.Latitude, location.Longitude));
        }

        [Fact]
        public async Task AddressKeepsStreetAndEdits_MapWithoutAFixGivesNoCoordinates_LocatesOnReturnFromSettings()
        {
            var (h, _) = await Start("Work");
            await using var __ = h;
            // Confirming and then reopening the address must keep the typed street, and a further
            // edit must survive leaving the screen.
            h.Run("click edit_card_ll", "click personalDataBn", "click addressBn", "type cityEt Kazan", "type detailAddressEt Kazanskaya 5",
                "click confirmAdressBn", "click addressBn");
            Assert.Contains("#detailAddressEt EditText \"Kazanskaya 5\"", h.Console.Screen());
            h.Run("type detailAddressEt Kazanskaya 7");
            Assert.Contains("#detailAddressEt EditText \"Kazanskaya 7\"", LeftAndCameBack(h));

            // Without the location permission and without a marker, the map's confirm brings back no coordinates.
            Device.Denied.UnionWith(new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation });
            h.Run("click mapAddressBn", "click applyAddress", "dialog positive");
            // An empty coordinates field means the map brought back no coordinates.
            Assert.Contains("#coordsEt EditText \"\"", h.Console.Screen());

            // Location services off: "yes" opens their settings; switched on there, the map finds the position on return.
            Device.Denied.Clear();
            // Clearing Denied gives the permissions back, so the map reaches its location-services
            // check.
            Assert.Contains("[settings] android.settings.LOCATION_SOURCE_SETTINGS", h.Run("click mapAddressBn", "dialog negative"));
            File.WriteAllText(Path.Combine(h.DataDir, "places.json"), "[{\"country\":\"Russia\",\"city\":\"Kazan\",\"street\":\"Bauman\"," +
                "\"house\":\"1\",\"latitude\":55.79,\"longitude\":49.12,\"here\":true}]");
            // The new places file is read only after LoadPlaces; returning to the map then centres
            // it on the new position.
            Device.LoadPlaces();
            Assert.Contains("markers: pressed_icon 55.79,49.12", LeftAndCameBack(h));
        }

        [Fact]
        public async Task MapWithoutGeocoder_OrCentredBeforeItIsReady_DoesNotCrash()
        {
            var (h, _) = await Start("Work", places: "[{\"country\":\"Russia\",\"region\":\"Moscow\",\"city\":\"Moscow\",\"street\":\"Arbat\"," +
                "\"house\":\"10\",\"postalCode\":\"119002\",\"latitude\":55.7512,\"longitude\":37.5947,\"here\":true}]");
            await using var __ = h;
            Exception crashed = null;
            var crash = UiThread.Crash;
            // The handler is wrapped to keep the first exception while still passing each one on;
            // finally restores it, and the last assert fails the test if anything crashed.
            UiThread.Crash = e => { crashed ??= e; crash(e); };
            try
            {
                // Missing "geocoder" takes the geocoder away from the device; disposal clears
                // Missing.
                Device.Missing.Add("geocoder");
                h.Run("click edit_card_ll", "click personalDataBn", "click addressBn", "type detailAddressEt Tverskaya 7");
                // The centre button is tapped twice while the map is still on its way.
                UiThread.Invoke(() =>
                {
                    Device.CurrentActivity.FindViewById(Resource.Id.mapAddressBn).PerformClick();
                    // The taps are posted from the same UI-thread call that opens the map, so they
                    // queue right behind the opening rather than after the map settles.
                    for (var i = 0; i < 2; i++) Device.Post(() => Device.CurrentActivity.FindViewById(Resource.Id.centerPositionBn).PerformClick());
                });
                // The closing quote checks that the markers text ends at the current position, so
                // the early taps added no second marker.
                Assert.Contains("markers: pressed_icon 55.7512,37.5947\"", h.Run("wait 100", "screen"));
                h.Run("longpress mapFragment 55.7513 37.5948", "click applyAddress", "dialog negative");
                var screen = h.Console.Screen();
                Assert.Contains("#detailAddressEt EditText \"Tverskaya 7\"", screen);
                // Without a geocoder, the typed street stays and only the coordinates are filled,
                // written as N55.7513 E37.5948.
                Assert.Contains("#coordsEt EditText \"N55.7513 E37.5948\"", screen);
            }
            finally { UiThread.Crash = crash; }
            Assert.Null(crashed);
        }
    }
}
