using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Settings;
using CardsPCL;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Chooses the app language. The choice is stored by AppSettings and sent to the HTTP service,
    /// so screens opened afterwards and server answers use it.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : BaseActivity
    {
        private readonly LanguageItem[] _languages = { new LanguageItem("en"), new LanguageItem("ru") };
        private CheckBox[] _languageCheckBoxes;
        private bool _isUpdating;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_settings);

            _languageCheckBoxes = new[]
            {
                FindViewById<CheckBox>(Resource.Id.languageEnCheckBox),
                FindViewById<CheckBox>(Resource.Id.languageRuCheckBox)
            };

            for (var i = 0; i < _languages.Length; i++)
            {
                var language = _languages[i];
                _languageCheckBoxes[i].Text = language.Name;
                _languageCheckBoxes[i].CheckedChange += (s, e) => OnLanguageChecked(language);
            }

            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
            ShowState();
        }

        private void OnLanguageChecked(LanguageItem language)
        {
            // Setting Checked below raises CheckedChange again; those calls are ignored.
            if (_isUpdating)
            {
                return;
            }

            AppSettings.SettingsCulture = language.CultureInfo;
            _httpService.SetCulture(language.CultureInfo);
            _logger.Debug("Язык приложения изменён на {Culture}", language.CultureInfo.Name);
            ShowState();
        }

        /// <summary>
        /// Exactly one box is checked: the one of the stored culture's language, and English when
        /// the stored language is neither.
        /// </summary>
        private void ShowState()
        {
            _isUpdating = true;
            var current = AppSettings.SettingsCulture.TwoLetterISOLanguageName;
            var index = System.Array.FindIndex(_languages, x => x.CultureInfo.TwoLetterISOLanguageName == current);
            for (var i = 0; i < _languages.Length; i++)
            {
                _languageCheckBoxes[i].Checked = i == (index < 0 ? 0 : index);
            }

            _isUpdating = false;

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("settingsHeader");
            FindViewById<TextView>(Resource.Id.settingLanguageTv).Text = TranslationHelper.GetString("settingLanguage");
        }
    }
}
