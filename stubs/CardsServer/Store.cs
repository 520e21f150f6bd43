// Stands in for the card service's storage: accounts, pending e-mail actions, tokens, attachments,
// companies, cards and contacts, kept in one JSON file so that a restart keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CardsServer
{
    public class Account
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string AccessJwt { get; set; }
        public List<string> ClientJwts { get; set; } = new List<string>();
        public DateTime Created { get; set; }
        public DateTime? TermsAccepted { get; set; }
        public string TermsDeviceId { get; set; }
        public List<PaidSubscription> Paid { get; set; } = new List<PaidSubscription>();
    }

    public class PaidSubscription
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime ValidTill { get; set; }
        /// <summary>A corporation's subscription: the company data of its cards is the corporation's.</summary>
        public bool Corporate { get; set; }
    }

    public class PendingAction
    {
        public string ActionJwt { get; set; }
        public string ActionToken { get; set; }
        public string Email { get; set; }
        public string ClientName { get; set; }
        public string PromotionId { get; set; }
        public bool AcceptAdvertising { get; set; }
        public DateTime Created { get; set; }
        public DateTime ValidTill { get; set; }
        public DateTime RepeatAfter { get; set; }
        public DateTime? Acknowledged { get; set; }
        public DateTime? Processed { get; set; }
        public string AccountClientJwt { get; set; }
    }

    public class Attachment
    {
        public int Id { get; set; }
        public string Owner { get; set; }
        public string ContentType { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>A company or a card: what the client posted, kept as sent.</summary>
    public class Item
    {
        public int Id { get; set; }
        public string Owner { get; set; }
        public JsonObject Data { get; set; }
        public bool IsPrimary { get; set; }
        public int SubscriptionId { get; set; }
    }

    public class Contact
    {
        public int Id { get; set; }
        public string Owner { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Position { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public int? AttachmentId { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>A card link: a card's own default link, or a sticker bound to a card later.</summary>
    public class Link
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        public int? CardId { get; set; }
        public bool IsDefault { get; set; }
    }

    public class ReportToken
    {
        public string Token { get; set; }
        public int AccountId { get; set; }
        public DateTime ValidTill { get; set; }
    }

    public class SubscribeRequest
    {
        public int AccountId { get; set; }
        public DateTime Received { get; set; }
        public string Body { get; set; }
    }

    public class State
    {
        public int LastId { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<PendingAction> Actions { get; set; } = new List<PendingAction>();
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        public List<Item> Companies { get; set; } = new List<Item>();
        public List<Item> Cards { get; set; } = new List<Item>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<Link> Links { get; set; } = new List<Link>();
        public List<ReportToken> ReportTokens { get; set; } = new List<ReportToken>();
        public List<SubscribeRequest> SubscribeRequests { get; set; } = new List<SubscribeRequest>();
        public List<string> SeededContacts { get; set; } = new List<string>();
    }

    /// <summary>
    /// The state and its file. Callers take the lock (Sync) around a read-modify-Save.
    /// </summary>
    public class Store
    {
        public const int FreeSubscriptionId = 1;
        public const int FreeCards = 1;
        public const int PaidCards = 10;

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };

        public readonly object Sync = new object();
        public State S { get; }
        private readonly string _path;
        public string OutboxPath { get; }

        public Store(string path, string outboxPath)
        {
            _path = Path.GetFullPath(path);
            OutboxPath = Path.GetFullPath(outboxPath);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            Directory.CreateDirectory(Path.GetDirectoryName(OutboxPath));
            S = File.Exists(_path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(_path), Json) : new State();
        }

        public void Save()
        {
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(S, Json));
            File.Move(tmp, _path, true);
        }

        public int NextId() => ++S.LastId;

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        public static string NormalizeEmail(string email) => email?.Replace(" ", string.Empty).Trim().ToLowerInvariant();

        /// <summary>Prints the mail to the console and appends it to the outbox file.</summary>
        public void Mail(string line)
        {
            Console.WriteLine(line);
            File.AppendAllText(OutboxPath, line + Environment.NewLine);
        }

        public Account AccountByEmail(string email) => S.Accounts.FirstOrDefault(a => a.Email == email);

        /// <summary>Puts a paid (or a corporation's) subscription on an account. Only a test's own call does this.</summary>
        public void GrantPaidSubscription(string email, int id, string name, DateTime validTill, bool corporate = false)
        {
            lock (Sync)
            {
                AccountByEmail(NormalizeEmail(email)).Paid.Add(new PaidSubscription { Id = id, Name = name, ValidTill = validTill, Corporate = corporate });
                Save();
            }
        }

        private IEnumerable<PaidSubscription> ValidPaid(Account a) => a.Paid.Where(p => p.ValidTill > DateTime.UtcNow);

        /// <summary>The free subscription first, then the paid ones still valid.</summary>
        public List<int> SubscriptionIds(Account a) =>
            new[] { FreeSubscriptionId }.Concat(ValidPaid(a).Select(p => p.Id)).ToList();

        public int CardsRemaining(Account a, int subscriptionId) =>
            Math.Max(0, (subscriptionId == FreeSubscriptionId ? FreeCards : PaidCards)
                - S.Cards.Count(c => c.Owner == a.Email && c.SubscriptionId == subscriptionId));

        public (string name, DateTime validTill) SubscriptionInfo(Account a, int subscriptionId)
        {
            var paid = a.Paid.LastOrDefault(p => p.Id == subscriptionId);
            return paid == null || subscriptionId == FreeSubscriptionId
                ? ("Free", new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                : (paid.Name, paid.ValidTill);
        }

        public List<object> Subscriptions(Account a) => SubscriptionIds(a).Select(id =>
        {
            var (name, validTill) = SubscriptionInfo(a, id);
            var paid = id != FreeSubscriptionId;
            return (object)new
            {
                id, name, isTrial = false, validTill,
                features = paid ? new[] { "ExtraEmploymentData", "CompanyLogoInQr", "ExtraPersonData", "HideCardCreateLink" }
                    .Concat(ValidPaid(a).Any(p => p.Id == id && p.Corporate) ? new[] { "SubscriptionConstraint" } : new string[0]) : new string[0],
                limitations = new { invitationsRemaining = 0, cardsRemaining = CardsRemaining(a, id), allowMultiClients = paid },
                subscriptionType = new { id, name }
            };
        }).ToList();

        /// <summary>
        /// Stickers file: a JSON array of link ids, e.g. ["st-0001", "st-0002"], each an unbound
        /// sticker whose QR/NFC holds {server}/l/{id}. Ids already known are skipped.
        /// </summary>
        public void SeedStickers(string path)
        {
            lock (Sync)
            {
                foreach (var id in JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)))
                    if (!S.Links.Any(l => l.Id == id))
                        S.Links.Add(new Link { Id = id });
                Save();
            }
        }

        /// <summary>
        /// Seed file: a JSON array of contacts, each with "owner" (the account's e-mail; the account
        /// may be created later), "firstName", "lastName", "email", "mobilePhone", "position",
        /// "companyName", "description", optional "created" (ISO date) and optional "photo" (an
        /// image file, relative to the seed file). An entry is imported once, even over restarts.
        /// </summary>
        public void SeedContacts(string seedPath)
        {
            var entries = JsonNode.Parse(File.ReadAllText(seedPath), new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsArray();
            lock (Sync)
            {
                foreach (var e in entries)
                {
                    var owner = NormalizeEmail(Api.Str(e["owner"]));
                    var key = string.Join("|", owner, Api.Str(e["firstName"]), Api.Str(e["lastName"]), Api.Str(e["email"]), Api.Str(e["created"]));
                    if (string.IsNullOrEmpty(owner) || S.SeededContacts.Contains(key))
                        continue;
                    S.SeededContacts.Add(key);
                    int? photoId = null;
                    var photo = Api.Str(e["photo"]);
                    if (!string.IsNullOrEmpty(photo))
                    {
                        var file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), photo);
                        var ext = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                        photoId = NextId();
                        S.Attachments.Add(new Attachment
                        {
                            Id = photoId.Value, Owner = owner, Bytes = File.ReadAllBytes(file),
                            ContentType = "image/" + (ext == "jpg" ? "jpeg" : ext)
                        });
                    }
                    S.Contacts.Add(new Contact
                    {
                        Id = NextId(), Owner = owner, AttachmentId = photoId,
                        FirstName = Api.Str(e["firstName"]), LastName = Api.Str(e["lastName"]),
                        Email = Api.Str(e["email"]), MobilePhone = Api.Str(e["mobilePhone"]),
                        Position = Api.Str(e["position"]), CompanyName = Api.Str(e["companyName"]),
                        Description = Api.Str(e["description"]),
                        Created = Api.Date(e["created"]) ?? DateTime.UtcNow
                    });
                }
                Save();
            }
        }
    }
}
