using System;
using System.Collections.Generic;

namespace CardsPCL.Constants
{
    /// <summary>Preference keys shared by several screens.</summary>
    public static class PreferencesNames
    {
        public const string UserId = "UserId";
    }

    public static class Other
    {
        /// <summary>Subscription ids as the server sends them (personal store ones are in SolroBex Subscriptions).</summary>
        public const int FreeSubscriptionId = 1;
        public const int CardHolderSubscriptionId = 4;

        public const string UnicodeSymbolRuble = "\u20BD";

        /// <summary>4:3 camera sizes (width, height) to try, largest first.</summary>
        public static readonly IReadOnlyList<(int, int)> Camera4x3Sizes = new[] { (1920, 1440), (1600, 1200), (1440, 1080), (1280, 960), (1024, 768), (800, 600), (640, 480) };
        public const int Default4x3Width = 640;
        public const int Default4x3Height = 480;
    }

    /// <summary>Parts of the analytics report address.</summary>
    public static class UrlSubstrings
    {
        public const string ApplicationID = "?applicationID=cards";
        public const string ActionToken = "&actionToken=";
        public const string CardId = "&cardId=";
    }

    public static class AndroidDirectories
    {
        /// <summary>Folder (under the app's base path) of the cards cached for offline use.</summary>
        public const string AppOfflineQrCache = "/OfflineQrCache";
    }

    /// <summary>The server's social network ids by the names the app shows.</summary>
    public static class SocialNetworks
    {
        static readonly string[] Names = { "Facebook", "Vkontakte", "Linkedin", "Instagram", "X", "YouTube", "Telegram", "WhatsApp", "Viber", "TikTok", "Одноклассники", "Дзен", "ICQ", "TenChat", "Skype" };

        /// <summary>1-based id of the network; 0 for a name the server does not know.</summary>
        public static int GetIdBySocialMediaName(string name) =>
            Array.FindIndex(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) + 1;
    }
}
