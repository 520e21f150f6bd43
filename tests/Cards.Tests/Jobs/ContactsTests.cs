/*
 * Checks the analytics tab and the contacts tab against the replacement server. OnContacts starts
 * a server whose setup writes a contacts file of the requested size and a photo into its folder
 * and names that file in the --contacts argument. It then signs the user in with one card,
 * optionally grants Premium, launches the app and opens the contacts tab, returning what that
 * printed. Tests drive the list, search, details sheet, editing and deleting with console commands
 * and compare with the server's contact list and Device.Printed. T fetches the app's translated
 * strings, so the checks follow the current language.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Cards.Tests.App;
using Cards.Tests.Server;
using CardsAndroid.Activities;
using CardsPCL.Localization;
using CardsServer;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Jobs
{
    /// <summary>The analytics tab and the contacts tab against the replacement server.</summary>
    [Collection("Device")]
    public class ContactsTests
    {
        private const string Email = "anna@example.com";
        /// <summary>
        /// Six names, cycled for longer lists; from index 6 on, the index is added to the first
        /// name, so the seventh contact is Ivan6 and all twelve stay distinct.
        /// </summary>
        private static readonly string[] Names = { "Ivan Petrov Acme", "Olga Smirnova Globex", "Pavel Orlov Initech", "Nina Kuznetsova Acme", "Boris Volkov Umbrella", "Anna Sokolova Hooli" };

        /// <summary>A server seeded with the first <paramref name="count"/> of 12 contacts, the user signed in, the app on the contacts tab.</summary>
        private static async Task<(AppHarness app, HttpService http, string tab)> OnContacts(int count, bool premium = false)
        {
            var app = await AppHarness.Start(dir =>
            {
                // The first contact's photo is the app's default user icon, copied from the
                // CardsAndroid project relative to the test output folder.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "CardsAndroid", "Resources", "drawable", "defaultUserPhotoIc.png"), Path.Combine(dir, "ivan.png"));
                File.WriteAllText(Path.Combine(dir, "contacts.json"), "[" + string.Join(",", Enumerable.Range(0, count).Select(i =>
                {
                    var n = Names[i % Names.Length].Split(' ');
                    // Each contact gets the e-mail c{i}@example.com and a phone ending in its
                    // two-digit index (i = 3 gives -03); only contact 0 has a description and a
                    // photo.
                    return $"{{\"owner\":\"{Email}\",\"firstName\":\"{n[0]}{(i < 6 ? "" : i)}\",\"lastName\":\"{n[1]}\",\"companyName\":\"{n[2]}\",\"position\":\"Manager\"," +
                           $"\"email\":\"c{i}@example.com\",\"mobilePhone\":\"+7 900 000-00-{i:00}\",\"description\":\"{(i == 0 ? "Met at the expo" : "")}\"{(i == 0 ? ",\"photo\":\"ivan.png\"" : "")}}}";
                })) + "]");
            }, "--contacts", "{dir}/contacts.json");
            var http = await SignedInWithCard(app);
            if (premium)
                app.Server.App.Services.GetRequiredService<Store>().GrantPaidSubscription(Email, 3, "Premium", DateTime.UtcNow.AddYears(1));
            app.Launch();
            // The returned tab text is what the menu command printed.
            return (app, http, app.Run("menu contacts"));
        }

        private static async Task<HttpService> SignedInWithCard(AppHarness app)
        {
            var (http, _) = await app.SignedIn(Email);
            await http.CardPostAsync(new PostCardModel { Name = "Work card", Culture = "en-US", Person = new PersonModel { FirstName = "Anna" } });
            return http;
        }

        private static string T(string key) => TranslationHelper.GetString(key);

        [Fact]
        public async Task Analytics_LoadsTheAccountsReport_OfflineAsksForConnection()
        {
            await using var app = await AppHarness.Start();
            await SignedInWithCard(app);
            app.Launch();

            // The WebView's URL is taken from the screen and fetched directly, so the report's
            // content can be checked.
            var url = System.Text.RegularExpressions.Regex.Match(app.Run("menu analytics"), "#bi_analytics_webView WebView \"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith(app.Server.Url + "reports/2?", url);
            Assert.Contains($"Statistics: {Email}", await CardsServerHost.Browser.GetStringAsync(url));

            Device.IsConnected = false;
            app.Run("menu more", "menu analytics");
            // Offline, reopening analytics shows the connection-required snackbar instead of the
            // report.
            Assert.Contains("[snackbar] " + T("connectionRequired"), Device.Printed);
        }

        [Fact]
        public async Task Browse_FreeAccountSeesTenRowsBlurredAfterTheFourthAndNoSearch()
        {
            var (app, _, tab) = await OnContacts(12);
            await using var _app = app;

            Assert.Contains($"#main_personal_contact_tv TextView \"{string.Format(T("self_contact_main"), 12)}\"", tab);
            // A free account gets only 10 rows, though 12 exist.
            Assert.Contains("RecyclerView (10 items)", tab);
            Assert.Contains("#contactFullNameTv TextView \"Petrov Ivan\"", tab);
            Assert.Contains("#contactInfoCompanyTv TextView \"Acme, Manager\"", tab);
            Assert.Contains("#contactCommentTv TextView \"Met at the expo\"", tab);
            // Smirnova Olga, contact 1, has no photo, so her row shows the initials SO.
            Assert.Contains("#contactImageTv TextView \"SO\"", tab);
            // Row [4]'s text, up to row [5], must hold the advert block, and row [5] is disabled.
            Assert.Matches("\\[4\\](?:(?!\\[5\\]).)*#includeAdv", tab.Replace("\n", " "));
            Assert.Matches("\\[5\\]\\s+#contactLl LinearLayout \\[disabled\\]", tab);
            Assert.DoesNotContain("#et_search", tab);

            // The personal tab shows the list again, without the empty-state row.
            Assert.DoesNotContain("#row_empty_contact", tab);
            Assert.DoesNotContain("#row_empty_contact", app.Run("click rl_personal", "screen"));
        }

        [Fact]
        public async Task Browse_EmptyList_ShowsContactIsNull()
        {
            var (app, _, tab) = await OnContacts(0);
            await using var _app = app;

            Assert.Contains($"#empty_title TextView \"{T("contactIsNull")}\"", tab);
            // An empty list shows no recycler view at all.
            Assert.DoesNotContain("#contact_recycle_view", app.Console.Screen());
        }

        [Fact]
        public async Task Browse_LeftWhileLoading_ATapFiresOnce()
        {
            var (app, _, _) = await OnContacts(2);
            await using var _app = app;

            // Back from a contact's details the list reloads; a row is tapped before that is done, and back again.
            app.Run("item contact_recycle_view 0");
            // The row view is taken from the list before leaving it, so the posted click goes to a
            // row of the list that is about to reload.
            var row = Host.Activities.OfType<NavigationActivity>().Single().FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(CardsAndroid.Resource.Id.contact_recycle_view).GetChildAt(0);
            UiThread.Invoke(() =>
            {
                // Back and the posted click run in one UI-thread step, so the tap lands before the
                // reload ends; Settle then drains the queue.
                Device.CurrentActivity.OnBackPressed();
                Device.Post(() => row.FindViewById(CardsAndroid.Resource.Id.contactLl).PerformClick());
            });
            UiThread.Settle();
            app.Run("back", "click rl_corp");

            // Exactly one browser line: the corporate tab's button opens the browser once.
            Assert.Single(app.Run("click btn_test").Split('\n'), l => l.StartsWith("[browser] "));
        }

        [Fact]
        public async Task Search_Premium_FiltersByNameOrCompany_AndClearRestores()
        {
            var (app, http, tab) = await OnContacts(12, premium: true);
            await using var _app = app;
            Assert.Contains("RecyclerView (12 items)", tab);

            app.Run("type et_search acme");
            // Search matches name or company ignoring case: "acme" hits contacts 0, 3, 6 and 9,
            // and "smirn" hits 1 and 7.
            Assert.Contains("RecyclerView (4 items)", app.Console.Screen());
            app.Run("type et_search smirn");
            Assert.Contains("RecyclerView (2 items)", app.Console.Screen());
            app.Run("type et_search nobody");
            Assert.Contains($"#empty_main TextView \"{T("сantFindContact")}\"", app.Console.Screen());
            app.Run("click cancel_icon");
            Assert.Contains("RecyclerView (12 items)", app.Console.Screen());

            // Back on the list, a search shows the contacts as they are now: one deleted meanwhile is gone.
            app.Run("type et_search acme");
            // Ivan, contact 0, is deleted on the server while the acme results are shown; opening
            // and leaving a contact refreshes the search to 3.
            await http.DeleteContactAsync(new[] { (await http.TryGetAccountsContactList()).First(c => c.FirstName == "Ivan").ContactID });
            var screen = app.Run("item contact_recycle_view 1", "back", "screen");
            Assert.Contains("RecyclerView (3 items)", screen);
            Assert.DoesNotContain("\"Petrov Ivan\"", screen);
        }

        [Fact]
        public async Task Details_OpenTheTappedContact()
        {
            var (app, _, _) = await OnContacts(2);
            await using var _app = app;

            // Row 1 is Olga Smirnova; the details put the last name first.
            app.Run("item contact_recycle_view 1");

            Assert.IsType<PersonalContactActivity>(Device.CurrentActivity);
            var screen = app.Console.Screen();
            Assert.Contains("#contactNameTv TextView \"Smirnova Olga\"", screen);
            Assert.Contains("#contactEmailTv TextView \"c1@example.com\"", screen);
            Assert.Contains("#callBn Button", screen);
        }

        [Fact]
        public async Task Sheet_SharesTheVcf_SavesAfterPermission_Dials()
        {
            var (app, _, _) = await OnContacts(1);
            await using var _app = app;

            // infoBn opens the contact's sheet; sharing writes a vCard under the device folder and
            // prints its path.
            app.Run("item contact_recycle_view 0 infoBn", "click share_rl");
            var share = Device.Printed.Last(l => l.StartsWith("[share] "));
            Assert.StartsWith("[share] Ivan Petrov | Acme, Manager | c0@example.com, +7 900 000-00-00", share);
            // The path is cut from the share line where the device folder starts; the vCard N
            // field holds the last name and then the first.
            Assert.Contains("N:Petrov;Ivan;;;", File.ReadAllText(share[share.IndexOf(app.DataDir, StringComparison.Ordinal)..]));

            // The permissions are asked for on save, and the printed line shows them granted.
            Device.Ungranted.UnionWith(new[] { Manifest.Permission.WriteContacts, Manifest.Permission.ReadContacts });
            app.Run("item contact_recycle_view 0 infoBn", "click save_rl");
            Assert.Contains("[permission] android.permission.WRITE_CONTACTS, android.permission.READ_CONTACTS granted", Device.Printed);
            // The insert carries name, company and position, phone, e-mail, and data15, Android's
            // photo column, in that order.
            Assert.Matches("^\\[contacts\\] insert name=Petrov Ivan .*data1=Acme data4=Manager.*data1=\\+7 900 000-00-00.*data1=c0@example.com.*data15=", Device.Printed.Last());

            app.Run("item contact_recycle_view 0 infoBn", "click call_rl");
            // The plus is URL-encoded as %2B in the tel: URI.
            Assert.Equal("[dial] tel:%2B7 900 000-00-00", Device.Printed.Last());
        }

        [Fact]
        public async Task Edit_SavesFieldsAndPhoto_ServerAndListShowIt_RemovedPhotoIsGone()
        {
            var (app, http, _) = await OnContacts(2);
            await using var _app = app;
            // The photo file the server setup copied into its folder.
            var photo = Path.Combine(app.Server.Dir, "ivan.png");

            app.Run("item contact_recycle_view 1 infoBn", "click comment_rl", "type companyEtv Globex Ltd", "type commentEtv Call in June",
                "click AvatarImageEt", "menu uploadFromGal", "pick " + photo, "pick " + photo, "click UpdateContactDataBn");

            // Re-reads Olga from the server each time, so each assert sees the current state.
            async Task<AccountContact> Olga() => (await http.TryGetAccountsContactList()).Single(c => c.FirstName == "Olga");
            var olga = await Olga();
            Assert.Equal(("Globex Ltd", "Call in June"), (olga.CompanyName, olga.Description));
            Assert.NotNull(olga.Image);
            var screen = app.Console.Screen();
            Assert.Contains("#contactInfoCompanyTv TextView \"Globex Ltd, Manager\"", screen);
            Assert.Contains("#contactCommentTv TextView \"Call in June\"", screen);

            // An edit that leaves the photo alone keeps it; removing it leaves initials and the default picture.
            Assert.DoesNotContain("#contactImageTv TextView \"SO\"", app.Run("item contact_recycle_view 1 infoBn", "click comment_rl", "type commentEtv Call in July", "click UpdateContactDataBn", "screen"));
            Assert.NotNull((await Olga()).Image);
            app.Run("item contact_recycle_view 1 infoBn", "click comment_rl", "click AvatarImageEt", "menu removePhoto", "click UpdateContactDataBn");
            Assert.Null((await Olga()).Image);
            Assert.Contains("#contactImageTv TextView \"SO\"", app.Run("screen", "item contact_recycle_view 1"));
            // After removal, the details screen shows the default user icon.
            Assert.Equal(CardsAndroid.Resource.Drawable.defaultUserPhotoIc, Device.CurrentActivity.FindViewById<Android.Widget.ImageView>(CardsAndroid.Resource.Id.contactPhotoIv).ImageResource);
        }

        [Fact]
        public async Task Edit_CheckedMistakes_KeepTheContact()
        {
            var (app, http, _) = await OnContacts(1);
            await using var _app = app;
            app.Run("item contact_recycle_view 0 infoBn", "click comment_rl");

            // A blank name is refused.
            Assert.Contains("[snackbar] " + T("enterName"), app.Run("type nameEtv  ", "click UpdateContactDataBn"));
            // Clearing both e-mail and phone is refused: at least one of them is needed.
            Assert.Contains("[snackbar] " + T("enterEmailOrNumber"), app.Run("type nameEtv Ivan", "type emailEtv ", "type numberEtv ", "click UpdateContactDataBn"));
            Assert.Contains("[snackbar] " + T("emailIncorrect"), app.Run("type emailEtv bad@", "click UpdateContactDataBn"));
            // 513 characters exceed the comment limit, and the message names 512.
            Assert.Contains("512", app.Run("type emailEtv c0@example.com", "type commentEtv " + new string('x', 513), "click UpdateContactDataBn"));
            // A two-digit number is refused as a phone.
            Assert.Contains("[snackbar] " + T("mobilePhoneIncorrect"), app.Run("type commentEtv Met", "type numberEtv 12", "click UpdateContactDataBn"));

            // Going back with unsaved edits asks first.
            app.Run("click backBn");
            Assert.Equal(T("goBackWithoutSavingData"), Device.OpenDialog?.Message);
            Assert.IsType<EditPersonalContactDataActivity>(Device.CurrentActivity);
            Assert.Equal("c0@example.com", (await http.TryGetAccountsContactList()).Single().Email);
        }

        [Fact]
        public async Task Delete_RemovesFromServerAndList_AlreadyGoneStaysSilent()
        {
            var (app, http, _) = await OnContacts(3);
            await using var _app = app;

            // Deletes Olga, row 1, from her sheet.
            app.Run("item contact_recycle_view 1 infoBn", "click delete_rl", "click btn_delete_contact");
            Assert.DoesNotContain((await http.TryGetAccountsContactList()), c => c.FirstName == "Olga");
            Assert.Contains("RecyclerView (2 items)", app.Console.Screen());

            app.Run("item contact_recycle_view 0 infoBn", "click delete_rl");
            await http.DeleteContactAsync(new[] { (await http.TryGetAccountsContactList()).First().ContactID });
            var printed = Device.Printed.Count;
            app.Run("click btn_delete_contact");
            // The contact is already gone on the server when the delete is confirmed, so nothing
            // new is printed.
            Assert.Equal(printed, Device.Printed.Count);

            // A delete that fails says so, though the sheet it was started from is gone.
            app.Run("item contact_recycle_view 0 infoBn", "click delete_rl");
            // A stopped server makes this delete fail.
            await app.Server.App.StopAsync();
            Assert.Contains("[toast] " + T("smthngWentWrong"), app.Run("click btn_delete_contact"));
        }
    }
}
