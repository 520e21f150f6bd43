/*
 * Opens the platform mail composer with a prepared message and an optional attachment, and reports
 * any failure as a localized alert instead of throwing. The awaited task therefore completes
 * normally even when composing fails.
 */
using Xamarin.Essentials;
using Acr.UserDialogs;
using CardsPCL.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;


namespace CardsPCL
{
    public static class EmailService
    {
        public static async Task SendEmail(string subject, string body, List<string> recipients, string pathToAttachmentFile = null)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };

                if (pathToAttachmentFile is not null)
                {
                    // The attachment path is taken relative to the app data directory, and a file
                    // that does not exist is silently left out rather than failing the send.
                    var file = Path.Combine(FileSystem.AppDataDirectory, pathToAttachmentFile);

                    if (File.Exists(file))
                    {
                        message.Attachments.Add(new(file));
                    }
                }

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Devices without mail support get a dedicated message; every other exception
                // shows its own text.
                UserDialogs.Instance.Alert(TranslationHelper.GetString("sendingEmailNotSupported"), TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(ex.Message, TranslationHelper.GetString("error"), TranslationHelper.GetString("ok"));
            }
        }
    }
}
