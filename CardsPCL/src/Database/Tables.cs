/*
 * Defines the row classes of the local database. sqlite-net maps each class to a table of the same
 * name and each public property to a column, so renaming a class or property points at a different
 * table or column.
 */
using System;
using SQLite;

namespace CardsPCL.Database.Tables
{
    // Rows of the app's local database (see DatabaseMethods). Single-row tables keep only the last value.

    public class AccountEmailTable
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// Written whole by Replace, so only the latest sign-in's token, account address and
    /// subscription id are kept.
    /// </summary>
    public class LoginAfterTable
    {
        public string AccessJwt { get; set; }
        public string AccountUrl { get; set; }
        public int LastSubscriptionId { get; set; }
    }

    public class ValidTillRepeatAfterTable
    {
        public DateTime ValidTill { get; set; }
        public DateTime RepeatAfter { get; set; }
        public string Email { get; set; }
    }

    /// <summary>Single values kept for various purposes, by name.</summary>
    public class DifferentPurposesTable
    {
        /// <summary>
        /// The primary key on the name makes InsertOrReplace overwrite the value for that name
        /// instead of adding a row.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class EtagTable
    {
        public string Etag { get; set; }
    }

    public class CloudSyncTable
    {
        public DateTime LastSync { get; set; }
    }

    public class LoginedFromTable
    {
        public string LoginedFrom { get; set; }
    }

    /// <summary>The account's subscriptions as last applied, as JSON.</summary>
    public class SubscriptionStatusTable
    {
        /// <summary>
        /// A serialised list of Subscription; an empty list is stored as JSON [] rather than
        /// leaving the row out.
        /// </summary>
        public string SubscriptionsJson { get; set; }
    }

    public class CardStatusTable
    {
        /// <summary>
        /// One row per card id; rows for cards that are no longer cached stay until CleanCardStatus
        /// runs.
        /// </summary>
        [PrimaryKey]
        public int CardId { get; set; }
        public bool IsFlipped { get; set; }
    }

    public class PersonalNetworksTable
    {
        /// <summary>
        /// The autoincrement id means rows are added, not replaced, and nothing here stops the same
        /// SocialNetworkId from appearing twice.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int SocialNetworkId { get; set; }
        public string ContactUrl { get; set; }
    }

    public class CompanyNetworksTable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int SocialNetworkId { get; set; }
        public string ContactUrl { get; set; }
    }

    /// <summary>A card cached for offline use, in the order the list shows it.</summary>
    public class CardTable
    {
        /// <summary>
        /// RowId grows with each insert and gives the order in which GetCard and GetCards return
        /// rows. CardId is not a key, so one card can have several rows.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int RowId { get; set; }
        public string Name { get; set; }
        public int CardId { get; set; }
        public string Url { get; set; }
        public string EmploymentEmail { get; set; }
        public string EmploymentPhone { get; set; }
        public string Position { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PersonEmail { get; set; }
        public string MobilePhone { get; set; }
        /// <summary>
        /// These flags are written from InsertCard's arguments and read back into
        /// SocialVisabilityModel by GetCards, field by field.
        /// </summary>
        public bool VkVisible { get; set; }
        public bool TgVisible { get; set; }
        public bool InstVisible { get; set; }
        public bool FbVisible { get; set; }
        public bool WebVisible { get; set; }
        public bool LinkedInVisible { get; set; }
        public bool YoutubeVisible { get; set; }
        public bool TwitterVisible { get; set; }
        public bool TiktokVisible { get; set; }
        public bool YandexZenVisible { get; set; }
        public bool ViberVisible { get; set; }
        public bool WhatsappVisible { get; set; }
        public bool OkVisible { get; set; }
        public bool IcqVisible { get; set; }
        public bool TenchatVisible { get; set; }
        public bool SkypeVisible { get; set; }
        public int SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public DateTime SubscriptionValidTill { get; set; }
    }
}
