// Stands in for the card service's routes. Every non-2xx answer is
// application/json [{traceIdentifier, code, message}]; every answer is computed from the Store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CardsServer
{
    public static class Api
    {
        private static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

        public static IResult Error(HttpContext ctx, int status, string code, string message) =>
            Results.Json(new[] { new { traceIdentifier = ctx.TraceIdentifier, code, message } }, statusCode: status);

        public static string Str(JsonNode n) =>
            n is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

        public static int? Int(JsonNode n) =>
            n is JsonValue v && v.TryGetValue(out int i) ? i : int.TryParse(Str(n), out var j) ? j : null;

        public static bool Bool(JsonNode n) => n is JsonValue v && v.TryGetValue(out bool b) && b;

        public static DateTime? Date(JsonNode n) =>
            DateTime.TryParse(Str(n), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

        private static async Task<JsonNode> Body(HttpContext ctx)
        {
            var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, NodeOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Base(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

        private static string Bearer(HttpContext ctx)
        {
            var h = ctx.Request.Headers.Authorization.ToString();
            return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        }

        /// <summary>Basic base64(UrlEncode(email) ":" UrlEncode(udid)); the udid binds nothing.</summary>
        private static string BasicEmail(HttpContext ctx)
        {
            var h = ctx.Request.Headers.Authorization.ToString();
            if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim()));
                var colon = pair.IndexOf(':');
                var email = Store.NormalizeEmail(WebUtility.UrlDecode(colon < 0 ? pair : pair.Substring(0, colon)));
                return string.IsNullOrEmpty(email) ? null : email;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Runs f under the store's lock for the account whose access token is the bearer.</summary>
        private static IResult WithAccount(HttpContext ctx, Store store, Func<Account, IResult> f)
        {
            lock (store.Sync)
            {
                var token = Bearer(ctx);
                var account = token == null ? null : store.S.Accounts.FirstOrDefault(a => a.AccessJwt == token);
                return account == null ? Error(ctx, 401, "Unauthorized", "Unknown or revoked access token") : f(account);
            }
        }

        private static Attachment Owned(Store store, Account a, int? id) =>
            store.S.Attachments.FirstOrDefault(x => x.Id == id && x.Owner == a.Email);

        private static JsonObject AttachmentRef(Attachment att, string b) =>
            att == null ? null : new JsonObject { ["id"] = att.Id, ["url"] = $"{b}/attachments/{att.Id}" };

        private static string Html(string s) => WebUtility.HtmlEncode(s ?? string.Empty);

        public static void Map(WebApplication app, Store store)
        {
            var s = store.S;

            app.MapPost("/accountActions/MobileAccountVerification", async (HttpContext ctx) =>
            {
                var body = await Body(ctx) as JsonObject;
                var email = BasicEmail(ctx);
                if (email == null)
                    return Error(ctx, 401, "Unauthorized", "Basic e-mail credentials are required");
                lock (store.Sync)
                {
                    var now = DateTime.UtcNow;
                    if (s.Actions.Any(x => x.Email == email && x.Processed == null && x.RepeatAfter > now))
                        return Error(ctx, 409, "RetryTest", "The time to repeat the request has not yet come");
                    // A new link replaces the e-mail's earlier unconfirmed ones: they no longer confirm.
                    s.Actions.Where(x => x.Email == email && x.Processed == null).ToList().ForEach(x => x.ValidTill = now);
                    var action = new PendingAction
                    {
                        ActionJwt = Store.NewToken(), ActionToken = Store.NewToken(), Email = email,
                        ClientName = Str(body?["clientName"]), PromotionId = Str(body?["promotionID"]),
                        AcceptAdvertising = Bool(body?["IsAcceptAdvertising"]),
                        Created = now, ValidTill = now.AddMinutes(30), RepeatAfter = now.AddSeconds(50)
                    };
                    s.Actions.Add(action);
                    store.Save();
                    store.Mail($"[mail] to={email} link={Base(ctx)}/accountActions/confirm/{action.ActionToken}");
                    return Results.Json(new
                    {
                        actionJwt = action.ActionJwt, actionToken = action.ActionToken,
                        validTill = action.ValidTill, repeatAfter = action.RepeatAfter
                    });
                }
            });

            app.MapGet("/accountActions", (HttpContext ctx) =>
            {
                lock (store.Sync)
                {
                    var token = Bearer(ctx);
                    var action = s.Actions.FirstOrDefault(x => token != null && x.ActionJwt == token);
                    return action == null
                        ? Error(ctx, 401, "Unauthorized", "Unknown action token")
                        : Results.Json(new
                        {
                            accountClientJwt = action.AccountClientJwt, acknowledged = action.Acknowledged,
                            processed = action.Processed
                        });
                }
            });

            // The link of the confirmation mail (not a client call): confirms this action only.
            app.MapGet("/accountActions/confirm/{actionToken}", (HttpContext ctx, string actionToken) =>
            {
                lock (store.Sync)
                {
                    var action = s.Actions.FirstOrDefault(x => x.ActionToken == actionToken);
                    if (action == null)
                        return Error(ctx, 404, "NotFound", "Unknown confirmation link");
                    var now = DateTime.UtcNow;
                    if (action.Processed == null)
                    {
                        if (action.ValidTill < now)
                            return Error(ctx, 409, "InvalidData", "The confirmation link has expired");
                        var account = store.AccountByEmail(action.Email);
                        if (account == null)
                        {
                            account = new Account { Id = store.NextId(), Email = action.Email, AccessJwt = Store.NewToken(), Created = now };
                            s.Accounts.Add(account);
                        }
                        action.AccountClientJwt = Store.NewToken();
                        account.ClientJwts.Add(action.AccountClientJwt);
                        action.Acknowledged = action.Processed = now;
                        store.Save();
                    }
                    return Results.Content($"<html><body><p>E-mail {Html(action.Email)} is confirmed. Return to the app.</p></body></html>", "text/html");
                }
            });

            app.MapPost("/accountActions/MobileAccountNotificationSend", (HttpContext ctx) =>
            {
                var email = BasicEmail(ctx);
                if (email == null)
                    return Error(ctx, 401, "Unauthorized", "Basic e-mail credentials are required");
                lock (store.Sync)
                {
                    if (store.AccountByEmail(email) == null)
                        return Error(ctx, 404, "NotFound", "No account with this e-mail");
                    store.Mail($"[mail] to={email} subject=Subscription notification");
                    return Results.NoContent();
                }
            });

            app.MapGet("/accounts/Exists", (HttpContext ctx) =>
            {
                var email = Store.NormalizeEmail(ctx.Request.Query["email"].ToString());
                lock (store.Sync)
                    return Results.Json(store.AccountByEmail(email) != null);
            });

            // Accepts the account-client token of a confirmed action or the access token, and
            // always answers with the account's one stable access token.
            app.MapPost("/accounts/authorize", (HttpContext ctx) =>
            {
                lock (store.Sync)
                {
                    var token = Bearer(ctx);
                    var a = token == null ? null : s.Accounts.FirstOrDefault(x => x.AccessJwt == token || x.ClientJwts.Contains(token));
                    if (a == null)
                        return Error(ctx, 401, "Unauthorized", "Unknown or revoked token");
                    return Results.Json(new
                    {
                        accountID = a.Id, email = a.Email, accountUrl = $"{Base(ctx)}/accounts/{a.Id}", isVerified = true,
                        subscriptions = store.Subscriptions(a), accessJwt = a.AccessJwt
                    });
                }
            });

            app.MapPut("/accounts/this/acceptUserTerms", async (HttpContext ctx) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    a.TermsAccepted = Date(body?["TermsAndServicesAcceptedDate"]) ?? DateTime.UtcNow;
                    a.TermsDeviceId = Str(body?["DeviceId"]);
                    store.Save();
                    return Results.NoContent();
                });
            });

            // A store receipt can't be verified here: the request is recorded and nothing is granted.
            app.MapPost("/accounts/this/subscribe", async (HttpContext ctx) =>
            {
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                return WithAccount(ctx, store, a =>
                {
                    s.SubscribeRequests.Add(new SubscribeRequest { AccountId = a.Id, Received = DateTime.UtcNow, Body = body });
                    store.Save();
                    return Results.StatusCode(202);
                });
            });

            app.MapPost("/accounttokens", (HttpContext ctx) => WithAccount(ctx, store, a =>
            {
                var token = new ReportToken { Token = Store.NewToken(), AccountId = a.Id, ValidTill = DateTime.UtcNow.AddHours(1) };
                s.ReportTokens.Add(token);
                store.Save();
                return Results.Json(new { accountID = a.Id, token = token.Token, validTill = token.ValidTill });
            }));

            app.MapGet("/PowerBIReports", (HttpContext ctx) => WithAccount(ctx, store, a => Results.Json(new[]
            {
                new
                {
                    id = 2, name = "Statistics", reportID = "cards-statistics", reportType = new { id = 1, name = "PowerBI" },
                    reportServiceUrl = $"{Base(ctx)}/reports/2", isCommon = true
                }
            })));

            // The report page: ?actionToken=<account token>[&cardId=<card>], the account's figures.
            app.MapGet("/reports/{id:int}", (HttpContext ctx, int id) =>
            {
                lock (store.Sync)
                {
                    var t = ctx.Request.Query["actionToken"].ToString();
                    var token = s.ReportTokens.FirstOrDefault(x => x.Token == t && x.ValidTill > DateTime.UtcNow);
                    var a = token == null ? null : s.Accounts.FirstOrDefault(x => x.Id == token.AccountId);
                    if (a == null)
                        return Error(ctx, 401, "Unauthorized", "Unknown or expired report token");
                    var cards = s.Cards.Where(c => c.Owner == a.Email).ToList();
                    var cardId = Int(JsonValue.Create(ctx.Request.Query["cardId"].ToString()));
                    var card = cards.FirstOrDefault(c => c.Id == cardId);
                    if (id != 2 || (cardId != null && card == null))
                        return Error(ctx, 404, "NotFound", "No such report or card");
                    var contacts = s.Contacts.Where(c => c.Owner == a.Email).ToList();
                    var now = DateTime.UtcNow;
                    var html = new StringBuilder($"<html><body><h1>Statistics: {Html(a.Email)}</h1>");
                    if (card != null)
                        html.Append($"<h2>Card: {Html(Str(card.Data["Name"]))}</h2>");
                    html.Append($"<table><tr><td>Cards</td><td id=\"cards\">{cards.Count}</td></tr>")
                        .Append($"<tr><td>Contacts</td><td id=\"contacts\">{contacts.Count}</td></tr>")
                        .Append($"<tr><td>New contacts, 7 days</td><td id=\"contacts7\">{contacts.Count(c => c.Created > now.AddDays(-7))}</td></tr>")
                        .Append($"<tr><td>New contacts, 30 days</td><td id=\"contacts30\">{contacts.Count(c => c.Created > now.AddDays(-30))}</td></tr>")
                        .Append("</table></body></html>");
                    return Results.Content(html.ToString(), "text/html");
                }
            });

            app.MapPost("/attachments", async (HttpContext ctx) =>
            {
                IFormFile file = null;
                var bytes = new MemoryStream();
                if (ctx.Request.HasFormContentType)
                {
                    var form = await ctx.Request.ReadFormAsync();
                    file = form.Files["File"] ?? form.Files.FirstOrDefault();
                    if (file != null)
                        await file.CopyToAsync(bytes);
                }
                return WithAccount(ctx, store, a =>
                {
                    if (bytes.Length == 0)
                        return Error(ctx, 400, "InvalidData", "A multipart part named File is required");
                    var att = new Attachment { Id = store.NextId(), Owner = a.Email, ContentType = file.ContentType ?? "application/octet-stream", Bytes = bytes.ToArray() };
                    s.Attachments.Add(att);
                    store.Save();
                    return Results.Json(new { id = att.Id });
                });
            });

            // The URL put into cards and contacts: a plain GET, as the app downloads it.
            app.MapGet("/attachments/{id:int}", (HttpContext ctx, int id) =>
            {
                lock (store.Sync)
                {
                    var att = s.Attachments.FirstOrDefault(x => x.Id == id);
                    return att == null ? Error(ctx, 404, "NotFound", "No such attachment") : Results.Bytes(att.Bytes, att.ContentType);
                }
            });

            app.MapPost("/companies", async (HttpContext ctx) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    if (body == null)
                        return Error(ctx, 400, "InvalidData", "A company is required");
                    var company = new Item { Id = store.NextId(), Owner = a.Email, Data = body };
                    s.Companies.Add(company);
                    store.Save();
                    return Results.Json(new { id = company.Id });
                });
            });

            app.MapPost("/cards", async (HttpContext ctx) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    if (body == null)
                        return Error(ctx, 400, "InvalidData", "A card is required");
                    // The requested subscription if the account has it, else the first with cards left.
                    var ids = store.SubscriptionIds(a);
                    var requested = Int(body["SubscriptionID"]) ?? 0;
                    var subscriptionId = ids.Contains(requested) ? requested : ids.FirstOrDefault(x => store.CardsRemaining(a, x) > 0);
                    if (subscriptionId == 0 || store.CardsRemaining(a, subscriptionId) <= 0)
                        return Error(ctx, 409, "InvalidData", "No cards remaining on the subscription");
                    var primary = !s.Cards.Any(c => c.Owner == a.Email) || Bool(body["IsPrimary"]);
                    if (primary)
                        s.Cards.Where(c => c.Owner == a.Email).ToList().ForEach(c => c.IsPrimary = false);
                    var card = new Item { Id = store.NextId(), Owner = a.Email, Data = body, IsPrimary = primary, SubscriptionId = subscriptionId };
                    s.Cards.Add(card);
                    s.Links.Add(new Link { Id = Store.NewToken().Substring(0, 12), Owner = a.Email, CardId = card.Id, IsDefault = true });
                    store.Save();
                    return Results.Json(new { id = card.Id });
                });
            });

            // ETag on every answer of this route; 304 on a matching If-None-Match; 204 without cards.
            app.MapGet("/cards/v2.0", (HttpContext ctx) =>
            {
                ctx.Response.Headers.ETag = "\"0\"";
                return WithAccount(ctx, store, a =>
                {
                    var b = Base(ctx);
                    var cards = new JsonArray(s.Cards.Where(c => c.Owner == a.Email).Select(c => (JsonNode)CardItem(store, a, c, b)).ToArray());
                    var text = cards.ToJsonString();
                    var etag = "\"" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).Substring(0, 16).ToLowerInvariant() + "\"";
                    ctx.Response.Headers.ETag = etag;
                    if (cards.Count == 0)
                        return Results.NoContent();
                    if (ctx.Request.Headers.IfNoneMatch.SelectMany(v => v.Split(',')).Any(v => v.Trim() == etag || v.Trim() == "*"))
                        return Results.StatusCode(304);
                    return Results.Content(text, "application/json; charset=utf-8");
                });
            });

            app.MapGet("/cards", (HttpContext ctx) => WithAccount(ctx, store, a =>
                Results.Json(s.Cards.Where(c => c.Owner == a.Email).Select(c => CardItem(store, a, c, Base(ctx))).ToList())));

            app.MapGet("/cards/{id:int}", (HttpContext ctx, int id) => WithAccount(ctx, store, a =>
            {
                var card = s.Cards.FirstOrDefault(c => c.Id == id && c.Owner == a.Email);
                return card == null ? Error(ctx, 404, "NotFound", "No such card") : Results.Json(CardItem(store, a, card, Base(ctx)));
            }));

            // Replaces what was posted; the card keeps its subscription, and stays primary unless another is made so.
            app.MapPut("/cards/{id:int}", async (HttpContext ctx, int id) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    var card = s.Cards.FirstOrDefault(c => c.Id == id && c.Owner == a.Email);
                    if (card == null || body == null)
                        return Error(ctx, 404, "NotFound", "No such card");
                    if (Bool(body["IsPrimary"]))
                        s.Cards.Where(c => c.Owner == a.Email).ToList().ForEach(c => c.IsPrimary = c.Id == id);
                    card.Data = body;
                    store.Save();
                    return Results.NoContent();
                });
            });

            app.MapPut("/companies/{id:int}", async (HttpContext ctx, int id) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    var company = s.Companies.FirstOrDefault(c => c.Id == id && c.Owner == a.Email);
                    if (company == null || body == null)
                        return Error(ctx, 404, "NotFound", "No such company");
                    company.Data = body;
                    store.Save();
                    return Results.Json(new { id });
                });
            });

            app.MapGet("/cardLinks/{linkId}", (HttpContext ctx, string linkId) => WithAccount(ctx, store, a =>
            {
                var link = s.Links.FirstOrDefault(l => l.Id == linkId);
                if (link == null)
                    return Error(ctx, 404, "NotFound", "No such card link");
                var owner = s.Accounts.FirstOrDefault(x => x.Email == link.Owner);
                var card = s.Cards.FirstOrDefault(c => c.Id == link.CardId);
                return Results.Json(new
                {
                    isPublic = true, isDefault = link.IsDefault, url = $"{Base(ctx)}/l/{link.Id}",
                    account = owner == null ? null : new { id = owner.Id },
                    card = card == null ? null : new { name = Str(card.Data["Name"]), id = card.Id }
                });
            }));

            // Binds a sticker to a card of this account (the client's double slash is dropped before routing).
            app.MapPut("/cards/{cardId:int}/links/{linkId}", (HttpContext ctx, int cardId, string linkId) => WithAccount(ctx, store, a =>
            {
                var card = s.Cards.FirstOrDefault(c => c.Id == cardId && c.Owner == a.Email);
                var link = s.Links.FirstOrDefault(l => l.Id == linkId);
                if (card == null || link == null)
                    return Error(ctx, 404, "NotFound", "No such card or card link");
                if (link.IsDefault || (link.Owner != null && link.Owner != a.Email))
                    return Error(ctx, 409, "InvalidData", "The card link belongs to another card or account");
                link.Owner = a.Email;
                link.CardId = cardId;
                store.Save();
                return Results.NoContent();
            }));

            // The public page of a card link: the address a card's QR code or a sticker holds.
            app.MapGet("/l/{linkId}", (HttpContext ctx, string linkId) =>
            {
                lock (store.Sync)
                {
                    var link = s.Links.FirstOrDefault(l => l.Id == linkId);
                    var card = link == null ? null : s.Cards.FirstOrDefault(c => c.Id == link.CardId);
                    if (card == null)
                        return Error(ctx, 404, "NotFound", "No card on this link");
                    var p = card.Data["Person"] as JsonObject;
                    var e = card.Data["Employment"] as JsonObject;
                    return Results.Content($"<html><body><h1>{Html(Str(p?["FirstName"]))} {Html(Str(p?["LastName"]))}</h1>" +
                        $"<p>{Html(Str(e?["Position"]))}</p><p>{Html(Str(p?["MobilePhone"]))}</p><p>{Html(Str(p?["Email"]))}</p></body></html>", "text/html");
                }
            });

            app.MapGet("/accounts/contacts", (HttpContext ctx) => WithAccount(ctx, store, a =>
                Results.Json(s.Contacts.Where(c => c.Owner == a.Email).Select(c => ContactOut(store, a, c, Base(ctx))).ToList())));

            app.MapGet("/accounts/contacts/{id:int}", (HttpContext ctx, int id) => WithAccount(ctx, store, a =>
            {
                var c = s.Contacts.FirstOrDefault(x => x.Id == id && x.Owner == a.Email);
                return c == null ? Error(ctx, 404, "NotFound", "No such contact") : Results.Json(ContactOut(store, a, c, Base(ctx)));
            }));

            app.MapGet("/accounts/contacts/{id:int}/download", (HttpContext ctx, int id) => WithAccount(ctx, store, a =>
            {
                var c = s.Contacts.FirstOrDefault(x => x.Id == id && x.Owner == a.Email);
                return c == null
                    ? Error(ctx, 404, "NotFound", "No such contact")
                    : Results.Bytes(Encoding.UTF8.GetBytes(VCard(c, Owned(store, a, c.AttachmentId))), "text/vcard; charset=utf-8");
            }));

            // The ids come in the DELETE body; ids already gone answer 409 AlreadyDone.
            app.MapDelete("/accounts/contacts", async (HttpContext ctx) =>
            {
                var ids = (await Body(ctx) as JsonArray)?.Select(Int).ToList();
                return WithAccount(ctx, store, a =>
                {
                    if (ids == null || ids.Count == 0)
                        return Error(ctx, 400, "InvalidData", "A list of contact ids is required");
                    var removed = s.Contacts.RemoveAll(c => c.Owner == a.Email && ids.Contains(c.Id));
                    store.Save();
                    return removed < ids.Distinct().Count()
                        ? Error(ctx, 409, "AlreadyDone", "The contact is already deleted")
                        : Results.NoContent();
                });
            });

            // The contact id is in the body. A null AttachmentID leaves the contact without a photo.
            app.MapPut("/accounts/contacts", async (HttpContext ctx) =>
            {
                var body = await Body(ctx) as JsonObject;
                return WithAccount(ctx, store, a =>
                {
                    var c = body == null ? null : s.Contacts.FirstOrDefault(x => x.Id == Int(body["ContactID"]) && x.Owner == a.Email);
                    if (c == null)
                        return Error(ctx, 404, "NotFound", "No such contact");
                    var attachmentId = Int(body["AttachmentID"]);
                    if (attachmentId != null && Owned(store, a, attachmentId) == null)
                        return Error(ctx, 404, "NotFound", "No such attachment");
                    c.FirstName = Str(body["FirstName"]);
                    c.LastName = Str(body["LastName"]);
                    c.Email = Str(body["Email"]);
                    c.MobilePhone = Str(body["MobilePhone"]);
                    c.Position = Str(body["Position"]);
                    c.CompanyName = Str(body["CompanyName"]);
                    c.Description = Str(body["Description"]);
                    c.AttachmentId = attachmentId;
                    store.Save();
                    return Results.NoContent();
                });
            });
        }

        /// <summary>A card list item: what was posted, plus company, gallery, subscription and URL.</summary>
        private static JsonObject CardItem(Store store, Account a, Item card, string b)
        {
            var person = card.Data["Person"]?.DeepClone() as JsonObject ?? new JsonObject(NodeOptions);
            var employment = card.Data["Employment"]?.DeepClone() as JsonObject ?? new JsonObject(NodeOptions);
            var gallery = new JsonArray();
            if (person["Attachments"] is JsonArray photos)
                foreach (var att in photos.Select(x => Owned(store, a, Int(x))).Where(x => x != null))
                    gallery.Add(AttachmentRef(att, b));
            JsonObject company = null;
            var co = store.S.Companies.FirstOrDefault(x => x.Owner == a.Email && x.Id == Int(employment["CompanyID"]));
            if (co != null)
            {
                company = (JsonObject)co.Data.DeepClone();
                company["Id"] = co.Id;
                company["Logo"] = AttachmentRef(Owned(store, a, Int(co.Data["LogoAttachmentID"])), b);
            }
            var (name, validTill) = store.SubscriptionInfo(a, card.SubscriptionId);
            return new JsonObject
            {
                ["id"] = card.Id, ["name"] = Str(card.Data["Name"]), ["culture"] = Str(card.Data["Culture"]),
                ["isPrimary"] = card.IsPrimary, ["url"] = $"{b}/l/{store.S.Links.FirstOrDefault(l => l.CardId == card.Id && l.IsDefault)?.Id}", ["qrColor"] = "#000000",
                ["person"] = person, ["employment"] = employment, ["company"] = company, ["gallery"] = gallery,
                ["subscription"] = new JsonObject { ["id"] = card.SubscriptionId, ["name"] = name, ["validTill"] = validTill }
            };
        }

        private static object ContactOut(Store store, Account a, Contact c, string b) => new
        {
            contactID = c.Id, firstName = c.FirstName, lastName = c.LastName, email = c.Email,
            mobilePhone = c.MobilePhone, position = c.Position, companyName = c.CompanyName,
            description = c.Description, image = AttachmentRef(Owned(store, a, c.AttachmentId), b), created = c.Created
        };

        /// <summary>A vCard 3.0 built from the stored fields, long lines folded.</summary>
        private static string VCard(Contact c, Attachment photo)
        {
            static string E(string v) => (v ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;")
                .Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
            var lines = new List<string>
            {
                "BEGIN:VCARD", "VERSION:3.0", $"N:{E(c.LastName)};{E(c.FirstName)};;;",
                "FN:" + E(string.Join(" ", new[] { c.FirstName, c.LastName }.Where(x => !string.IsNullOrEmpty(x))))
            };
            void Add(string key, string value)
            {
                if (!string.IsNullOrEmpty(value))
                    lines.Add(key + ":" + E(value));
            }
            Add("ORG", c.CompanyName);
            Add("TITLE", c.Position);
            Add("TEL;TYPE=CELL", c.MobilePhone);
            Add("EMAIL;TYPE=INTERNET", c.Email);
            Add("NOTE", c.Description);
            if (photo != null)
                lines.Add($"PHOTO;ENCODING=b;TYPE={(photo.ContentType.Contains("png") ? "PNG" : "JPEG")}:{Convert.ToBase64String(photo.Bytes)}");
            lines.Add("END:VCARD");
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                for (var i = 0; i < line.Length; i += 74)
                    sb.Append(i == 0 ? string.Empty : " ").Append(line, i, Math.Min(74, line.Length - i)).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
