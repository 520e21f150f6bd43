/*
 * Binds the views of one card page, which has a front side and a QR side that flip into each
 * other. The constructor looks up the views, gathers the social icons into a fixed-order list and
 * builds one 600 ms animator whose updates go to a FlipListener given both sides. Taps on the
 * front side or its edit button flip forward, and taps on the back side or its button flip back.
 * Each flip logs an event and stores the flip state in CardsListFragment.CardStatusList.
 * SocialMediaIconsVisiabilityCheck shows a card's flagged icons, capped at
 * Sizes.MaxSocialMediaIcons, and a dots icon marks the overflow.
 */
using System;
using System.Collections.Generic;

using Android.Animation;
using Android.App;
using Android.Media;
using Android.Content;
using Android.Graphics.Drawables;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Content.Res;
using Android.OS;
using Android.Net;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using CardsAndroid.Activities;
using CardsAndroid.Adapters;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsPCL.Models;
using Acr.UserDialogs;
using CardsAndroid.Analytics;
using CardsAndroid.Constants;
using Android.OS.Strictmode;
using System.Net.Http;
using CardsPCL;


namespace CardsAndroid.ViewHolders
{
    public class QrViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Used only by the two flip handlers to log which way the card was flipped.
        /// </summary>
        private protected readonly AggregateAnalytics _analytics = new AggregateAnalytics();
        public ImageView QrIv { get; set; }
        public ImageView CompanyLogoIv { get; set; }
        public TextView NameOnCard { get; set; }
        public TextView PositionOnCard { get; set; }
        public TextView PhoneOnCard { get; set; }
        public TextView EmailOnCard { get; set; }
        public ImageView AvatarOnCard { get; set; }

        public ImageView TelegaIv { get; set; }
        public ImageView VkIv { get; set; }
        public ImageView InstaIv { get; set; }
        public ImageView FbIv { get; set; }
        public ImageView WebIv { get; set; }
        public ImageView LinkedInIv { get; set; }
        public ImageView YoutubeIv { get; set; }
        public ImageView TwitterIv { get; set; }
        public ImageView TiktokIv { get; set; }
        public ImageView YandexZenIv { get; set; }
        public ImageView ViberIv { get; set; }
        public ImageView WhatsappIv { get; set; }
        public ImageView OkIv { get; set; }
        public ImageView IcqIv { get; set; }
        public ImageView TenchatIv { get; set; }
        public ImageView SkypeIv { get; set; }
        public ImageView DotsIv { get; set; }
        /// <summary>
        /// The order of this list decides which icons survive the cap: earlier visible icons stay
        /// and later ones are hidden. DotsIv is not in it, so the cap never hides it.
        /// </summary>
        public List<ImageView> SocialMediaIcons { get; }

        /// <summary>
        /// Runs from 0 to 1; Start plays it forward and Reverse plays it back from its current
        /// point. The listener receives each value.
        /// </summary>
        public ValueAnimator FlipAnimator { get; set; }

        public QrViewHolder(View itemView, CardsListFragment context, QrAdapter qrAdapter) : base(itemView)
        {
            var cardSide1 = itemView.FindViewById<RelativeLayout>(Resource.Id.swipe_hint_card);
            var cardSide2 = itemView.FindViewById<RelativeLayout>(Resource.Id.qr_fragment_qr_layout);
            var editButtonFront = itemView.FindViewById<Button>(Resource.Id.qr_card_front_edit_button);
            var editButtonBack = itemView.FindViewById<Button>(Resource.Id.qr_card_back_edit_button);

            // Must run before the list below is built, because the list takes the property values
            // as they are at that moment and would otherwise hold nulls.
            InitSocialMediaIcons(itemView);

            SocialMediaIcons = new List<ImageView>() { TelegaIv, VkIv,
                                                    InstaIv, FbIv,
                                                    WebIv, LinkedInIv,
                                                    YoutubeIv, TwitterIv,
                                                    TiktokIv, YandexZenIv,
                                                    ViberIv, WhatsappIv,
                                                    OkIv, IcqIv,
                                                    TenchatIv, SkypeIv };
            
            InitOnCardInfo(itemView);


            FlipAnimator = ValueAnimator.OfFloat(0, 1);
            FlipAnimator.SetDuration(600);
            FlipAnimator.AddUpdateListener(new FlipListener(context.Activity, cardSide1, cardSide2));

            // Marks the card at CardsListFragment.CurrentPosition as flipped, not the card at this
            // holder's own position. Find expects CardStatusList to hold an entry whose CardId
            // matches that card's Id.
            void Edit(object sender, EventArgs args)
            {
                _analytics.LogEvent("flip_to_qr");
                FlipAnimator.Start();
                CardsListFragment.CardStatusList.Find(x => x.CardId == qrAdapter.QrsList[CardsListFragment.CurrentPosition].Id).IsFlipped = true;
            }

            // Mirror of Edit: plays the flip backwards and clears the stored flipped flag for the
            // current card.
            void GoBack(object sender, EventArgs args)
            {
                _analytics.LogEvent("flip_to_front");
                FlipAnimator.Reverse();
                CardsListFragment.CardStatusList.Find(x => x.CardId == qrAdapter.QrsList[CardsListFragment.CurrentPosition].Id).IsFlipped = false;
            }

            // Each side and its edit button share one handler, so both kinds of tap give the same
            // flip, log and state change.
            cardSide1.Click += Edit;
            cardSide2.Click += GoBack;
            QrIv = itemView.FindViewById<ImageView>(Resource.Id.qr_fragment_qr);
            CompanyLogoIv = itemView.FindViewById<ImageView>(Resource.Id.qr_fragment_logo);

            editButtonFront.Click += Edit;
            editButtonBack.Click += GoBack;
        }

        /// <summary>
        /// Trace, if the limit were 4 and six flags were set: the first four visible icons in list
        /// order stay, the fifth and sixth are set Gone, the counter ends at 6 and the dots icon is
        /// shown. If four or fewer flags are set, nothing is cut and the dots stay hidden.
        /// </summary>
        public void SocialMediaIconsVisiabilityCheck(QrModelAndroid card)
        {
            VkIv.Visibility = card.SocialVisability.VkVisible ? ViewStates.Visible : ViewStates.Gone;
            InstaIv.Visibility = card.SocialVisability.InstVisible ? ViewStates.Visible : ViewStates.Gone;
            FbIv.Visibility = card.SocialVisability.FbVisible ? ViewStates.Visible : ViewStates.Gone;
            TelegaIv.Visibility = card.SocialVisability.TgVisible ? ViewStates.Visible : ViewStates.Gone;
            WebIv.Visibility = card.SocialVisability.WebVisible ? ViewStates.Visible : ViewStates.Gone;
            LinkedInIv.Visibility = card.SocialVisability.LinkedInVisible ? ViewStates.Visible : ViewStates.Gone;
            YoutubeIv.Visibility = card.SocialVisability.YoutubeVisible ? ViewStates.Visible : ViewStates.Gone;
            TwitterIv.Visibility = card.SocialVisability.TwitterVisible ? ViewStates.Visible : ViewStates.Gone;
            TiktokIv.Visibility = card.SocialVisability.TiktokVisible ? ViewStates.Visible : ViewStates.Gone;
            YandexZenIv.Visibility = card.SocialVisability.YandexZenVisible ? ViewStates.Visible : ViewStates.Gone;
            ViberIv.Visibility = card.SocialVisability.ViberVisible ? ViewStates.Visible : ViewStates.Gone;
            WhatsappIv.Visibility = card.SocialVisability.WhatsappVisible ? ViewStates.Visible : ViewStates.Gone;
            OkIv.Visibility = card.SocialVisability.OkVisible ? ViewStates.Visible : ViewStates.Gone;
            SkypeIv.Visibility = card.SocialVisability.SkypeVisible ? ViewStates.Visible : ViewStates.Gone;
            IcqIv.Visibility = card.SocialVisability.IcqVisible ? ViewStates.Visible : ViewStates.Gone;
            TenchatIv.Visibility = card.SocialVisability.TenchatVisible ? ViewStates.Visible : ViewStates.Gone;
            // Counts every flagged icon, including those the loop then hides, so after the loop it
            // equals the number of set flags.
            int visibleCounter = 0; 

            foreach (ImageView imgView in SocialMediaIcons)
            {
                if (imgView.Visibility == ViewStates.Visible)
                {
                    visibleCounter = visibleCounter + 1;
                }

                // Checked after the increment, so the icon that first pushes the count past the
                // limit is hidden too. Icons that are already Gone are set Gone again, which
                // changes nothing.
                if (visibleCounter > Sizes.MaxSocialMediaIcons)
                {
                    imgView.Visibility = ViewStates.Gone;
                }
            }

            // The dots appear only when at least one flagged icon was cut by the cap.
            DotsIv.Visibility = visibleCounter > Sizes.MaxSocialMediaIcons ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The name and position are capped at three lines and the email at two, each cut with a
        /// trailing ellipsis. The phone has no line limit.
        /// </summary>
        private void InitOnCardInfo(View itemView)
        {
            NameOnCard = itemView.FindViewById<TextView>(Resource.Id.qr_fragment_name);
            NameOnCard.SetMaxLines(3);
            NameOnCard.Ellipsize = TextUtils.TruncateAt.End;

            PositionOnCard = itemView.FindViewById<TextView>(Resource.Id.qr_fragment_position);
            PositionOnCard.SetMaxLines(3);
            PositionOnCard.Ellipsize = TextUtils.TruncateAt.End;

            PhoneOnCard = itemView.FindViewById<TextView>(Resource.Id.qr_fragment_phone);

            EmailOnCard = itemView.FindViewById<TextView>(Resource.Id.qr_fragment_email);
            EmailOnCard.SetMaxLines(2);
            EmailOnCard.Ellipsize = TextUtils.TruncateAt.End;

            AvatarOnCard = itemView.FindViewById<ImageView>(Resource.Id.qr_fragment_avatar);
        }

        /// <summary>
        /// Finds the sixteen social icons plus the dots icon. The lookup order here does not
        /// matter; only the order of SocialMediaIcons affects the cap.
        /// </summary>
        private void InitSocialMediaIcons(View itemView) {
            TelegaIv = itemView.FindViewById<ImageView>(Resource.Id.social_telegram);
            VkIv = itemView.FindViewById<ImageView>(Resource.Id.social_vk);
            InstaIv = itemView.FindViewById<ImageView>(Resource.Id.social_instagram);
            FbIv = itemView.FindViewById<ImageView>(Resource.Id.social_facebook);
            WebIv = itemView.FindViewById<ImageView>(Resource.Id.social_website);
            LinkedInIv = itemView.FindViewById<ImageView>(Resource.Id.social_linkedin);
            YoutubeIv = itemView.FindViewById<ImageView>(Resource.Id.social_youtube);
            TwitterIv = itemView.FindViewById<ImageView>(Resource.Id.social_twitter);
            TiktokIv = itemView.FindViewById<ImageView>(Resource.Id.social_tiktok);
            YandexZenIv = itemView.FindViewById<ImageView>(Resource.Id.social_zen);
            ViberIv = itemView.FindViewById<ImageView>(Resource.Id.social_viber);
            WhatsappIv = itemView.FindViewById<ImageView>(Resource.Id.social_whatapp);
            OkIv = itemView.FindViewById<ImageView>(Resource.Id.social_ok);
            IcqIv = itemView.FindViewById<ImageView>(Resource.Id.social_icq);
            TenchatIv = itemView.FindViewById<ImageView>(Resource.Id.social_tenchat);
            SkypeIv = itemView.FindViewById<ImageView>(Resource.Id.social_skype);
            DotsIv = itemView.FindViewById<ImageView>(Resource.Id.social_dots);
        }
    }
}
