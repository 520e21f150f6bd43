/*
 * Holds one row's name label and passes taps on the row to a callback with the row's adapter
 * position, read at click time so it follows moves.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Helpers;
using System;
using Android.Content;

namespace CardsAndroid.ViewHolders
{
    public class CreatingCardViewHolder : RecyclerView.ViewHolder
    {
        public TextView CardNameTv { get; set; }

        public CreatingCardViewHolder(View itemView, Action<int> itemClick) : base(itemView)
        {
            CardNameTv = itemView.FindViewById<TextView>(Resource.Id.create_qr_name_item);
            itemView.Click += (object s, EventArgs e) => { itemClick(base.AdapterPosition); };
        }
    }
}
