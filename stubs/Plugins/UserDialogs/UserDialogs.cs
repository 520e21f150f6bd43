// Stand-in of Acr.UserDialogs: Alert shows a one-button dialog on the device (DeviceStandIn.Device.ShowDialog).
using System;
using Android.App;
using DeviceStandIn;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceUserDialogs();

        /// <summary>
        /// Init ignores the activity here and Instance already works; in Acr.UserDialogs, Instance
        /// throws until Init is called.
        /// </summary>
        public static void Init(Activity activity) { }

        class DeviceUserDialogs : IUserDialogs
        {
            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                var dialog = new DeviceDialog { Title = title, Message = message, Positive = okText ?? "OK", OnButton = _ => { } };
                Device.Post(() => Device.ShowDialog(dialog));
                return new Closer(dialog);
            }
        }

        class Closer : IDisposable
        {
            readonly DeviceDialog _dialog;
            public Closer(DeviceDialog dialog) { _dialog = dialog; }
            public void Dispose() => Device.Post(() => Device.CloseDialog(_dialog));
        }
    }
}
