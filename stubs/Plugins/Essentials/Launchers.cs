// Stand-in of Xamarin.Essentials Email and PhoneDialer: what the mail and dialer apps would show is
// printed on the device ("[email] …", "[dial] tel:…"); a device without the app throws
// FeatureNotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (Device.Lacks("email")) throw new FeatureNotSupportedException("No e-mail app on this device.");
            // A null message throws here; Xamarin.Essentials accepts null and opens an empty
            // draft.
            var files = message.Attachments.Count > 0 ? " " + string.Join(" ", message.Attachments.Select(a => a.FullPath)) : "";
            Device.Print($"[email] to={string.Join(",", message.To ?? new List<string>())} subject={message.Subject} body={message.Body}{files}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            if (Device.Lacks("dialer")) throw new FeatureNotSupportedException("No dialer on this device.");
            Device.Print("[dial] tel:" + number);
        }
    }

    /// <summary>
    /// Derives from Exception here, not NotSupportedException as in Xamarin.Essentials.
    /// </summary>
    public class FeatureNotSupportedException : Exception
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    /// <summary>
    /// Derives from Exception here, not InvalidOperationException as in Xamarin.Essentials.
    /// </summary>
    public class FeatureNotEnabledException : Exception
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
