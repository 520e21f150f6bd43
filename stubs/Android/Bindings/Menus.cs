// Stand-in of Android's menu machinery (the MenuBuilder behind IMenu/IMenuItem and MenuInflater):
// menus read from the app's Resources/menu/*.xml, and the hook by which the device console chooses
// an item of a shown popup menu or bottom navigation (`menu <itemId>`).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Views;

namespace DeviceStandIn
{
    /// <summary>A view or popup whose menu items the console can choose.</summary>
    public interface IMenuHost
    {
        IMenu Menu { get; }
        /// <summary>Chooses the item as a tap would; false when this host has no such item to choose.</summary>
        bool Choose(int itemId);
    }

    public static class Menus
    {
        /// <summary>The popup menu being shown, if any.</summary>
        public static IMenuHost Popup { get; set; }
    }

    public class DeviceMenu : Java.Lang.Object, IMenu
    {
        readonly List<DeviceMenuItem> _items = new List<DeviceMenuItem>();

        /// <summary>Adds the items of a menu resource (Resources/menu/name.xml).</summary>
        public void Inflate(int menuRes)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var e in XDocument.Load(AppResources.File("menu", menuRes)).Descendants("item"))
            {
                string Attr(string name) => (string)e.Attribute(android + name);
                var item = new DeviceMenuItem(AppResources.IdOfReference(Attr("id")), AppResources.Text(Attr("title")));
                item.SetEnabled(Attr("enabled") != "false").SetVisible(Attr("visible") != "false").SetChecked(Attr("checked") == "true");
                _items.Add(item);
            }
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new DeviceMenuItem(itemId, title);
            _items.Add(item);
            return item;
        }

        public int Size() => _items.Count;
        public IMenuItem GetItem(int index) => _items[index];
        public void Clear() => _items.Clear();
        public override string ToString() => string.Join(", ", _items.Where(i => i.IsVisible).Select(i => i.ToString()));
    }

    public class DeviceMenuItem : Java.Lang.Object, IMenuItem
    {
        public DeviceMenuItem(int itemId, string title) { ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public int IconRes { get; private set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
        public override string ToString() => $"#{AppResources.NameIn("id", ItemId)} \"{TitleFormatted}\"{(IsEnabled ? "" : " [disabled]")}{(IsChecked ? " [checked]" : "")}";
    }
}
