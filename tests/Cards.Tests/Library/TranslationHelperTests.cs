/*
 * Checks that TranslationHelper looks texts up in the culture the app selects. Setting
 * AppSettings.SettingsCulture or the thread culture switches the language. A key with no Russian
 * text falls back to English, and an unknown key gives null.
 */
using CardsPCL;
using CardsPCL.Localization;
using Xunit;

namespace Cards.Tests.Library
{
    public class TranslationHelperTests : LibraryTest
    {
        [Fact]
        public void TextsFollowTheAppCulture()
        {
            var english = TranslationHelper.GetString("checkInternetConnection");
            Assert.Matches("^[A-Za-z .,']+$", english);

            // Setting the app's own culture setting is enough to switch the language, without
            // SetCulture.
            AppSettings.SettingsCulture = new System.Globalization.CultureInfo("ru");
            var russian = TranslationHelper.GetString("checkInternetConnection");
            Assert.Matches("[А-Яа-я]", russian);
            // The StringNames constant names the same key as the literal string.
            Assert.Equal(TranslationHelper.GetString(StringNames.CheckInternetConnection), russian);
            Assert.Equal("ru", AppSettings.SettingsCulture.Name);
        }

        [Fact]
        public void KeyWithoutRussianTextFallsBackToEnglish()
        {
            // The English text is read before the culture is switched, so it can be compared
            // afterwards.
            var english = TranslationHelper.GetString("soonCorpUrl");
            SetCulture("ru-RU");
            Assert.False(string.IsNullOrEmpty(english));
            Assert.Equal(english, TranslationHelper.GetString("soonCorpUrl"));
            // An unknown key returns null instead of throwing.
            Assert.Null(TranslationHelper.GetString("noSuchKey"));
        }
    }
}
