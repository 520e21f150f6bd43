using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace CardsAndroid.ViewHolders
{
    /// <summary>
    /// One photo tile of the photo strip with its loading spinner; a tap reports the position and
    /// the tapped view.
    /// </summary>
    public class PersonalImageViewHolder : RecyclerView.ViewHolder
    {
        public ImageView ImageIv { get; }
        public ProgressBar ActivityIndicator { get; }

        public PersonalImageViewHolder(View itemView, Action<int, View> onItemClick, Color indicatorColor) : base(itemView)
        {
            ImageIv = itemView.FindViewById<ImageView>(Resource.Id.imageIv);
            ActivityIndicator = itemView.FindViewById<ProgressBar>(Resource.Id.activityIndicator);
            ActivityIndicator.IndeterminateDrawable?.SetColorFilter(indicatorColor, PorterDuff.Mode.Multiply);

            ImageIv.Click += (s, e) => onItemClick(AdapterPosition, ImageIv);
        }
    }
}
