/*
 * Finds, styles and labels the address edit texts and their input layouts on a given activity, and
 * collects the edit texts into one list. FieldsInit must be called after the activity has set a
 * layout holding these ids; until then every property is null. It finds the edit texts, applies
 * the font, finds the layouts and sets translated hints, then builds AllEditTexts. Callers use
 * that list to bind, unbind, clear or inspect every field at once.
 */
using Android.Graphics;
using Android.Widget;
using Android.App;
using Google.Android.Material.TextField;
using CardsPCL.Localization;
using System.Collections.Generic;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Holds view references only; the text lives in the views themselves.
    /// </summary>
    public class AddressFields
    {
        public EditText CountryEt { get; private set; }
        public EditText RegionEt { get; private set; }
        public EditText CityEt { get; private set; }
        public EditText DetailAddressEt { get; private set; }
        public EditText IndexEt { get; private set; }
        public EditText NotationEt { get; private set; }
        public EditText CoordsEt { get; private set; }
        public TextInputLayout CountryTil { get; private set; }
        public TextInputLayout RegionTil { get; private set; }
        public TextInputLayout CityTil { get; private set; }
        public TextInputLayout DetailAddressTil { get; private set; }
        public TextInputLayout IndexTil { get; private set; }
        public TextInputLayout NotationTil { get; private set; }
        public TextInputLayout CoordsTil { get; private set; }
        /// <summary>
        /// Null until FieldsInit runs. It holds all seven edit texts, the coordinate field
        /// included, so any loop over it also reaches that field.
        /// </summary>
        public List<EditText> AllEditTexts { get; set; }


        public void FieldsInit(Activity context)
        {
            // This loads its own copy of the font from the activity's assets.
            var typeface = Typeface.CreateFromAsset(context.Assets, "FiraSansRegular.ttf");
            // Must precede SetTypefaces, which uses these edit texts.
            FindEditTexts(context);
            SetTypefaces(typeface);
            // Must precede SetHints, which sets the hints on these layouts.
            InitTextInputLayouts(context);
            SetHints();
            AllEditTexts = new List<EditText>()
            {
                CountryEt,
                RegionEt,
                CityEt,
                DetailAddressEt,
                IndexEt,
                NotationEt,
                CoordsEt
            };
        }

        private void SetHints()
        {
            // Hints go on the input layouts rather than the edit texts, so the layouts show them
            // as their labels.
            CountryTil.Hint = TranslationHelper.GetString("country");
            RegionTil.Hint = TranslationHelper.GetString("region");
            CityTil.Hint = TranslationHelper.GetString("city");
            DetailAddressTil.Hint = TranslationHelper.GetString("detailAddress");
            IndexTil.Hint = TranslationHelper.GetString("index");
            NotationTil.Hint = TranslationHelper.GetString("notation");
            CoordsTil.Hint = TranslationHelper.GetString("coords");
        }

        private void InitTextInputLayouts(Activity context)
        {
            CountryTil = context.FindViewById<TextInputLayout>(Resource.Id.countryTil);
            RegionTil = context.FindViewById<TextInputLayout>(Resource.Id.regionTil);
            CityTil = context.FindViewById<TextInputLayout>(Resource.Id.cityTil);
            DetailAddressTil = context.FindViewById<TextInputLayout>(Resource.Id.detailAddressTil);
            IndexTil = context.FindViewById<TextInputLayout>(Resource.Id.indexTil);
            NotationTil = context.FindViewById<TextInputLayout>(Resource.Id.notationTil);
            CoordsTil = context.FindViewById<TextInputLayout>(Resource.Id.coordsTil);
        }

        private void SetTypefaces(Typeface typeface)
        {
            CountryEt.SetTypeface(typeface, TypefaceStyle.Normal);
            RegionEt.SetTypeface(typeface, TypefaceStyle.Normal);
            CityEt.SetTypeface(typeface, TypefaceStyle.Normal);
            DetailAddressEt.SetTypeface(typeface, TypefaceStyle.Normal);
            IndexEt.SetTypeface(typeface, TypefaceStyle.Normal);
            NotationEt.SetTypeface(typeface, TypefaceStyle.Normal);
            CoordsEt.SetTypeface(typeface, TypefaceStyle.Normal);
        }

        private void FindEditTexts(Activity context)
        {
            // Each lookup returns null if the id is absent from the current layout, and
            // SetTypefaces would then fail.
            CountryEt = context.FindViewById<EditText>(Resource.Id.countryEt);
            RegionEt = context.FindViewById<EditText>(Resource.Id.regionEt);
            CityEt = context.FindViewById<EditText>(Resource.Id.cityEt);
            DetailAddressEt = context.FindViewById<EditText>(Resource.Id.detailAddressEt);
            IndexEt = context.FindViewById<EditText>(Resource.Id.indexEt);
            NotationEt = context.FindViewById<EditText>(Resource.Id.notationEt);
            CoordsEt = context.FindViewById<EditText>(Resource.Id.coordsEt);
        }
    }
}
