// Stand-in of Google Material Components (Xamarin.Google.Android.Material): Snackbar (printed as the
// device's "[snackbar] …" line), TextInputLayout/TextInputEditText, BottomNavigationView (chosen with
// the console's `menu`) and BottomSheetDialogFragment.
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using DeviceStandIn;

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
        readonly string _text;

        Snackbar(View anchor, string text)
        {
            _text = text;
            View = new FrameLayout(anchor.Context);
        }

        /// <summary>The snackbar's own view (its background, …).</summary>
        public View View { get; }

        /// <summary>
        /// The duration is ignored and Show prints the text at once, whereas Material shows the bar
        /// for that length of time or until it is dismissed.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);
        public void Show() => Device.Print("[snackbar] " + _text);
    }
}

namespace Google.Android.Material.TextField
{
    /// <summary>A text field's frame with its floating hint.</summary>
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Hint { get; set; }

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (attributes.TryGetValue("android:hint", out var hint)) Hint = AppResources.Text(hint);
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>A bar of menu items (from the layout's app:menu); choosing one asks the listener, which may refuse it.</summary>
    public abstract class NavigationBarView : FrameLayout, IMenuHost
    {
        readonly DeviceMenu _menu = new DeviceMenu();
        IOnItemSelectedListener _listener;
        int _selected;

        protected NavigationBarView(Context context) : base(context) { }

        public IMenu Menu => _menu;
        public ColorStateList ItemIconTintList { get; set; }

        public int SelectedItemId
        {
            get => _selected;
            set { if (_menu.FindItem(value) is IMenuItem item) Select(item); }
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener) => _listener = listener;

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (!attributes.TryGetValue("app:menu", out var menu)) return;
            _menu.Inflate(AppResources.IdOfReference(menu));
            if (_menu.Size() == 0) return;
            _selected = _menu.GetItem(0).ItemId;
            _menu.GetItem(0).SetChecked(true);
        }

        public bool Choose(int itemId)
        {
            var item = _menu.FindItem(itemId);
            if (item == null || !item.IsVisible) return false;
            if (item.IsEnabled) Select(item);
            return true;
        }

        void Select(IMenuItem item)
        {
            if (_listener != null && !_listener.OnNavigationItemSelected(item)) return;
            _menu.FindItem(_selected)?.SetChecked(false);
            item.SetChecked(true);
            _selected = item.ItemId;
        }

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context) { }
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context) { }
    }
}

namespace Google.Android.Material.BottomSheet
{
    /// <summary>A dialog fragment shown as a sheet from the bottom (the device's open dialog).</summary>
    public class BottomSheetDialogFragment : AndroidX.Fragment.App.DialogFragment { }
}

// Namespaces the code names in `using` lines only.
namespace Google.Android.Material.Button { internal class Unused { } }
namespace Google.Android.Material.FloatingActionButton { internal class Unused { } }
