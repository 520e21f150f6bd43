/*
 * Drives HttpService against an in-process card server, with a fresh server and temporary folder
 * for each test, disposed by await using. Sign-in runs a verification request, then fetches the
 * confirmation link from the outbox with a plain client, polls the action and authorizes. Later
 * calls that pass no token reuse the instance that authorized. The tests cover address
 * normalisation, the free card quota, ETag caching, seeded contacts with vCard export, and how
 * error responses reach the caller as HttpServiceStatusCodeException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CardsPCL.Constants;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.HTTPServices;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Server
{
    /// <summary>HttpService's calls, in the order the app makes them, against the card server.</summary>
    public class HttpServiceServerTests
    {
        /// <summary>
        /// The card test checks that exactly these bytes are served back from the card's gallery
        /// URL.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

        [Fact]
        public async Task SignIn_MailLinkConfirmsAndTheAccessTokenOutlivesARestart()
        {
            await using var server = await CardsServerHost.Start();
            var http = server.NewClient();
            // The server stores the address in lowercase without the space, so the mail link is
            // looked up under that form. The later exists check also matches despite different
            // spacing and case.
            Assert.False(await http.AccountExistsAsync("Anna Test@Example.com"));

            var action = await http.AccountActionsVerificationAsync("Anna Test@Example.com", Guid.NewGuid().ToString(),
                new AccountVerificationRequestModel { ClientName = "Anna" });
            // With the trailing false the call comes back while the action is still pending, so
            // Processed is null. The call without it comes back confirmed.
            var pending = await http.AccountActionsGetAsync(action.ActionJwt, null, CancellationToken.None, false);
            Assert.Null(pending.Processed);

            (await CardsServerHost.Browser.GetAsync(server.MailLink("annatest@example.com"))).EnsureSuccessStatusCode();
            var done = await http.AccountActionsGetAsync(action.ActionJwt, null, CancellationToken.None);
            var auth = await http.AccountAuthorizeAsync(done.AccountClientJwt, null);
            Assert.Equal("annatest@example.com", auth.Email);
            // A new account gets exactly one subscription, id 1, allowing one card. The card test
            // sees this drop from 1 to 0.
            var free = Assert.Single(auth.Subscriptions);
            Assert.Equal(1, free.Id);
            Assert.Equal(1, free.Limitations.CardsRemaining);
            // Accepting the terms takes the access token plus the confirmed action's Processed
            // value. The empty success answer is reported as the string "NoContent".
            Assert.Equal("NoContent", await http.ApplyUserTerms(auth.AccessJwt, done.Processed, null));
            Assert.True(await http.AccountExistsAsync(" AnnaTest@example.com"));

            // A later start authorizes with the stored access token and must get the same one back.
            await server.Restart();
            // A fresh client after the restart must get the same token back, so the token is kept
            // in the state file and not only in memory.
            var again = await server.NewClient().AccountAuthorizeAsync(auth.AccessJwt, null);
            Assert.Equal(auth.AccessJwt, again.AccessJwt);
        }

        [Fact]
        public async Task FirstCard_ListsWithETagThen304_AndTheReportCountsIt()
        {
            await using var server = await CardsServerHost.Start();
            var (http, auth) = await server.SignIn("owner@example.com");

            // The photo and the company are created first, because the card refers to them by
            // their ids.
            var photo = await http.AttachmentsUploadAsync(Png);
            var company = await http.CompanyCreateAsync(new CompanyCardModel { Name = "Acme" });
            await http.CardPostAsync(new PostCardModel
            {
                Name = "freeCard", Culture = "ru-RU",
                Person = new PersonModel { FirstName = "Anna", Attachments = new List<int> { photo.Id } },
                Employment = new EmploymentModel { Position = "CEO", CompanyID = company.Id }
            });

            // A null ETag asks for the full body. The response ETag is kept in ETagNew, and
            // sending it back yields the string "304" instead of a body.
            var body = await http.CardsList2GetEtag(auth.AccessJwt, null, null);
            var card = Assert.Single(JsonConvert.DeserializeObject<List<CardListModel>>(body));
            Assert.Equal(("freeCard", true, "Acme", "CEO"), (card.Name, card.IsPrimary, card.Company.Name, card.Employment.Position));
            Assert.Equal(Png, await CardsServerHost.Browser.GetByteArrayAsync(card.Gallery.Single().Url));
            Assert.NotNull(http.ETagNew);
            Assert.Equal("304", await http.CardsList2GetEtag(auth.AccessJwt, null, http.ETagNew));
            // The single free card has been used, so CardsRemaining goes from 1 to 0.
            Assert.Equal(0, (await http.AccountAuthorizeAsync(auth.AccessJwt, null)).Subscriptions[0].Limitations.CardsRemaining);

            var token = await http.TryGetAccountTokens();
            var report = await http.TryGetPowerBiReports();
            // The report page URL is the report service URL followed by the application id and
            // action-token parts, and then the account token.
            var page = await CardsServerHost.Browser.GetStringAsync(
                report.ReportServiceUrl + UrlSubstrings.ApplicationID + UrlSubstrings.ActionToken + token.Token);
            Assert.Contains("<td id=\"cards\">1</td>", page);
        }

        [Fact]
        public async Task Contacts_SeededContactIsUpdatedSharedAsVCardAndDeleted()
        {
            // Both contacts belong to the signed-in owner. The second has no e-mail or company,
            // and it is the one left after the delete.
            var seed = new[]
            {
                new { owner = "me@example.com", firstName = "Ivan", lastName = "Petrov", email = "ivan@example.com", companyName = "Acme, Ltd" },
                new { owner = "me@example.com", firstName = "Olga", lastName = "Sidorova", email = (string)null, companyName = (string)null }
            };
            // Setup writes the seed file before the server starts, and "{dir}" in the argument is
            // replaced with the temporary folder.
            await using var server = await CardsServerHost.Start(
                dir => File.WriteAllText(Path.Combine(dir, "contacts.json"), JsonConvert.SerializeObject(seed)),
                "--contacts", "{dir}/contacts.json");
            var (http, _) = await server.SignIn("me@example.com");

            var ivan = (await http.TryGetAccountsContactList()).Single(c => c.FirstName == "Ivan");
            Assert.True(await http.UpdateContactAsync(new PostContactModel
            {
                ContactID = ivan.ContactID, FirstName = "Ivan I.", LastName = "Petrov", CompanyName = "Acme, Ltd"
            }));
            var vcf = Encoding.UTF8.GetString(await http.GetContactVcf(ivan.ContactID));
            // vCard lines end in CRLF, and the comma inside the organisation name is escaped with
            // a backslash.
            Assert.Contains("FN:Ivan I. Petrov\r\n", vcf);
            Assert.Contains("ORG:Acme\\, Ltd\r\n", vcf);

            Assert.True(await http.DeleteContactAsync(new[] { ivan.ContactID }));
            // Deleting an already deleted contact is not a silent success: it throws with an error
            // code containing AlreadyDone.
            var again = await Assert.ThrowsAsync<HttpServiceStatusCodeException>(() => http.DeleteContactAsync(new[] { ivan.ContactID }));
            Assert.Contains("AlreadyDone", again.Errors.Single().Code);
            Assert.Equal("Olga", (await http.TryGetAccountsContactList()).Single().FirstName);
        }

        [Fact]
        public async Task Errors_RetryTestIsParsedIntoInnerCodeAnd401IsJson()
        {
            await using var server = await CardsServerHost.Start();
            var http = server.NewClient();
            await http.AccountActionsVerificationAsync("late@example.com", "udid", new AccountVerificationRequestModel());

            // A second verification for the same address and device id straight after the first is
            // refused with 409. Its error code parses case-insensitively to InnerCode.RetryTest.
            var retry = await Assert.ThrowsAsync<HttpServiceStatusCodeException>(() =>
                http.AccountActionsVerificationAsync("late@example.com", "udid", new AccountVerificationRequestModel()));
            Assert.Equal(HttpStatusCode.Conflict, retry.StatusCode);
            Assert.True(Enum.TryParse(retry.Errors.Single().Code, true, out InnerCode code));
            Assert.Equal(InnerCode.RetryTest, code);

            // An unknown token gives 401 with a parsed error list, so Errors is filled.
            var revoked = await Assert.ThrowsAsync<HttpServiceStatusCodeException>(() => http.AccountAuthorizeAsync("revoked", null));
            Assert.Equal(HttpStatusCode.Unauthorized, revoked.StatusCode);
            Assert.NotNull(revoked.Errors);
            // The card list answers its ETag on errors too, so the client gets the body instead of a missing-header fault.
            Assert.Contains("Unauthorized", await http.CardsList2GetEtag("revoked", null, null));

            // The old action poll ends once cancelled, with one device id header; a card link it can't fetch is no success.
            var client = new HttpClient();
            // A bare HttpClient is used so that its default headers can be inspected afterwards.
            var old = new HttpService(server.Url, client, Serilog.Core.Logger.None);
            // The poll is left running unawaited. Setting CycledRequestCancelled must let it
            // finish, and WhenAny with a ten-second delay bounds the wait, so a hang fails the
            // test instead of blocking it.
            var polling = old.AccountActionsGet("revoked", "udid");
            await Task.Delay(300);
            old.CycledRequestCancelled = true;
            Assert.Same(polling, await Task.WhenAny(polling, Task.Delay(10000)));
            // Single checks that the device id header was added to the shared client only once,
            // however many poll rounds ran.
            Assert.Equal("udid", Assert.Single(client.DefaultRequestHeaders.GetValues("xClientIdentifier")));
            var offline = new HttpService("http://127.0.0.1:1", new HttpClient(), Serilog.Core.Logger.None);
            offline.SetCulture(new System.Globalization.CultureInfo("en"));
            // Nothing listens on this loopback port. The call must come back with a response that
            // is not a success rather than a successful result.
            Assert.False((await offline.CardsLinksGet("jwt", "udid", "link")).IsSuccessStatusCode);
        }
    }
}
