using Android.App;
using Android.Content.PM;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Adds a company to a card that has none: the same form as EditCompanyDataActivity, whose
    /// statics (CroppedResult, ChangedCompanyData, LogoId) it shares.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CompanyDataActivity : EditCompanyDataActivity
    {
        protected override string HeaderKey => "addCompanyInfo";
    }
}
