/*
 * Builds the side-menu screen: a localized list of menu rows plus a promotional banner that is
 * hidden for premium users, each row carrying its own click handler. ProvideFragmentView inflates
 * the layout and calls InitElements, and OnStart calls it again, so the list and banner are
 * rebuilt from the current subscription and login state whenever the fragment becomes visible.
 * Click handlers log an analytics event and then open another activity, a link, a share chooser or
 * a logout dialog. The services they query (subscription, database, HTTP, analytics) and the alert
 * builder are fields not declared in this class.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Text;
using CardsAndroid.Activities;
using CardsAndroid.Adapters;
using CardsAndroid.Fragments;
using CardsAndroid.Models;
using CardsAndroid.Helpers;
using CardsPCL.Constants;
using CardsPCL.Localization;
using Xamarin.Essentials;
using Android.Text;
using Android.Text.Style;
using Android.OS;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using AndroidX.RecyclerView.Widget;

namespace CardsAndroid.Activities
{
    public class MenuFragment : BaseFragment
    {
        #region setup

        /// <summary>
        /// Root view kept from ProvideFragmentView so OnStart can run InitElements on the same
        /// hierarchy.
        /// </summary>
        View _view;
        Android.Graphics.Typeface _tf;
        /// <summary>
        /// Banner view found in InitAdvPremium; OnStop detaches its click handler, so it must have
        /// been set by an earlier InitElements call.
        /// </summary>
        View _includeAdv;

        public override View ProvideFragmentView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.MenuFragment, parent, false);

            InitElements(_view);

            return _view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The builder is created once per fragment and reused by ShowLogOutAlert for every
            // logout prompt.
            _alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
        }

        public override void OnStart ()
		{
			base.OnStart ();
            // On first display InitElements has already run from ProvideFragmentView, so it runs
            // twice. The repeat recreates the adapter so labels that depend on premium or login
            // state are current after returning from another screen.
            InitElements(_view);
		}

		public override void OnStop ()
		{
			base.OnStop ();
            // Detached on stop and attached again by InitElements in OnStart when the fragment
            // comes back.
            _includeAdv.Click -= AdvInMenuClick;
        }
        #endregion

        #region Default methods

        void InitElements(View view)
        {
            // The font is loaded from assets on every InitElements call and shared by the title,
            // the banner text and the menu adapter.
            _tf = Android.Graphics.Typeface.CreateFromAsset(Activity.Assets, "FiraSansRegular.ttf");
            
            var rvMenu = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.rvMenu);
            var tvTitle = view.FindViewById<TextView>(Resource.Id.tvTitle);

            InitAdvPremium(view);

            tvTitle.Text = TranslationHelper.GetString("menu");
            tvTitle.SetTypeface(_tf, Android.Graphics.TypefaceStyle.Normal);

            var lm = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            rvMenu.SetLayoutManager(lm);

            var data = GetDefaultList();

            // A fresh adapter with a newly built list replaces any previous one, so no list state
            // carries over between calls.
            var menuAdapter = new MenuAdapter(_tf, data);
            rvMenu.SetAdapter(menuAdapter);

        }

        void InitAdvPremium(View view)
        {
            _includeAdv = view.FindViewById(Resource.Id.includeAdv);
            var tvAdvText = _includeAdv?.FindViewById<TextView>(Resource.Id.tvAdvText);

            var subtext = TranslationHelper.GetString("advInMenuSubtext");
            var text = TranslationHelper.GetString("advInMenuText");

            // Banner text is the main text and the subtext joined by one space, for example "Go"
            // and "Premium" give "Go Premium".
            var signature = new SpannableString(text + " " + subtext);
            var underlineSpan = new UnderlineSpan();
            // The span starts just past the joining space and runs to the end, so only the subtext
            // is underlined; with "Go Premium" that covers characters 3 to 10, the word "Premium".
            signature.SetSpan(underlineSpan, text.Length + 1, signature.Length(), SpanTypes.ExclusiveExclusive);

            tvAdvText.TextFormatted = signature;
            tvAdvText.SetTypeface(_tf, Android.Graphics.TypefaceStyle.Normal);
            
            // Premium users never see the banner, but its click handler is still attached below.
            _includeAdv.Visibility = _subscriptionService.IsPremium ? ViewStates.Gone : ViewStates.Visible;

            SubscribeAdvOnClick(_includeAdv);
        }

        void SubscribeAdvOnClick(View adv)
        {
            // Removing before adding keeps exactly one AdvInMenuClick subscription even though
            // InitElements can run several times while the fragment stays alive.
            adv.Click -= AdvInMenuClick;
            adv.Click += AdvInMenuClick;
        }


        void AdvInMenuClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("click_advertisement_in_menu");

            var intent = new Intent(Activity, typeof(PremiumActivity));
            StartActivity(intent);
        }

        #endregion

        #region Menu click logic

        /// <summary>
        /// Ten fixed rows in display order. The premium and login rows choose their label from the
        /// current state, and the last row alone sets a Color.
        /// </summary>
        List<MenuModel> GetDefaultList()
        {
            var list = new List<MenuModel>
            {
                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("createCard"),
                            Image =  Resource.Drawable.g5_plus_white,
                            OnClick = CreateClick
                        },


                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("corp"),
                            Image =  Resource.Drawable.g5_com_white,
                            OnClick = CorpClick
                        },


                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("shop"),
                            Image =  Resource.Drawable.g5_shop_white,
                            OnClick = OrderNfcClick
                        },

                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("friend"),
                            Image =  Resource.Drawable.g5_gift,
                            OnClick = InviteClick
                        },

                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("partner"),
                            Image =  Resource.Drawable.g5_earth,
                            OnClick = PartnerClick
                        },

                        new MenuModel()
                        {
                            MenuName = _subscriptionService.IsPremium ? TranslationHelper.GetString("premium") : TranslationHelper.GetString("buyPremium"),
                            Image =  Resource.Drawable.g5_gold_card,
                            OnClick = PremiumClick
                        },

                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("settingsHeader"),
                            Image = Resource.Drawable.g5_gear_white,
                            OnClick = SettingsClick
                        },


                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("supportTv"),
                            Image = Resource.Drawable.g5_question,
                            OnClick = SupportClick
                        },

                        new MenuModel()
                        {
                            MenuName = TranslationHelper.GetString("aboutApp"),
                            Image = Resource.Drawable.g5_info,
                            OnClick = AboutClick
                        },

                        new MenuModel()
                        {
                            MenuName = _databaseMethods.UserExists() ? TranslationHelper.GetString("logout") : TranslationHelper.GetString("enter"),
                            Image = Resource.Drawable.g5_enter,
                            Color = Activity.GetColorStateList(Resource.Color.colorAccent),
                            OnClick = LoginRlClick
                        },
            };

            // Non-corporate accounts get one extra row, making eleven.
            if (!_subscriptionService.IsCorporate)
            {
                AddGetCardRow(list);
            }

            return list;
        }

        void AddGetCardRow(List<MenuModel> list)
        {
            var menuModel = new MenuModel()
            {
                MenuName = TranslationHelper.GetString("getCard"),
                Image = Resource.Drawable.g5_get_card,
                OnClick = OnGetCardClick
            };

            // The insertion point is found by comparing translated labels, which relies on
            // GetString returning the same text for "createCard" as when the list was built. If no
            // row matches, the Get Card row is silently not added.
            var index = list.FindIndex(item => item.MenuName == TranslationHelper.GetString("createCard"));
            if (index != -1)
            {
                // With "createCard" at index 0, the new row goes to index 1, directly under it.
                list.Insert(index + 1, menuModel);
            }
        }

        void OnGetCardClick(object sender, EventArgs e)
        {
            _analytics.LogEvent("click_get_card_in_menu");

            // Non-premium users are sent to the premium screen instead of the link, and the link
            // opens only for premium users.
            if (!_subscriptionService.IsPremium)
            {
                OpenPremium();

                return;
            }

            GeneralActions.OpenLink(Activity, "https://cardsapp.example/nfc-card-free");
        }

        void OpenPremium()
        {
            var intent = new Intent(Activity, typeof(PremiumActivity));
            StartActivity(intent);
        }

        void SettingsClick(object s, EventArgs e)
        {
            _analytics.LogEvent("open_settings_from_menu");

            Intent myIntent = new Intent(Activity, typeof(SettingsActivity));
            StartActivity(myIntent);
        }

        void PremiumClick(object s, EventArgs e)
        {
            _analytics.LogEvent("open_premium_page_from_menu");

            OpenPremium();
        }

        void LoginRlClick(object s, EventArgs eventArgs)
        {
            // With no stored user the row acts as a login entry: the origin is recorded before
            // onboarding opens. Otherwise it asks for logout confirmation.
            if (!_databaseMethods.UserExists())
            {
                _databaseMethods.InsertLoginedFrom("from_slide_menu");
                Activity.StartActivity(typeof(OnBoardingActivity));
            }
            else
            {
                ShowLogOutAlert();
            }

        }

        void ShowLogOutAlert()
        {
            // The event is logged when the confirmation dialog is shown, before the user chooses,
            // so cancelling still counts.
            _analytics.LogEvent("log_out_from_app");

            var title = TranslationHelper.GetString("logoutRequest");
            var leftButton = TranslationHelper.GetString("cancel");
            var rightButton = TranslationHelper.GetString("logout");

            // The left button does nothing and only closes the dialog; the right button runs
            // LogOutAction.
            var dialog = AlertTemplate.TwoButtonsAlert(_alertBuilder, title, leftButton, rightButton, AlertTemplate.EmptyAction, LogOutAction);
            dialog.Show();
        }

        void LogOutAction(object s, Android.Content.DialogClickEventArgs e)
        {
            // The static login flag is cleared before LogOutClass.LogOut runs.
            MyCardActivity.IsLogin = false;
            LogOutClass.LogOut(Activity);
            Intent intent1 = new Intent(Activity, typeof(OnBoardingActivity));
            Activity.StartActivity(intent1);
            // Finishing the host activity removes the menu screen from the back stack, so Back
            // from onboarding does not return to it.
            Activity.Finish();
        }

        void CreateClick(object s, EventArgs e)
        {
            _analytics.LogEvent("create_business_card_from_menu");

            // Card creation needs a connection, and without one only a short toast is shown.
            if (!_httpService.IsConnected)
            {
                Toast.MakeText(Activity, TranslationHelper.GetString("connectionRequired"), ToastLength.Short)?.Show();
                return;
            }

            // Remaining card slots or the prohibition feature flag lead straight to the creation
            // screen. Only when neither applies are the premium and limit checks below reached.
            if (_subscriptionService.CardsRemaining > 0 || _subscriptionService.Features.IsProhibitionCorporateCardData)
            {
                Activity.StartActivity(typeof(CreatingCardActivity));
                return;
            }

            // With no slots left, a non-premium user is offered the premium splash rather than a
            // limit message.
            if (!_subscriptionService.IsPremium)
            {
                Activity.StartActivity(typeof(PremiumSplashActivity));
                return;
            }

            if (_subscriptionService.Features.IsProhibitionCorporateCardData)
            {
                Toast.MakeText(Activity, TranslationHelper.GetString("isProhibitionCreate"), ToastLength.Short)?.Show();
                return;
            }

            // Reached by a premium user with zero cards remaining.
            Toast.MakeText(Activity, TranslationHelper.GetString("cardsLimitHasBeenReached"), ToastLength.Short)?.Show();

        }

        void CorpClick(object s, EventArgs e)
        {
            _analytics.LogEvent("create_cards_for_employees_from_menu");
            GeneralActions.OpenLink(Activity, TranslationHelper.GetString("corpUrlMenu"));
        }

        void PartnerClick(object s, EventArgs e)
        {
            _analytics.LogEvent("create_cards_for_partners_from_menu");
            GeneralActions.OpenLink(Activity, TranslationHelper.GetString("partnerUrl"));
        }

        void InviteClick(object s, EventArgs e)
        {
            _analytics.LogEvent("invite_friend");

            // The localized invite text is used as a format string and the stored user id is
            // placed into it; an empty id is used when none is stored. The result is parsed as a
            // URI and shared as plain text.
            var uri = Android.Net.Uri.Parse(string.Format(TranslationHelper.GetString("inviteFriend"), Preferences.Get(PreferencesNames.UserId, string.Empty)));

            var intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, uri?.ToString());
            // The chooser lets the user pick the sharing app, with a localized title.
            Activity.StartActivity(Intent.CreateChooser(intent, TranslationHelper.GetString("share")));
        }
        void OrderNfcClick(object s, EventArgs e)
        {
            _analytics.LogEvent("open_smart_things_shop_from_menu");
            GeneralActions.OpenLink(Activity, "https://cardsapp.example/shop?utm_source=app_shop_menu");
        }

        void AboutClick(object s, EventArgs e)
        {
            _analytics.LogEvent("open_about_app_from_menu");

            Activity.StartActivity(typeof(AboutActivity));
        }


        /// <summary>
        /// async void because it is an event handler; any exception from WriteToSupport is not
        /// observed by a caller.
        /// </summary>
        async void SupportClick(object s, EventArgs e)
        {
            _analytics.LogEvent("write_to_help_from_menu");
            // The account email is passed only when a user exists, otherwise an empty string.
            await SupportHelper.WriteToSupport(_databaseMethods.UserExists() ? _databaseMethods.GetAccountEmail() : "");
        }
        #endregion
    }
}
