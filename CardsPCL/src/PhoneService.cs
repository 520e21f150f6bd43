/*
 * Opens the device dialer for a number and turns any failure into a localized alert rather than an
 * exception.
 */
using Acr.UserDialogs;
using CardsPCL.Localization;
using System;
using Xamarin.Essentials;


namespace CardsPCL
{
    public static class PhoneService
    {
        /// <param name="number">Номер для открытия в приложении Звонилка</param>
        public static void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // An ArgumentNullException is treated as a missing number and asks the user to
                // enter one; devices without a dialer get their own message, and anything else
                // shows the exception text.
                UserDialogs.Instance.Alert(TranslationHelper.GetString("enterNumber"), TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
            }
            catch (FeatureNotSupportedException)
            {
                UserDialogs.Instance.Alert(TranslationHelper.GetString("dialingNotSupported"), TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(ex.Message, TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
            }
        }
    }
}
