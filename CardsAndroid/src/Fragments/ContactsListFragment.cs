/*
 * Shows the user's personal contacts in a RecyclerView, with a search box and two tabs: personal,
 * and corporate, which shows a promotion row. ProvideFragmentView only finds and styles the views.
 * Each OnResume reloads the contacts through ContactHelper, builds a new ContactAdapter over them,
 * re-applies any search text and binds the tab and test-button handlers, which OnPause and OnStop
 * unbind. Search filters the loaded list into _filteredContats and pushes that to the adapter. The
 * fragment implements IChangeListener and passes itself to the adapter, and OnChangeListener
 * reloads the list the same way OnResume does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Adapters;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Interfaces;
using CardsPCL;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Models;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using Serilog;
using Xamarin.Essentials;

namespace CardsAndroid.Fragments
{
	public class ContactsListFragment : BaseFragment, IChangeListener
	{
		/// <summary>
		/// Full list from the last load. It is null until the first load finishes, and an empty
		/// list after a failed one.
		/// </summary>
		private List<AccountContact> _contacts;
		/// <summary>
		/// Result of the latest search, rebuilt on each text change.
		/// </summary>
		private List<AccountContact> _filteredContats;
		private RecyclerView _contactRecyclerView;
		private RelativeLayout _corporateBtn;
		private RelativeLayout _personalBtn;
		private TextView _mainPersonalTv;
		private TextView _mainCorporateTv;
		private ImageView _personalIv;
		private ImageView _corporateIv;
		private TextView _emptyMainTv;
		private TextView _emptyTitleTv;
		private LinearLayout _emptyRow;
		private ProgressBar _activityIndicator;
		/// <summary>
		/// Replaced by a new instance in every InitUi, so anything set on it, such as the
		/// non-premium ToggleMode, is applied again on each refresh.
		/// </summary>
		private ContactAdapter _contactAdapter;
		private EditText _searchEt;
		private TextView _mainTextTv;
		private LinearLayout _loadingLl;
		private ImageView _cancelIv;
		private RelativeLayout _searchRl;
		private RelativeLayout _corporateRowRl;
		private TextView _headerTv;
		private Button _testButton;
		
		public override View ProvideFragmentView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_contact_personal, parent, false);
			InitElements(view);
			return view;
		}
		
		public override async void OnResume()
		{
			base.OnResume();
			// OnResume is async void: handlers are bound once the load finishes, so taps during
			// the first load do nothing.
			await RefreshDataAsync();
			// The search text left from before the pause is filtered again over the freshly built
			// adapter, which starts with the full list.
			CheckOnFilter();
			BindHandlers();
		}

		/// <summary>
		/// Handlers are unbound on both pause and stop; BindHandlers attaches them again on the
		/// next resume.
		/// </summary>
		public override void OnPause()
		{
			base.OnPause();
			UnbindHandlers();
		}

		public override void OnStop()
		{
			base.OnStop();
			UnbindHandlers();
		}

		private void InitElements(View view)
		{
			InitLoading(view);
			InitHeader(view);
			InitSwitchButtons(view);
			InitSearchField(view);
			_contactRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.contact_recycle_view);
			_contactRecyclerView.Visibility =  ViewStates.Visible;
			InitEmptyText(view);
			InitCorporateInfo(view);
		}

		/// <summary>
		/// The promotion row starts hidden; ClickCorp shows it when the corporate tab is picked.
		/// </summary>
		private void InitCorporateInfo(View view)
		{
			_corporateRowRl = view.FindViewById<RelativeLayout>(Resource.Id.corporate_advertising);
			_corporateRowRl.Visibility = ViewStates.Gone;
			InitCorporateImageView(view);
			InitCorporateTextView(view);
			InitTestButton(view);
		}

		private void InitTestButton(View view)
		{
			_testButton = view.FindViewById<Button>(Resource.Id.btn_test);
			_testButton.Text = TranslationHelper.GetString("testCorporate");
		}

		private void InitCorporateTextView(View view)
		{
			var textView = view.FindViewById<TextView>(Resource.Id.corporate_tv);
			textView.Text = TranslationHelper.GetString("corporateAdvertisingText");
			textView.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}

		/// <summary>
		/// Any culture name containing "en", such as "en-US", picks the English image; every other
		/// culture gets the default one.
		/// </summary>
		private static void InitCorporateImageView(View view)
		{
			var imageView = view.FindViewById<ImageView>(Resource.Id.corporate_iv);
			imageView.SetBackgroundResource(AppSettings.SettingsCulture.Name.Contains("en") ? Resource.Drawable.corporate_img_en : Resource.Drawable.corporate_img);
		}
		
		/// <summary>
		/// Logs the same analytics event as the personal tab, then opens the link held in the
		/// soonCorpUrl translation.
		/// </summary>
		private void OnClickTestButton(object sender, EventArgs arg)
		{
			_analytics.LogEvent("click_contact_tab_in_fragment", true, false);
			GeneralActions.OpenLink(Activity, TranslationHelper.GetString("soonCorpUrl"));
		}

		/// <summary>
		/// The loading overlay is visible from the start and is hidden only when RefreshDataAsync
		/// completes. A failure to tint the spinner is logged and does not stop setup.
		/// </summary>
		private void InitLoading(View view)
		{
			_mainTextTv = view.FindViewById<TextView>(Resource.Id.loading_main);
			_loadingLl = view.FindViewById<LinearLayout>(Resource.Id.loading);
			_activityIndicator = view.FindViewById<ProgressBar>(Resource.Id.default_activity_indicator);
			try
			{
				var orange = new Color(ContextCompat.GetColor(Activity, Resource.Color.bright_orange));
				_activityIndicator.IndeterminateDrawable.SetColorFilter(orange, PorterDuff.Mode.Multiply);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Проблема при выставлении цвета активити индикатора");
			}

			_loadingLl.Visibility = ViewStates.Visible;
			_mainTextTv.Text = TranslationHelper.GetString("downloadContact");
			_mainTextTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}
		
		private void InitEmptyText(View view)
		{
			_emptyRow = view?.FindViewById<LinearLayout>(Resource.Id.row_empty_contact);
			_emptyTitleTv = view.FindViewById<TextView>(Resource.Id.empty_title);
			_emptyMainTv = view.FindViewById<TextView>(Resource.Id.empty_main);
			_emptyTitleTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}

		public void CheckOnFilter()
		{
			// Setting the text runs OnSearchQueryChanged, which filters the contacts just loaded;
			// a filtered list kept from before would show deleted or outdated contacts.
			if (string.IsNullOrEmpty(_searchEt.Text)) return;
			_searchEt.Text = _searchEt.Text;
		}
		
		/// <summary>
		/// Without a connection nothing is loaded and the overlay keeps whatever state it had.
		/// Otherwise the overlay covers both the load and the adapter rebuild and is hidden after
		/// both.
		/// </summary>
		private async Task RefreshDataAsync()
		{
			if (!ConnectionHelper.ConnectionCheck(Activity)) return;
			
			_loadingLl.Visibility = ViewStates.Visible;
			await LoadContacts();
			InitUi();
			_loadingLl.Visibility = ViewStates.Gone;
		}

		private void InitHeader(View view)
		{
			_headerTv = view.FindViewById<TextView>(Resource.Id.toolbar_title);
			_headerTv.Text = TranslationHelper.GetString("сontactHeaderMain");
			_headerTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}

		/// <summary>
		/// The cancel icon clears the query. Every text change, including text set from code, runs
		/// OnSearchQueryChanged.
		/// </summary>
		private void InitSearchField(View view)
		{
			_searchRl = view?.FindViewById<RelativeLayout>(Resource.Id.search_rl);
			_cancelIv = view.FindViewById<ImageView>(Resource.Id.cancel_icon);
			TextInputLayout tilSearch = view.FindViewById<TextInputLayout>(Resource.Id.til_search);
			_searchEt = view.FindViewById<EditText>(Resource.Id.et_search);
			
			tilSearch.Hint = TranslationHelper.GetString("search");
			_cancelIv.Click += (sender, e) => { OnClearField(_searchEt); };
			_searchEt.TextChanged += OnSearchQueryChanged;
			_searchRl.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Ignores changes before the first load. It restores the list view, then keeps contacts
		/// whose first, last or company name contains the lowered, trimmed query. A null name
		/// counts as no match, and an empty query keeps everyone. For example, " AN " becomes "an"
		/// and matches a company name "Plan". With no matches, the list is swapped for the empty
		/// row, which shows the not-found text without its title.
		/// </summary>
		private void OnSearchQueryChanged(object sender, TextChangedEventArgs e)
		{
			if (_contacts == null)
				return;
			
			_contactRecyclerView.Visibility = ViewStates.Visible;
			_emptyRow.Visibility = ViewStates.Gone;	
			
			var searchText = e.Text.ToString().ToLower().Trim();
			_cancelIv.Visibility = string.IsNullOrEmpty(searchText) ? ViewStates.Invisible : ViewStates.Visible;
			_filteredContats = _contacts.Where(contact =>
					(contact.FirstName?.ToLower().Contains(searchText) ?? false) ||
					(contact.LastName?.ToLower().Contains(searchText) ?? false) ||
					(contact.CompanyName?.ToLower().Contains(searchText) ?? false))
				.ToList();
				
			UpdateAdapter(_filteredContats);

			if (_filteredContats.Count == 0)
			{
				_contactRecyclerView.Visibility = ViewStates.Gone;
				_emptyRow.Visibility = ViewStates.Visible;
				_emptyTitleTv.Visibility = ViewStates.Gone;
				_emptyMainTv.Text = TranslationHelper.GetString("сantFindContact");
			}
		}
		
		/// <summary>
		/// Setting the text runs OnSearchQueryChanged with an empty query; after that, the full
		/// list is pushed to the adapter directly.
		/// </summary>
		private void OnClearField(EditText searchEt)
		{
			searchEt.Text = string.Empty;
			_cancelIv.Visibility = ViewStates.Invisible;
			_filteredContats.Clear();
			UpdateAdapter(_contacts);
		}
		
		/// <summary>
		/// Sets up a vertical list over _contacts and writes the contact count into the personal
		/// tab text. Users without premium get the adapter's toggled mode and no search box. An
		/// empty list switches to the empty state.
		/// </summary>
		private void InitUi()
		{
			var layoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
			_contactRecyclerView.SetLayoutManager(layoutManager);
			_contactAdapter = new ContactAdapter(Activity, _contacts, Activity.SupportFragmentManager, this, _logger);
			_contactRecyclerView.SetAdapter(_contactAdapter);
			_mainPersonalTv.Text = string.Format(TranslationHelper.GetString("self_contact_main"), _contacts.Count) ?? "";
			if (!_subscriptionService.IsPremium)
			{
				SetPremiumVisible();
			}

			if (_contacts.Count == 0)
			{
				SetEmptyText();
			}
		}

		/// <summary>
		/// ClickCorp(false) runs first because it hides the empty row and shows the list and search
		/// box. The lines after it then override those settings for the empty state.
		/// </summary>
		private void SetEmptyText()
		{
			ClickCorp(false);
			_searchRl.Visibility = ViewStates.Gone;
			_contactRecyclerView.Visibility = ViewStates.Gone;
			_emptyRow.Visibility = ViewStates.Visible;
			_emptyTitleTv.Text = TranslationHelper.GetString("contactIsNull");
			_emptyMainTv.Text = TranslationHelper.GetString("contactMainNull");
		}

		private void SetPremiumVisible()
		{
			_contactAdapter.ToggleMode();
			_searchRl.Visibility = ViewStates.Gone;
		}
		
		private void InitSwitchButtons(View view)
		{
			InitPersonalButton(view);
			InitCorpButton(view);
		}

		private void InitCorpButton(View view)
		{
			_corporateBtn = view.FindViewById<RelativeLayout>(Resource.Id.rl_corp);
			_mainCorporateTv = view.FindViewById<TextView>(Resource.Id.corp_contact_main);
			_corporateIv = view.FindViewById<ImageView>(Resource.Id.iv_corp);
			var cornerTv = view.FindViewById<TextView>(Resource.Id.corner_tv);

			cornerTv.Text = TranslationHelper.GetString("soonTitle");
			_mainCorporateTv.Text = TranslationHelper.GetString("corp_contact_main");
			cornerTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
			_mainCorporateTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}

		private void InitPersonalButton(View view)
		{
			_personalBtn = view.FindViewById<RelativeLayout>(Resource.Id.rl_personal);
			_mainPersonalTv = view.FindViewById<TextView>(Resource.Id.main_personal_contact_tv);
			_personalIv = view.FindViewById<ImageView>(Resource.Id.iv_personal);
			_mainPersonalTv.SetTypeface(Typefaces.GetFiraSansRegular(Activity), TypefaceStyle.Normal);
		}

		private void BindHandlers()
		{
			// A load that ends after a pause binds here too, so what is bound goes first and a
			// tap never runs twice.
			UnbindHandlers();
			_corporateBtn.Click += OnClickCorp;
			_personalBtn.Click += OnClickPersonal;
			_testButton.Click += OnClickTestButton;
		}

		private void UnbindHandlers()
		{
			_corporateBtn.Click -= OnClickCorp;
			_personalBtn.Click -= OnClickPersonal;
			_testButton.Click -= OnClickTestButton;
		}

		/// <summary>
		/// Switches back to the personal tab, reloads, and pushes the full list, so the list shows
		/// unfiltered whatever the search box still holds.
		/// </summary>
		private async void OnClickPersonal(object sender, EventArgs arg)
		{
			_analytics.LogEvent("click_contact_tab_in_fragment", true, false);
			ClickCorp(false);
			await RefreshDataAsync();
			UpdateAdapter(_contacts);
		}

		private void OnClickCorp(object sender, EventArgs arg)
		{
			_analytics.LogEvent("click_corp_tab_in_contact_fragment", true, false);
			ClickCorp(true);
		}

		/// <summary>
		/// true selects the corporate tab: its background becomes the tab drawable, and the
		/// personal tab turns white with the inactive icon. The list and search box hide and the
		/// promotion row shows; false does the reverse. SetBackgroundResource accepts both the
		/// drawable ids and the colour ids used here.
		/// </summary>
		private void ClickCorp(bool isClick)
		{
			var corpColor = isClick ? Resource.Drawable.corp_btn_corp : Resource.Color.white;
			var personalColor = isClick ? Resource.Color.white : Resource.Drawable.corp_btn_corp;
			var corporateVisibility = isClick ? ViewStates.Visible : ViewStates.Gone;
			var personalVisibility = isClick ? ViewStates.Gone : ViewStates.Visible;
			var personalImage = isClick ? Resource.Drawable.ic_contact_large_inactive : Resource.Drawable.contact_active;

			_corporateBtn.SetBackgroundResource(corpColor);
			_personalBtn.SetBackgroundResource(personalColor);
			_personalIv.SetBackgroundResource(personalImage);
			_contactRecyclerView.Visibility = personalVisibility;
			_searchRl.Visibility = personalVisibility;
			// Neither tab shows the empty row; SetEmptyText shows it afterwards when there are no
			// contacts.
			_emptyRow.Visibility = ViewStates.Gone;
			_corporateRowRl.Visibility = corporateVisibility;
		}
		
		/// <summary>
		/// A failed load logs the error and leaves an empty list, so InitUi shows the empty state.
		/// It also shows a snackbar anchored to the header.
		/// </summary>
		private async Task LoadContacts()
		{
			try
			{
				_contacts = await ContactHelper.GetContactsList();
			}
			catch (Exception e)
			{
				Log.Error(e, "Fail load contacts");
				_contacts = new List<AccountContact>();
				SnackbarHelper.CallSnackBar(Activity, _headerTv, TranslationHelper.GetString("errorAtLoadContactList"));
			}
		}

		/// <summary>
		/// BottomSheetFragment calls this kind of listener after a successful delete. This reloads
		/// and pushes the full list, so any search text in the box is not re-applied.
		/// </summary>
		public async void OnChangeListener()
		{
			await RefreshDataAsync();
			UpdateAdapter(_contacts);
		}
		
		/// <summary>
		/// Hands the list to the adapter and redraws every row.
		/// </summary>
		private void UpdateAdapter(List<AccountContact> contacts)
		{
			_contactAdapter.UpdateContacts(contacts);
			_contactAdapter.NotifyDataSetChanged();
		}
	}
}
