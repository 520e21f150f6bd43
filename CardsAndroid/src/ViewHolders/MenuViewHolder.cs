using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace CardsAndroid.ViewHolders
{
    /// <summary>
    /// One menu entry: icon and title in a clickable row (the adapter binds the click).
    /// </summary>
    public class MenuViewHolder : RecyclerView.ViewHolder
    {
        public RelativeLayout MenuRl { get; }
        public ImageView MenuIv { get; }
        public TextView MenuTv { get; }

        public MenuViewHolder(View itemView) : base(itemView)
        {
            MenuRl = itemView.FindViewById<RelativeLayout>(Resource.Id.menuRl);
            MenuIv = itemView.FindViewById<ImageView>(Resource.Id.menuIv);
            MenuTv = itemView.FindViewById<TextView>(Resource.Id.menuTv);
        }
    }
}
