/*
 * Stores the app's local state in one SQLite file: sign-in tokens and dates, single named values,
 * subscriptions as JSON, which side of each card is shown, and a copy of the cards for offline
 * use. Every public method goes through Use, which takes a process-wide lock, opens a fresh
 * connection, makes sure the tables exist and disposes the connection when the call ends.
 * Single-value tables are rewritten whole by Replace, while keyed tables are updated row by row
 * with InsertOrReplace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CardsPCL.Database.Tables;
using CardsPCL.Interfaces;
using CardsPCL.Models;
using CardsPCL.Services;
using CommonServiceLocator;
using Newtonsoft.Json;
using SolroBex.Common.HTTP.Models;
using SQLite;
using Xamarin.Essentials;

namespace CardsPCL.Database
{
    /// <summary>
    /// The app's local database: a SQLite file in the app data folder. Each call opens its own
    /// connection, so instances can be created anywhere and share what is stored.
    /// </summary>
    public class DatabaseMethods : IDatabaseMethods
    {
        /// <summary>
        /// These are the tables Use creates on a fresh file. A new row class needs adding here and
        /// to RestoreDB in InitalizerDataBaseService, or its first query throws because the table
        /// does not exist.
        /// </summary>
        internal static readonly Type[] TableTypes =
        {
            typeof(AccountEmailTable), typeof(LoginAfterTable), typeof(ValidTillRepeatAfterTable), typeof(DifferentPurposesTable),
            typeof(EtagTable), typeof(CloudSyncTable), typeof(LoginedFromTable), typeof(SubscriptionStatusTable), typeof(CardStatusTable),
            typeof(PersonalNetworksTable), typeof(CompanyNetworksTable), typeof(CardTable), typeof(SubscriptionTransactionTable)
        };

        /// <summary>
        /// Serialises all database work in the process across instances, so calls from different
        /// threads or instances run one at a time.
        /// </summary>
        static readonly object Gate = new object();
        /// <summary>
        /// Paths whose tables have already been ensured during this process.
        /// </summary>
        static readonly HashSet<string> Created = new HashSet<string>();

        internal static string DbPath => Path.Combine(FileSystem.AppDataDirectory, "cards.db3");

        internal static T Use<T>(Func<SQLiteConnection, T> action)
        {
            lock (Gate)
            {
                var path = DbPath;
                // Checked before the connection opens, because opening a connection creates a
                // missing file.
                var isNew = !File.Exists(path);
                using var db = new SQLiteConnection(path);
                // Tables are ensured when the file is new, or on the first call for this path in
                // the process. On a new file the short-circuit skips adding the path, so the next
                // call ensures them once more; CreateTable leaves existing tables and rows in
                // place.
                if (isNew || Created.Add(path))
                    foreach (var type in TableTypes) db.CreateTable(type);
                // The action must finish reading inside this call. The connection is disposed on
                // return, so any query must be materialised (ToList, FirstOrDefault) before it
                // leaves.
                return action(db);
            }
        }

        static void Use(Action<SQLiteConnection> action) => Use(db => { action(db); return 0; });

        /// <summary>
        /// Empties the table and then inserts, so the table holds only this row; for example, two
        /// InsertEtag calls leave only the second tag.
        /// </summary>
        static void Replace<T>(T row) => Use(db => { db.DeleteAll<T>(); db.Insert(row); });

        /// <summary>
        /// Null when the table is empty, and the getters below pass that on as a null value.
        /// </summary>
        static T First<T>() where T : new() => Use(db => db.Table<T>().FirstOrDefault());

        static void Clean<T>() => Use(db => db.DeleteAll<T>());

        /// <summary>
        /// One row per key: the key is the primary key, so a second write to the same key replaces
        /// the first.
        /// </summary>
        static void SetValue(string key, string value) => Use(db => db.InsertOrReplace(new DifferentPurposesTable { Key = key, Value = value }));

        /// <summary>
        /// Null when the key was never written or its table was cleaned.
        /// </summary>
        static string GetValue(string key) => Use(db => db.Find<DifferentPurposesTable>(key)?.Value);

        public void InsertActionJwt(string actionJwt) => SetValue("ActionJwt", actionJwt);

        public string GetActionJwt() => GetValue("ActionJwt");

        public void InsertValidTillRepeatAfter(DateTime validTill, DateTime repeatAfter, string email) =>
            Replace(new ValidTillRepeatAfterTable { ValidTill = validTill, RepeatAfter = repeatAfter, Email = email });

        public void InsertLoginAfter(string accessJwt, string accountUrl, int lastSubscriptionId) =>
            Replace(new LoginAfterTable { AccessJwt = accessJwt, AccountUrl = accountUrl, LastSubscriptionId = lastSubscriptionId });

        /// <summary>
        /// True only after InsertLoginAfter has stored a non-empty access token; cleaning
        /// LoginAfterTable makes this false again.
        /// </summary>
        public bool UserExists() => !string.IsNullOrEmpty(GetAccessJwt());

        public string GetAccessJwt() => First<LoginAfterTable>()?.AccessJwt;

        public string GetAccountUrl() => First<LoginAfterTable>()?.AccountUrl;

        public void InsertAccountEmail(string email) => Replace(new AccountEmailTable { Email = email });

        public string GetAccountEmail() => First<AccountEmailTable>()?.Email;

        public void InsertEtag(string etag) => Replace(new EtagTable { Etag = etag });

        public string GetEtag() => First<EtagTable>()?.Etag;

        public void InsertLastCloudSync(DateTime lastSync) => Replace(new CloudSyncTable { LastSync = lastSync });

        public void InsertLoginedFrom(string loginedFrom) => Replace(new LoginedFromTable { LoginedFrom = loginedFrom });

        /// <summary>Keeps the subscriptions the subscription service has applied, for starts without network.</summary>
        public void InsertSubscriptionStatus()
        {
            // Takes the list from the registered subscription service. If that service is not a
            // SubscriptionService or has no list, an empty list is stored, so a later read gives
            // [] and not null.
            var subscriptions = (ServiceLocator.Current.GetInstance<ISubscriptionService>() as SubscriptionService)?.Subscriptions;
            Replace(new SubscriptionStatusTable { SubscriptionsJson = JsonConvert.SerializeObject(subscriptions ?? new List<Subscription>()) });
        }

        public List<Subscription> GetSubscriptionStatus()
        {
            var json = First<SubscriptionStatusTable>()?.SubscriptionsJson;
            // No stored row gives an empty list rather than null.
            return json == null ? new List<Subscription>() : JsonConvert.DeserializeObject<List<Subscription>>(json);
        }

        /// <summary>
        /// Keyed by card id, so each card keeps one row and the latest side wins.
        /// </summary>
        public void InsertCardStatus(int cardId, bool isFlipped) =>
            Use(db => db.InsertOrReplace(new CardStatusTable { CardId = cardId, IsFlipped = isFlipped }));

        public List<CardStatusTable> GetCardStatusList() => Use(db => db.Table<CardStatusTable>().ToList());

        /// <summary>
        /// Appends a row on each call without checking CardId, so caching the same card twice keeps
        /// two rows; a full refresh of the cache needs CleanCard first to avoid duplicates.
        /// </summary>
        public void InsertCard(string name, int cardId, string url, string employmentEmail, string employmentPhone, string position,
            string firstName, string middleName, string lastName, string personEmail, string mobilePhone,
            bool vkVisible, bool tgVisible, bool instVisible, bool fbVisible, bool webVisible, bool linkedInVisible,
            bool youtubeVisible, bool twitterVisible, bool tiktokVisible, bool yandexZenVisible, bool viberVisible,
            bool whatsappVisible, bool okVisible, bool icqVisible, bool tenchatVisible, bool skypeVisible,
            int subscriptionId, string subscriptionName, DateTime subscriptionValidTill) =>
            Use(db => db.Insert(new CardTable
            {
                Name = name, CardId = cardId, Url = url, EmploymentEmail = employmentEmail, EmploymentPhone = employmentPhone,
                Position = position, FirstName = firstName, MiddleName = middleName, LastName = lastName, PersonEmail = personEmail,
                MobilePhone = mobilePhone, VkVisible = vkVisible, TgVisible = tgVisible, InstVisible = instVisible, FbVisible = fbVisible,
                WebVisible = webVisible, LinkedInVisible = linkedInVisible, YoutubeVisible = youtubeVisible, TwitterVisible = twitterVisible,
                TiktokVisible = tiktokVisible, YandexZenVisible = yandexZenVisible, ViberVisible = viberVisible,
                WhatsappVisible = whatsappVisible, OkVisible = okVisible, IcqVisible = icqVisible, TenchatVisible = tenchatVisible,
                SkypeVisible = skypeVisible, SubscriptionId = subscriptionId, SubscriptionName = subscriptionName,
                SubscriptionValidTill = subscriptionValidTill
            }));

        /// <summary>Names of the cached cards, in the order they were stored.</summary>
        public List<string> GetCard() => Use(db => db.Table<CardTable>().OrderBy(c => c.RowId).ToList().Select(c => c.Name).ToList());

        /// <summary>The cached cards as stored by InsertCard, in the same order.</summary>
        public List<QrModel> GetCards() => Use(db => db.Table<CardTable>().OrderBy(c => c.RowId).ToList()).Select(c => new QrModel
        {
            Id = c.CardId, Name = c.Name, Url = c.Url,
            Employment = new Employment { Email = c.EmploymentEmail, Phone = c.EmploymentPhone, Position = c.Position },
            Person = new Person { FirstName = c.FirstName, MiddleName = c.MiddleName, LastName = c.LastName, Email = c.PersonEmail, MobilePhone = c.MobilePhone },
            SocialVisability = new SocialVisabilityModel
            {
                VkVisible = c.VkVisible, TgVisible = c.TgVisible, InstVisible = c.InstVisible, FbVisible = c.FbVisible, WebVisible = c.WebVisible,
                LinkedInVisible = c.LinkedInVisible, YoutubeVisible = c.YoutubeVisible, TwitterVisible = c.TwitterVisible,
                TiktokVisible = c.TiktokVisible, YandexZenVisible = c.YandexZenVisible, ViberVisible = c.ViberVisible,
                WhatsappVisible = c.WhatsappVisible, OkVisible = c.OkVisible, IcqVisible = c.IcqVisible, TenchatVisible = c.TenchatVisible,
                SkypeVisible = c.SkypeVisible
            },
            Subscription = new SubscriptionModel { Id = c.SubscriptionId, Name = c.SubscriptionName, ValidTill = c.SubscriptionValidTill }
        }).ToList();

        /// <summary>Whether the map screen still shows its hint (true until turned off).</summary>
        public bool GetShowMapHint() => GetValue("ShowMapHint") != bool.FalseString;

        /// <summary>
        /// Stored as True or False via bool.ToString, which GetShowMapHint compares against
        /// bool.FalseString.
        /// </summary>
        public void InsertMapHint(bool show) => SetValue("ShowMapHint", show.ToString());

        /// <summary>
        /// The Clean methods delete all rows of one table but keep the table, so later writes need
        /// no recreation.
        /// </summary>
        public void CleanAccountEmailTable() => Clean<AccountEmailTable>();
        public void CleanCard() => Clean<CardTable>();
        public void CleanCardStatus() => Clean<CardStatusTable>();
        public void CleanCloudSynTable() => Clean<CloudSyncTable>();
        public void CleanCompanyNetworksTable() => Clean<CompanyNetworksTable>();
        public void CleanDifferentPurposesTable() => Clean<DifferentPurposesTable>();
        public void CleanEtagTable() => Clean<EtagTable>();
        public void CleanLoginAfterTable() => Clean<LoginAfterTable>();
        public void CleanLoginedFromTable() => Clean<LoginedFromTable>();
        public void CleanPersonalNetworksTable() => Clean<PersonalNetworksTable>();
        public void CleanSubscriptionStatus() => Clean<SubscriptionStatusTable>();
        public void ClearValidTillRepeatAfterTable() => Clean<ValidTillRepeatAfterTable>();
    }
}
