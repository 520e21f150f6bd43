/*
 * Feeds the card list of CardsListFragment by binding each QrModelAndroid in QrsList into a
 * QrViewHolder. Each bind shows the QR code, the contact texts, the avatar, the company logo and
 * the card's flip side. Images and backgrounds are reset on every bind because holders are
 * recycled. The flip side comes from the fragment's static CardStatusList. OnShareClick sends a
 * card's link as plain text and stores the position in the static CurrentPosition.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Activities;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsAndroid.ViewHolders;
using CardsPCL;
using CardsPCL.Localization;
using CardsPCL.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using AndroidUri = Android.Net.Uri;

namespace CardsAndroid.Adapters
{
    public class QrAdapter : RecyclerView.Adapter
    {
        private readonly CardsListFragment _context;

        /// <summary>
        /// Has to be assigned before items can show; while it is null, ItemCount reports 0.
        /// </summary>
        public List<QrModelAndroid> QrsList { get; set; }

        public QrAdapter(CardsListFragment context)
        {
            _context = context;
        }

        public void OnShareClick(int position)
        {
            // The position is stored before the empty-URL check, so it is updated even when
            // nothing is shared.
            CardsListFragment.CurrentPosition = position;

            AndroidUri uri = AndroidUri.Parse(QrsList[position]?.Url ?? string.Empty);
            string name = QrsList[position]?.Person?.FirstName;
            string surname = QrsList[position]?.Person?.LastName;

            // A null card or null Url is parsed from an empty string, and sharing is then skipped.
            if (string.IsNullOrEmpty(uri.ToString()))
            {
                return;
            }

            // Name and surname may be null; the message is built for the current culture.
            string sharingTextMessage = SharingService.CombineTextMsgForSharing(name, surname, uri.ToString(), CultureInfo.CurrentCulture);

            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.PutExtra(Intent.ExtraText, sharingTextMessage);

            _context.StartActivity(Intent.CreateChooser(sendIntent, TranslationHelper.GetString("share")));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            QrViewHolder qrViewHolder = (QrViewHolder)holder;

            qrViewHolder.CompanyLogoIv.Background = null;

            QrModelAndroid card = QrsList[position];

            // A null entry returns early, so apart from the cleared logo background the holder
            // keeps its previous card's views.
            if (card == null)
            {
                return;
            }

            qrViewHolder.QrIv.SetImageBitmap(card.QrImage);
            qrViewHolder.NameOnCard.Text = card.FullName;
            qrViewHolder.PositionOnCard.Text = card.PositionOnCard;
            qrViewHolder.PhoneOnCard.Text = card.PhoneOnCard;
            qrViewHolder.EmailOnCard.Text = card.EmailOnCard;

            SetPhoto(card, qrViewHolder);
            qrViewHolder.SocialMediaIconsVisiabilityCheck(card);

            if (card?.LogoImage?.Bitmap != null)
            {
                qrViewHolder.CompanyLogoIv.SetImageBitmap(QrsList[position].LogoImage.Bitmap);
            }
            else
            {
                // The placeholder is set as the background, which is why the background is cleared
                // at the start of every bind; a logo bitmap from an earlier card is cleared too.
                qrViewHolder.CompanyLogoIv.SetImageBitmap(null);
                qrViewHolder.CompanyLogoIv.SetBackgroundResource(Resource.Drawable.defaultCompanyLogoIc);
            }

            // A duration of 0 makes Start or Reverse jump straight to the stored flip state
            // without visible motion; 600 ms is restored afterwards for later flips.
            qrViewHolder.FlipAnimator.SetDuration(0);
            // A card with no status entry, or a null status list, is shown unflipped.
            CardStatusModel cardStatus = CardsListFragment.CardStatusList?.Find(x => card.Id == x.CardId);

            if (cardStatus != null && cardStatus.IsFlipped)
            {
                qrViewHolder.FlipAnimator.Start();
            }
            else
            {
                qrViewHolder.FlipAnimator.Reverse();
            }

            qrViewHolder.FlipAnimator.SetDuration(600);
        }

        /// <summary>
        /// Sets the photo only when a bitmap exists. Otherwise the avatar view is cleared, so a
        /// recycled holder does not keep an earlier card's photo.
        /// </summary>
        private static void SetPhoto(QrModelAndroid card, QrViewHolder qrViewHolder)
        {
            if (card?.PhotoImage?.Bitmap == null)
            {
                qrViewHolder.AvatarOnCard.SetImageBitmap(null);
                return;
            }

            qrViewHolder.AvatarOnCard.SetImageBitmap(card.PhotoImage.Bitmap);
            ImageViewHelper.CurveCornersOnCard(qrViewHolder.AvatarOnCard);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new QrViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.brasanix_frame, parent, false), _context, this);
        }

        public override int ItemCount
        {
            get
            {
                try
                {
                    // The catch returns 0 when QrsList is null, so an adapter without data shows
                    // an empty list.
                    return QrsList.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }
    }
}
