/*
 * Sends a support email whose body is built from the user's email and the installed app's version
 * name, with a localized subject and a single fixed recipient.
 */
using Android.App;
using Android.Content.PM;
using CardsPCL;
using CardsPCL.Helper;
using CardsPCL.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CardsAndroid.Helpers
{
    public class SupportHelper
    {
        public static async Task WriteToSupport(string email)
        {
            // A flags value of 0 requests only the basic package info, which is enough to read
            // VersionName.
            PackageInfo packageInfo = Application.Context.ApplicationContext.PackageManager
                .GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
            var messageBody =
                SupportLetterBodyCreator.GetBody(email, packageInfo.VersionName);

            await EmailService.SendEmail(
                TranslationHelper.GetString("supportSubject"), messageBody, new List<string> { "help@support.example" }, null);
        }
    }
}
