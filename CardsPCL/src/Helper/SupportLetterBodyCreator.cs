/*
 * Builds a support email body: two newlines, then the translated account-email label with the
 * email, the app-version label with the version, and the device model and OS lines from
 * DeviceInfoHelper.
 */
using System.Text;
using CardsPCL.Localization;
using CommonServiceLocator;

namespace CardsPCL.Helper
{
    public class SupportLetterBodyCreator
    {
        public static string GetBody(string email, string appVersion)
        {
            return GetModelInfoBodyPart(email, appVersion);
        }

        private static string GetModelInfoBodyPart(string email, string appVersion)
        {
            var bodyCollector = new StringBuilder();

            string clientInfo = $"{TranslationHelper.GetString("accountEmail")}{email}";

            string appInfo = $"{TranslationHelper.GetString("appVersion")}{appVersion}";

            var (deviceModel, platformInfo) = DeviceInfoHelper.GetModelAndVersion();

            bodyCollector.Append($"\n\n{clientInfo}\n{appInfo}\n{deviceModel}\n{platformInfo}");

            return bodyCollector.ToString();
        }
    }
}
