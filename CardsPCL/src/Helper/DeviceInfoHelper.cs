/*
 * Builds two display lines about the device: a translated model label followed by manufacturer and
 * model, and a translated OS label followed by the platform and a major.minor version such as
 * 14.2.
 */
using System;
using System.Text;
using CardsPCL.Localization;
using CommonServiceLocator;
using Xamarin.Essentials;

namespace CardsPCL.Helper
{
    public class DeviceInfoHelper
    {
        public static (string deviceModel, string platformInfo) GetModelAndVersion()
        {
            string deviceModel = TranslationHelper.GetString("infoModel") + DeviceInfo.Manufacturer + " " + DeviceInfo.Model;
            string platformInfo = TranslationHelper.GetString("infoOSVersion") + DeviceInfo.Platform + " " + DeviceInfo.Version.Major + "."
                + DeviceInfo.Version.Minor;
            return (deviceModel, platformInfo);
        }
    }
}
