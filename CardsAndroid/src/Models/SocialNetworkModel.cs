/*
 * Describes a social network entry with an id, a display name and a user URL, and supplies the
 * default set of fifteen networks.
 */
using System.Collections.Generic;

namespace CardsAndroid.Models
{
    public class SocialNetworkModel
    {
        /// <summary>
        /// In the default list the ids run from 1 to 15 in list order, so the entry with Id n sits
        /// at index n - 1.
        /// </summary>
        public int Id { get; set; }
        public string SocialNetworkName { get; set; }
        /// <summary>
        /// This is null in every default entry.
        /// </summary>
        public string UsersUrl { get; set; }

        /// <summary>
        /// Builds a new list on each call, so callers may change or reorder entries without
        /// affecting other callers. Names are stored exactly as written, two of them in Cyrillic,
        /// so lookups by SocialNetworkName must match them character for character.
        /// </summary>
        public static List<SocialNetworkModel> GetDefaultList()
        {
            var list = new List<SocialNetworkModel>();

            // The order of these calls sets both the list order and the ids.
            list.Add(new SocialNetworkModel
            {
                Id = 1,
                SocialNetworkName = "Facebook",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 2,
                SocialNetworkName = "Vkontakte",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 3,
                SocialNetworkName = "Linkedin",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 4,
                SocialNetworkName = "Instagram",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 5,
                SocialNetworkName = "X",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 6,
                SocialNetworkName = "YouTube",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 7,
                SocialNetworkName = "Telegram",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 8,
                SocialNetworkName = "WhatsApp",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 9,
                SocialNetworkName = "Viber",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 10,
                SocialNetworkName = "TikTok",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 11,
                SocialNetworkName = "Одноклассники",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 12,
                SocialNetworkName = "Дзен",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 13,
                SocialNetworkName = "ICQ",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 14,
                SocialNetworkName = "TenChat",
                UsersUrl = null
            });

            list.Add(new SocialNetworkModel
            {
                Id = 15,
                SocialNetworkName = "Skype",
                UsersUrl = null
            });

            // All fifteen entries are returned with UsersUrl still null.
            return list;
        }
    }
}
