/*
 * Creates a card by name, optionally copying the data of one of the account's existing cards.
 * OnCreate wires the form, then loads the account's cards into the static Datalist, which the
 * nested adapter reads directly. The adapter remembers which row is chosen. CreateCard validates
 * the name, fetches the chosen card in full when one is selected, posts the new card, sets flags
 * on CardsListFragment and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.PropertyModels;
using CardsAndroid.ViewHolders;
using CardsPCL.Localization;
using Google.Android.Material.TextField;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Models;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// A new card: its name, and optionally an existing card of the account whose data is copied
    /// into it.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CreatingCardActivity : BaseActivity
    {
        /// <summary>
        /// The account's cards offered to copy from.
        /// </summary>
        public static List<CreatingCardModel> Datalist { get; set; } = new List<CreatingCardModel>();

        private TextInputLayout _cardNameTil;
        private TextInputEditText _cardNameEt;
        private Button _createBn;
        private ProgressBar _progressBar;
        private CreatingCardAdapter _adapter;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_creating_card);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("createNewCard");
            FindViewById<TextView>(Resource.Id.orCopyFromExistingTv).Text = TranslationHelper.GetString("orCopyFromExisting");
            _cardNameTil = FindViewById<TextInputLayout>(Resource.Id.cardNameTil);
            _cardNameTil.Hint = TranslationHelper.GetString("enterCardName");
            _cardNameEt = FindViewById<TextInputEditText>(Resource.Id.cardNameEt);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _createBn = FindViewById<Button>(Resource.Id.createBn);
            _createBn.Text = TranslationHelper.GetString("create");
            _createBn.Click += async (s, e) => await CreateCard();
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();

            _adapter = new CreatingCardAdapter();
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.cardsRv);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(_adapter);

            // Awaited last, after every view and the adapter exist, so the form is usable while
            // the list is still loading.
            await LoadCards();
        }

        private async Task LoadCards()
        {
            try
            {
                var cards = await _httpService.CardListGetAsync();
                // A null response gives an empty list. The adapter reads Datalist itself, so
                // replacing the list and calling NotifyDataSetChanged is the whole refresh.
                Datalist = cards?.Select(x => new CreatingCardModel { Id = x.Id, CardName = x.Name }).ToList()
                           ?? new List<CreatingCardModel>();
                _adapter.NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                // Without the list a card can still be created from scratch.
                _logger.Error(e, "CreatingCardActivity.LoadCards error");
            }
        }

        private async Task CreateCard()
        {
            var cardName = _cardNameEt.Text?.Trim();
            // Checks run in order and the first failure wins: connection, then an empty name after
            // trimming, then a name already used. Names are compared trimmed and ignoring case, so
            // " Work " clashes with an existing "work".
            var error = !_httpService.IsConnected ? TranslationHelper.GetString("connectionRequired")
                : string.IsNullOrEmpty(cardName) ? TranslationHelper.GetString("cardNameIncorrect")
                : Datalist.Any(x => string.Equals(x.CardName?.Trim(), cardName, StringComparison.OrdinalIgnoreCase))
                    ? TranslationHelper.GetString("cardWithThisNameExists")
                    : null;
            if (error != null)
            {
                Toast.MakeText(this, error, ToastLength.Short)?.Show();
                return;
            }

            ShowProgress(true);
            try
            {
                // Datalist keeps only id and name, so the full card is fetched before copying.
                // With no selection (-1) nothing is fetched and the card is built from the name
                // alone.
                var copiedCard = _adapter.SelectedPosition >= 0
                    ? await _httpService.CardGetAsync(Datalist[_adapter.SelectedPosition].Id)
                    : null;
                await _httpService.CardPostAsync(CreateCardModel(cardName, copiedCard));

                _firebaseAnalyticsWrapper.LogEvent("create_new_card", true, false);
                // The cards screen shows the new name at once and reloads the cards from the server.
                CardsListFragment.JustCreatedCardName = cardName;
                CardsListFragment.ShowWeHaveNotDownloadedCard = true;
                CardsListFragment.IsNeedRedraw = true;
                Finish();
            }
            catch (UnhandledServerException e)
            {
                // Server errors carry their own message, which is shown unchanged; the screen
                // stays open so the user can retry.
                Toast.MakeText(this, e.Message, ToastLength.Short)?.Show();
            }
            catch (Exception e)
            {
                _logger.Error(e, "CreatingCardActivity.CreateCard error");
                Toast.MakeText(this, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Short)?.Show();
            }
            finally
            {
                // Also runs after Finish; it only swaps view visibility back.
                ShowProgress(false);
            }
        }

        /// <summary>
        /// A copy takes the person, photos and employment of the chosen card; its company is
        /// shared, not duplicated. Without a chosen card the new card carries only its name.
        /// </summary>
        private static PostCardModel CreateCardModel(string cardName, CardsDataModel copiedCard)
        {
            // The copied card's Person object is reused and its Attachments are overwritten with
            // the gallery ids. Without a gallery Attachments becomes null, and without a copied
            // card a blank person is sent.
            var person = copiedCard?.Person ?? new PersonModel();
            person.Attachments = copiedCard?.Gallery?.Select(x => x.Id).ToList();
            // Culture is fixed to the CultureMap entry for "ru", and the card is sent as not
            // primary. CompanyID comes from Company first, then Employment.Company, and is null
            // when neither exists.
            return new PostCardModel
            {
                Name = cardName,
                Culture = CultureStrings.CultureMap["ru"],
                IsPrimary = false,
                Person = person,
                Employment = new EmploymentModel
                {
                    Position = copiedCard?.Employment?.Position,
                    Phone = copiedCard?.Employment?.Phone,
                    Email = copiedCard?.Employment?.Email,
                    CompanyID = (copiedCard?.Company ?? copiedCard?.Employment?.Company)?.Id
                }
            };
        }

        /// <summary>
        /// Hides the button while a request runs, so it cannot be tapped twice.
        /// </summary>
        private void ShowProgress(bool isShow)
        {
            _progressBar.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
            _createBn.Visibility = isShow ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// The list of cards to copy from; a tap selects a card, a second tap on it clears the
        /// choice.
        /// </summary>
        private class CreatingCardAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Index into Datalist; -1 means no card is chosen.
            /// </summary>
            public int SelectedPosition { get; private set; } = -1;

            public override int ItemCount => Datalist?.Count ?? 0;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var cardViewHolder = (CreatingCardViewHolder)holder;
                cardViewHolder.CardNameTv.Text = Datalist[position].CardName;
                // Both the selected state and the background are set on every bind, because rows
                // are recycled and would otherwise keep an old highlight.
                cardViewHolder.ItemView.Selected = position == SelectedPosition;
                cardViewHolder.ItemView.SetBackgroundResource(position == SelectedPosition ? Resource.Color.color_accent_new : Resource.Color.white);
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.creating_card_item, parent, false);
                // The view holder reports each tapped row's position back through OnItemClick.
                return new CreatingCardViewHolder(view, OnItemClick);
            }

            private void OnItemClick(int position)
            {
                // NoPosition (-1) arrives while an item is being removed.
                if (position < 0)
                {
                    return;
                }

                // With row 2 chosen, tapping 2 gives -1 and tapping 4 gives 4. The whole list is
                // rebound so the previously chosen row loses its highlight.
                SelectedPosition = SelectedPosition == position ? -1 : position;
                NotifyDataSetChanged();
            }
        }
    }
}
