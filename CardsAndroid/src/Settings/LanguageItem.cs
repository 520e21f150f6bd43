/*
 * Wraps a culture built from its name with a display label: its native name with the first letter
 * upper-cased, so "français" becomes "Français".
 */
using System.Globalization;


namespace CardsAndroid.Settings
{
    public class LanguageItem
    {

        public CultureInfo CultureInfo { get; }
        public string Name { get; }


        public LanguageItem(string cultureName)
        {
            CultureInfo = new CultureInfo(cultureName);

            var text1 = CultureInfo.NativeName.Substring(0, 1).ToUpper();
            string text2 = CultureInfo.NativeName;
            Name = text1 + text2.Substring(1, text2.Length - 1);
        }
    }
}
