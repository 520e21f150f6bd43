/*
 * Hosts the main screen, where a bottom navigation bar switches fragments inside one container and
 * the card list is the home page. _currentPage records which menu item is shown. Picking that item
 * again, or a disabled one, is ignored, and back from another page returns to the cards item. On
 * create it clears a sign-in cache, adds the card list on a first launch and asks for storage
 * permission when it is missing. Until the user is authorized no page switch is allowed, and a
 * connection check runs instead.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Fragments;
using CardsPCL.Localization;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using System;
using static CardsAndroid.Activities.MapActivity;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Android.Content.PM;
using Android.App;
using CardsAndroid.Helpers;

namespace CardsAndroid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NavigationActivity : BaseActivity, NavigationBarView.IOnItemSelectedListener
    {
        /// <summary>
        /// Menu item id of the page in the container. Set to the cards id on a first launch and by
        /// every LoadFragment call.
        /// </summary>
        private int _currentPage;
        private BottomNavigationView _bottomNavigation;
        /// <summary>
        /// Set by CheckPermission once the storage prompt has been shown.
        /// </summary>
        private bool _isPermissionsRequested;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs on every creation of this activity, before any fragment is added.
            SignInCache.Clean();
            SetContentView(Resource.Layout.activity_navigation);
            AddFragmentMain(savedInstanceState);
            InitElements();

            if (!_isPermissionsRequested && !CheckStoragePermission())
            {
                CheckPermission();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Also runs on each start. SetOnItemSelectedListener replaces any earlier listener, so
            // listeners do not pile up, and the titles are set again.
            InitElements();
        }

        private void AddFragmentMain(Bundle savedInstanceState)
        {
            // A non-null bundle means the fragment manager restores the previous fragments itself,
            // so the list is added (and the cards tab recorded as the current page) only on a
            // first launch to avoid stacking a second copy.
            if (savedInstanceState is null)
            {
                FirebaseAnalyticsHelper.LogEvent("open_main_screen_from_fragment");

                var fragmentTransaction = SupportFragmentManager.BeginTransaction();
                var fragment = new CardsListFragment();
                // Add is used because the container is empty on a first launch.
                fragmentTransaction.AddToBackStack(null);
                fragmentTransaction.Add(Resource.Id.container, fragment);
                fragmentTransaction.Commit();
                _currentPage = Resource.Id.cards;
            }
        }

        /// <summary>
        /// Returning true lets the bar show the item as selected, while false keeps the previous
        /// selection.
        /// </summary>
        public new bool OnNavigationItemSelected(IMenuItem item)
        {
            if(!UserDataCache.IsAuthorize)
            {
                // The check's result is ignored; selection is refused either way.
                ConnectionHelper.ConnectionCheck(this);
                return false;
            }

            // This avoids stacking another copy of the page already shown.
            if (item.ItemId == _currentPage || !item.IsEnabled)
            {
                return false;
            }

            LoadFragment(item.ItemId);
            return true;
        }

        private void InitElements()
        {
            _bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigation);   
            _bottomNavigation.ItemIconTintList = null;
            _bottomNavigation.SetOnItemSelectedListener(this);
            _bottomNavigation.Menu.FindItem(Resource.Id.cards).SetTitle(TranslationHelper.GetString("cardMenu"));
            _bottomNavigation.Menu.FindItem(Resource.Id.analytics).SetTitle(TranslationHelper.GetString("analytic"));
            _bottomNavigation.Menu.FindItem(Resource.Id.more).SetTitle(TranslationHelper.GetString("menu"));
            _bottomNavigation.Menu.FindItem(Resource.Id.contacts).SetTitle(TranslationHelper.GetString("subscriptionContacts"));
        }

        private void LoadFragment(int id)
        {
            // Updated before the switch, so an unknown id still becomes the current page though
            // nothing is opened.
            _currentPage = id;

            switch (id)
            {
                case Resource.Id.cards:
                    FirebaseAnalyticsHelper.LogEvent("click_cards_in_navigation");
                    OpenFragment(new CardsListFragment());
                    break;
                case Resource.Id.analytics:
                    FirebaseAnalyticsHelper.LogEvent("click_analytic_in_navigation");
                    OpenFragment(new BIAnalyticsReportFragment());
                    break;
                case Resource.Id.more:
                    FirebaseAnalyticsHelper.LogEvent("click_menu_in_navigation");
                    OpenFragment(new MenuFragment());
                    break;
                case Resource.Id.contacts:
                    FirebaseAnalyticsHelper.LogEvent("click_contact_in_navigation");
                    OpenFragment(new ContactsListFragment());
                    break;
                default:
                    break;
            }
        }

        private void OpenFragment(Fragment fragmentInstance)
        {
            FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            // Replace swaps out whatever fragment is in the container, and each switch adds a back
            // stack entry.
            transaction.Replace(Resource.Id.container, fragmentInstance);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        private void CheckPermission()
        {
            ShowStoragePermission();
            _isPermissionsRequested = true;

            // BaseActivity provides the prompt and this callback. The empty action means granting
            // permission triggers nothing else here.
            OnPermissionGranted = () =>
            {
            };
        }

        public override void OnBackPressed()
        {
            if (_currentPage == Resource.Id.cards)
            {
                // On the cards page the task goes to the background instead of finishing, so the
                // activity stays alive.
                MoveTaskToBack(true);
            }
            else
            {
                // Setting the selected item goes through OnNavigationItemSelected, which loads the
                // card list.
                _bottomNavigation.SelectedItemId = Resource.Id.cards;
            }
        }
    }
}
