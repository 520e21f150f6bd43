/*
 * Binds a list of AccountContact items into contact_info rows of a RecyclerView and sends row taps
 * either to a bottom sheet or to a contact screen. OnBindViewHolder stores the holder in
 * _viewHolder, and every private helper writes to that field, so the helpers only work during a
 * bind. Each row fills in the name, date, comment and company, plus either a downloaded photo or
 * the person's initials. When the premium flag is on, the list is cut to ten rows and position 4
 * shows a promo block. Rows past position 4 are blurred and stop taking taps: newer Android
 * versions blur the view with RenderEffect, and older ones blur the bitmaps by hand.
 */
namespace CardsAndroid.Adapters
{
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Text;
    using Android.Text.Style;
    using Android.Views;
    using Android.Widget;
    using CardsPCL.Localization;
    using CardsPCL.Models;
    using Serilog;
    using CardsAndroid.Activities;
    using CardsAndroid.Fragments;
    using CardsAndroid.Helpers;
    using CardsAndroid.Interfaces;
    using CardsAndroid.Models;
    using CardsAndroid.NativeClasses;
    using CardsAndroid.ViewHolders;
    using AndroidX.RecyclerView.Widget;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Constants = CardsAndroid.Constants;
    using AndroidX.Fragment.App;
    using Android.Content;

    public class ContactAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holds the row being bound; it is set at the start of OnBindViewHolder and read by all
        /// the private helpers, so it is stale outside a bind.
        /// </summary>
        private ContactViewHolder _viewHolder;
        private readonly Context _context;
        private List<AccountContact> _contacts;
        private readonly FragmentManager _fragmentManager;
        private readonly IChangeListener changeListener;
        private readonly ILogger _logger;

        /// <summary>
        /// Changed only by ToggleMode; it drives ItemCount, the promo block and the blur.
        /// </summary>
        private bool _isPremiumMode = false;
        /// <summary>
        /// Used for both blur axes in RenderEffect and as the radius passed to BlurHelper.
        /// </summary>
        private const float BlurRadius = 25f;

        /// <summary>
        /// With the flag on there are at most ten rows: 25 contacts give 10, and 7 contacts give 7.
        /// </summary>
        public override int ItemCount => !_isPremiumMode
            ? _contacts.Count
            : Math.Min(_contacts.Count, 10);

        public ContactAdapter(Context context,
            List<AccountContact> contacts,
            FragmentManager fragmentManager,
            IChangeListener listener,
            ILogger logger)
        {
            _context = context;
            _contacts = contacts;
            _fragmentManager = fragmentManager;
            changeListener = listener;
            _logger = logger;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            _viewHolder = (ContactViewHolder)holder;
            InitItem(position);
            if (_isPremiumMode)
            {
                SetPremium(position);
            }
            else
            {
                // The block is hidden here because a recycled holder may have shown the promo
                // while the flag was on.
                _viewHolder.IncludeAdv.Visibility = ViewStates.Gone;
            }
        }

        private void InitItem(int position)
        {
            var contact = _contacts[position];
            _viewHolder.ContactLl.Visibility = ViewStates.Visible;
            SetFullNameText(contact);
            SetDateFromCreateText(contact);
            SetCommentText(contact);
            SetCompanyInformationText(contact);
            SetImage(contact);
        }

        private void SetPremium(int position)
        {
            InitAdvPremium(position);
            SetBlur(position);
        }

        private void InitAdvPremium(int position)
        {
            var titleTextView = _viewHolder.IncludeAdv.FindViewById<TextView>(Resource.Id.titleTextView);
            var firstPartText = TranslationHelper.GetString("advInMenuSubtext");
            var secondPartText = TranslationHelper.GetString("advInContactText");
            // The translated strings are joined with the second part first; for example, a
            // 10-character second part puts the underline from index 11 to the end, covering only
            // the first part and not the space.
            var spannableString = new SpannableString(secondPartText + " " + firstPartText);
            var underlineSpan = new UnderlineSpan();
            spannableString.SetSpan(underlineSpan, secondPartText.Length + 1, spannableString.Length(),
                SpanTypes.ExclusiveExclusive);
            titleTextView.TextFormatted = spannableString;
            // Only the fifth row (position 4) shows the promo; every other row hides it, which
            // also resets recycled holders.
            _viewHolder.IncludeAdv.Visibility = position == 4 ? ViewStates.Visible : ViewStates.Gone;
            _viewHolder.IncludeAdv.Click += (sender, e) =>
            {
                OnClickPremium();
            };

        }

        private void SetBlur(int position)
        {
            try
            {
                var sdk = Build.VERSION.SdkInt;
                // Versions newer than Q blur the view with RenderEffect; older ones blur the
                // bitmaps by hand.
                if (sdk > BuildVersionCodes.Q)
                {
                    SetBlurHigherVersion(position);
                }
                else
                {
                    SetBlurLowerVersion(position);
                }
            }
            catch (Exception e)
            {
                // A failure in either path is logged and not rethrown, so binding goes on without
                // the blur.
                _logger.Error(e, "Can`t set blur on contact view");
            }

        }

        private void SetBlurHigherVersion(int position)
        {
            // Positions 0 to 4 stay readable and later positions are blurred; with ten rows, five
            // are blurred.
            if (position > 4)
            {
                EnableBlur();
            }
            else
            {
                DisableBlur();
            }
        }

        private void EnableBlur()
        {
            // Mirror tiling fills the pixels the blur reads from outside the view bounds.
            RenderEffect blurEffect =
                    RenderEffect.CreateBlurEffect(BlurRadius, BlurRadius, Shader.TileMode.Mirror);
            _viewHolder.ContactLl.SetRenderEffect(blurEffect);
            // The blurred row and its info button stop taking taps and long taps.
            DisableContact(_viewHolder.ContactLl);
            DisableContact(_viewHolder.InfoBn);
        }

        private void DisableBlur()
        {
            // Passing null removes a blur that a recycled holder may still carry.
            _viewHolder.ContactLl.SetRenderEffect(null);
            EnableContact(_viewHolder.ContactLl);
            EnableContact(_viewHolder.InfoBn);
        }

        private void SetBlurLowerVersion(int position)
        {
            if (position > 4)
            {
                EnableBlurLower(position);
            }
            else
            {
                DisableBlurLower(position);
            }
        }

        private void EnableBlurLower(int position)
        {
            // Waits on the download of this contact's photo, which is then used only in blurred
            // form.
            var image = Task.Run(async () => await NativeMethods.DownloadFromUrl(_contacts[position].Image.Url)).Result;
            // The mask2_3 drawable is decoded and blurred too, then set as the row background.
            var cardGradient = Android.Graphics.BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.mask2_3);
            var blurredImage = BlurHelper.AddBlur(_context, image.Bitmap, BlurRadius);
            var blurredGradient = BlurHelper.AddBlur(_context, cardGradient, BlurRadius);
            BitmapDrawable blurredDrawable = new BitmapDrawable(_context.Resources, blurredGradient);
            SetDrawableBlur(blurredImage, blurredDrawable);
            // Alpha 0 hides the name, company, comment, date and info button while they keep their
            // space in the layout.
            SetAlphaView(0f);
            DisableContact(_viewHolder.ContactLl);
            DisableContact(_viewHolder.InfoBn);
            // Both avatar cards, the photo card and the initials card, are hidden on these rows.
            _viewHolder.CardViewContact.Visibility = ViewStates.Gone;
            _viewHolder.CardViewContactTv.Visibility = ViewStates.Gone;
        }

        private void DisableBlurLower(int position)
        {
            // Restores the background, alpha, avatar and tap state that EnableBlurLower replaced,
            // because holders are reused between blurred and clear positions.
            _viewHolder.ContactLl.SetBackgroundResource(Resource.Drawable.bg_contact);
            SetAlphaView(1f);
            SetImage(_contacts[position]);
            EnableContact(_viewHolder.ContactLl);
            EnableContact(_viewHolder.InfoBn);
            _viewHolder.CardViewContact.Visibility = ViewStates.Visible;
            _viewHolder.CardViewContactTv.Visibility = ViewStates.Visible;
        }

        private void SetAlphaView(float value)
        {
            _viewHolder.ContactFullNameTv.Alpha = value;
            _viewHolder.ContactInfoCompanyTv.Alpha = value;
            _viewHolder.CommentRl.Alpha = value;
            _viewHolder.DateRl.Alpha = value;
            _viewHolder.InfoBn.Alpha = value;
        }

        private void SetDrawableBlur(Bitmap blurredImage, BitmapDrawable blurredDrawable)
        {
            _viewHolder.ContactLl.Background = blurredDrawable;
            _viewHolder.ContactImage.SetImageBitmap(blurredImage);
        }

        /// <summary>
        /// Turns off taps, long taps and the enabled state; EnableContact turns all three back on.
        /// </summary>
        private void DisableContact(View disableView)
        {
            disableView.Clickable = false;
            disableView.Enabled = false;
            disableView.LongClickable = false;
        }

        private void EnableContact(View enableView)
        {
            enableView.Clickable = true;
            enableView.Enabled = true;
            enableView.LongClickable = true;
        }

        private void OnClickPremium()
        {
            var activity = new Intent(_context, typeof(PremiumActivity));
            _context.StartActivity(activity);
        }

        /// <summary>
        /// NotifyDataSetChanged rebinds every row, so ItemCount, the promo block and the blur all
        /// follow the new flag.
        /// </summary>
        public void ToggleMode()
        {
            _isPremiumMode = !_isPremiumMode;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Swaps the list without notifying, so the rows change only after the next notify, such as
        /// the one from ToggleMode.
        /// </summary>
        public void UpdateContacts(List<AccountContact> newContacts)
        {
            _contacts = newContacts;
        }

        private void SetImage(AccountContact contact)
        {
            // A contact with an Image gets the downloaded photo, and one without gets initials.
            if (contact.Image != null)
            {
                SetImageContact(contact);
            }
            else
            {
                SetImageText(contact);
            }
        }

        private void SetImageContact(AccountContact contact)
        {
            try
            {
                // Waits on the download before binding continues. A failure is logged, and the
                // initials are shown instead of the image a recycled holder showed before.
                var image = Task.Run(async () => await NativeMethods.DownloadFromUrl(contact.Image.Url)).Result;
                // The photo card is shown and the initials card hidden; SetImageText does the
                // reverse.
                _viewHolder.CardViewContact.Visibility = ViewStates.Visible;
                _viewHolder.CardViewContactTv.Visibility = ViewStates.Gone;
                _viewHolder.ContactImage.SetImageBitmap(image.Bitmap);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Не удалось установить изображение");
                SetImageText(contact);
            }
        }

        private void SetImageText(AccountContact contact)
        {
            // Initials are the last name's first letter followed by the first name's; for example,
            // LastName "Xy" and FirstName "Ab" give "XA", and if both are null or empty the text
            // is empty.
            var lastName = contact.LastName != null && contact.LastName.Length > 0
                ? $"{contact.LastName?[0] ?? ' '}"
                : string.Empty;
            var firstName = contact.FirstName != null && contact.FirstName.Length > 0
                ? $"{contact.FirstName?[0] ?? ' '}"
                : string.Empty;
            _viewHolder.CardViewContact.Visibility = ViewStates.Gone;
            _viewHolder.CardViewContactTv.Visibility = ViewStates.Visible;
            _viewHolder.CardViewContactTv.CardBackgroundColor =
                Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#374354"));
            _viewHolder.ContactImageTv.Text = (lastName + firstName).Trim();
        }

        private void SetFullNameText(AccountContact contact)
        {
            _viewHolder.ContactFullNameTv.Text = GetFullName(contact);
        }

        private void SetDateFromCreateText(AccountContact contact)
        {
            // Contacts created on or before the fixed cutoff date in this line get no date row;
            // later ones show day, full month name and year in the current culture.
            if (contact.Created <= new DateTime(2021, 1, 1))
            {
                _viewHolder.DateRl.Visibility = ViewStates.Gone;
            }
            else
            {
                _viewHolder.ContactDateFromCreateTv.Text = contact.Created.ToString("dd MMMM yyyy");
                _viewHolder.DateRl.Visibility = ViewStates.Visible;
            }
        }

        private void SetCommentText(AccountContact contact)
        {
            // A null or empty description hides the comment block.
            if (string.IsNullOrEmpty(contact.Description))
            {
                _viewHolder.CommentRl.Visibility = ViewStates.Gone;
            }
            else
            {
                _viewHolder.ContactCommentTv.Text = contact.Description;
                _viewHolder.CommentRl.Visibility = ViewStates.Visible;
            }
        }

        private void SetCompanyInformationText(AccountContact contact)
        {
            // If both parts are empty the line is hidden, and the comma appears only when both are
            // present: "C" and "P" give "C, P", while only "P" gives "P".
            if (string.IsNullOrEmpty(contact.CompanyName) && string.IsNullOrEmpty(contact.Position))
            {
                _viewHolder.ContactInfoCompanyTv.Visibility = ViewStates.Gone;
            }
            else
            {
                var separator = string.IsNullOrEmpty(contact.CompanyName) || string.IsNullOrEmpty(contact.Position) ? string.Empty : ", ";
                _viewHolder.ContactInfoCompanyTv.Text = $"{contact.CompanyName ?? string.Empty}{separator}{contact.Position ?? string.Empty}";
                _viewHolder.ContactInfoCompanyTv.Visibility = ViewStates.Visible;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets OnClickInfoBn and OpenPersonalContact as callbacks that take the
            // row position.
            return new ContactViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contact_info, parent, false),
                OnClickInfoBn, OpenPersonalContact);
        }

        public void OnClickInfoBn(int position)
        {
            // Shows a bottom sheet for the tapped contact, wired to the listener passed to the
            // constructor.
            var bottomSheetContactInfoFragment = new BottomSheetFragment();
            bottomSheetContactInfoFragment.SetOnBottomSheetChangeListener(changeListener);
            bottomSheetContactInfoFragment.PersonalAccountContact = _contacts[position];
            bottomSheetContactInfoFragment.Show(_fragmentManager, bottomSheetContactInfoFragment.Tag);
        }

        private static string GetFullName(AccountContact contact)
        {
            var lastName = contact.LastName ?? string.Empty;
            var firstName = contact.FirstName ?? string.Empty;
            // Puts the last name first with one space; Trim drops that space when either part is
            // missing, and if both are missing the result is an empty string.
            return $"{lastName} {firstName}".Trim();
        }

        private void OpenPersonalContact(int position)
        {
            var activity = new Intent(_context, typeof(PersonalContactActivity));
            // Only the contact's ID is passed, under the ContactId extra name.
            activity.PutExtra(Constants.ActivityResultExtraNames.ContactId, _contacts[position].ContactID);
            _context.StartActivity(activity);
        }
    }
}
