/*
 * Shows a list of strings as RecyclerView rows, one dot_list_item per string, with each row's text
 * placed in its textBar view.
 */
namespace CardsAndroid.Adapters
{
    using Android.Graphics;
    using Android.Media.TV;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using AndroidX.RecyclerView.Widget;
    using System.Collections.Generic;

    public class DotListAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Replacing or editing this list does not notify the adapter; ItemCount and binding read
        /// it directly.
        /// </summary>
        public List<string> TextItems { get; set; }

        public DotListAdapter(List<string> textItems)
        {
            TextItems = textItems;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dot_list_item, parent, false);
            return new DotListViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var textItem = TextItems[position];

            // The cast relies on OnCreateViewHolder producing only DotListViewHolder rows.
            var textBar = (holder as DotListViewHolder).TextViewItem;
            textBar.Text = textItem;
        }

        public override int ItemCount => TextItems.Count;
    }

    public class DotListViewHolder : RecyclerView.ViewHolder
    {
        public TextView TextViewItem { get; }

        public DotListViewHolder(View itemView) : base(itemView)
        {
            // The TextView is looked up once per holder and reused on every bind.
            TextViewItem = itemView.FindViewById<TextView>(Resource.Id.textBar);
        }
    }

}
