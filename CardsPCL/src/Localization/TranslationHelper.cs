using CardsPCL.Localization.BrasaNix;

namespace CardsPCL.Localization
{
    public static class TranslationHelper
    {
        /// <summary>The text of a key in the current UI culture (Russian for "ru", English otherwise).</summary>
        public static string GetString(string key) => Resources.ResourceManager.GetString(key, Resources.Culture);
    }
}
