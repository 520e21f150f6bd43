/*
 * Finds each of the row's views once, when the holder is created, and keeps them as read-only
 * properties so the adapter can fill them on every bind. The two click callbacks come from the
 * adapter and are wired here, so every row built by that adapter shares the same handlers.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;

namespace CardsAndroid.ViewHolders
{
    /// <summary>
    /// One contact row: a tap on the row opens the contact, a tap on the info button its sheet.
    /// Both report the holder's current position.
    /// </summary>
    public class ContactViewHolder : RecyclerView.ViewHolder
    {
        public LinearLayout ContactLl { get; }
        public ImageView InfoBn { get; }
        public LinearLayout IncludeAdv { get; }
        public CardView CardViewContact { get; }
        public ImageView ContactImage { get; }
        public CardView CardViewContactTv { get; }
        public TextView ContactImageTv { get; }
        public TextView ContactFullNameTv { get; }
        public TextView ContactInfoCompanyTv { get; }
        public TextView ContactDateFromCreateTv { get; }
        public TextView ContactCommentTv { get; }
        public RelativeLayout DateRl { get; }
        public RelativeLayout CommentRl { get; }

        /// <summary>
        /// The handlers are attached once per holder, in the constructor. Binding the holder to
        /// another contact later therefore does not stack extra handlers.
        /// </summary>
        public ContactViewHolder(View itemView, Action<int> onClickInfo, Action<int> onClickContact) : base(itemView)
        {
            // If the layout lacks one of these ids, FindViewById returns null. For ContactLl or
            // InfoBn, that null makes the handler wiring below throw.
            ContactLl = itemView.FindViewById<LinearLayout>(Resource.Id.contactLl);
            InfoBn = itemView.FindViewById<ImageView>(Resource.Id.infoBn);
            IncludeAdv = itemView.FindViewById<LinearLayout>(Resource.Id.includeAdv);
            CardViewContact = itemView.FindViewById<CardView>(Resource.Id.cardViewContact);
            ContactImage = itemView.FindViewById<ImageView>(Resource.Id.contactImage);
            CardViewContactTv = itemView.FindViewById<CardView>(Resource.Id.cardViewContactTv);
            ContactImageTv = itemView.FindViewById<TextView>(Resource.Id.contactImageTv);
            ContactFullNameTv = itemView.FindViewById<TextView>(Resource.Id.contactFullNameTv);
            ContactInfoCompanyTv = itemView.FindViewById<TextView>(Resource.Id.contactInfoCompanyTv);
            ContactDateFromCreateTv = itemView.FindViewById<TextView>(Resource.Id.contactDateFromCreateTv);
            ContactCommentTv = itemView.FindViewById<TextView>(Resource.Id.contactCommentTv);
            DateRl = itemView.FindViewById<RelativeLayout>(Resource.Id.dateRl);
            CommentRl = itemView.FindViewById<RelativeLayout>(Resource.Id.commentRl);

            // AdapterPosition is read when the tap happens, not when the holder is built, so a
            // recycled holder reports its current row. During a pending layout or after its item
            // is removed, it is RecyclerView.NoPosition (-1), and the callbacks receive that value
            // as-is.
            ContactLl.Click += (s, e) => onClickContact(AdapterPosition);
            InfoBn.Click += (s, e) => onClickInfo(AdapterPosition);
        }
    }
}
