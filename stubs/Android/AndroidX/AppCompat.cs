// Stand-in of AndroidX AppCompat (Xamarin.AndroidX.AppCompat): AppCompatActivity, the AppCompat
// AlertDialog (shown through the device like the platform one) and PopupMenu (chosen with the console's `menu`).
using System;
using Android.Content;
using Android.Views;
using DeviceStandIn;

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Unlike AndroidX, this adds nothing to FragmentActivity: there is no support action bar and
    /// no AppCompat delegate.
    /// </summary>
    public class AppCompatActivity : global::AndroidX.Fragment.App.FragmentActivity { }

    public class AlertDialog : Android.App.Dialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly Android.App.AlertDialog.Builder _settings;

            public Builder(Context context)
            {
                _context = context;
                _settings = new Android.App.AlertDialog.Builder(context);
            }

            public Builder SetTitle(string title) { _settings.SetTitle(title); return this; }
            public Builder SetMessage(string message) { _settings.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { _settings.SetCancelable(cancelable); return this; }
            public Builder SetView(View view) { _settings.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _settings.SetPositiveButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _settings.SetNegativeButton(text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _settings.SetNeutralButton(text, handler); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                _settings.Build(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>A popup menu anchored to a view; while shown, the console's `menu` chooses its items.</summary>
    public class PopupMenu : Java.Lang.Object, IMenuHost
    {
        readonly DeviceMenu _menu = new DeviceMenu();

        /// <summary>
        /// The context is dropped, while AndroidX builds the popup's menu and window from it.
        /// </summary>
        public PopupMenu(Context context, View anchor) { Anchor = anchor; }

        public View Anchor { get; }
        public IMenu Menu => _menu;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => _menu.Inflate(menuRes);
        public void Show() => Menus.Popup = this;
        public void Dismiss() { if (Menus.Popup == this) Menus.Popup = null; }

        /// <summary>
        /// No AndroidX counterpart: picks an item as a tap would, and gives false while keeping the
        /// popup shown for an unknown, hidden or disabled id.
        /// </summary>
        public bool Choose(int itemId)
        {
            var item = _menu.FindItem(itemId);
            if (item == null || !item.IsVisible || !item.IsEnabled) return false;
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            return true;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}
