/*
 * Binds MenuModel items to main_page rows, giving each row a name, an icon, a typeface and a click
 * handler. The row holder is kept in _menuViewHolder only for the span of one bind.
 */
namespace CardsAndroid.Adapters
{
    using Android.Graphics;
    using Android.Views;
    using CardsAndroid.Models;
    using CardsAndroid.ViewHolders;
    using AndroidX.RecyclerView.Widget;
    using System.Collections.Generic;

    public class MenuAdapter : RecyclerView.Adapter
    {
        private readonly List<MenuModel> _menuItems;
        private MenuViewHolder _menuViewHolder;
        /// <summary>
        /// Applied with normal style to the text of every row.
        /// </summary>
        private readonly Typeface _tf;

        public override int ItemCount => _menuItems.Count;

        public MenuAdapter(Typeface tf, List<MenuModel> menuItems)
        {
            _tf = tf;
            _menuItems = menuItems;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            _menuViewHolder = (MenuViewHolder)holder;
            _menuViewHolder.MenuTv.Text = _menuItems[position].MenuName;
            // Image is a resource ID and is set as the icon's background.
            _menuViewHolder.MenuIv.SetBackgroundResource(_menuItems[position].Image);
            _menuViewHolder.MenuIv.Visibility = ViewStates.Visible;
            _menuViewHolder.MenuTv.SetTypeface(_tf, TypefaceStyle.Normal);
            // A recycled row still holds the click of the item it showed before.
            foreach (var menuItem in _menuItems) _menuViewHolder.MenuRl.Click -= menuItem.OnClick;
            // Every item's handler is removed first, so whichever one the row held, only this
            // item's OnClick stays attached.
            _menuViewHolder.MenuRl.Click += _menuItems[position].OnClick;

            // With a null Color the text color is left as the view last had it.
            if (_menuItems[position].Color != null)
            {
                _menuViewHolder.MenuTv.SetTextColor(_menuItems[position].Color);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new MenuViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.main_page, parent, false));
        }
    }
}
