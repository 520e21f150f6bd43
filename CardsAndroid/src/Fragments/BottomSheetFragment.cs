/*
 * Shows a bottom sheet of actions for one personal contact: share, save, comment (which opens the
 * edit screen), delete and call. OnCreate builds the six-entry menu list and a separate plain
 * Dialog. OnCreateView then inflates the sheet and runs each Init step with
 * PersonalAccountContact, so that property must be set before the sheet is shown, because the
 * steps read its fields. Every action dismisses the sheet. Delete then opens a confirmation in the
 * separate Dialog, and after a successful delete the registered change listener is told, so its
 * owner can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Activities;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Adapters;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsAndroid.Interfaces;
using CardsAndroid.Models;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Models;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using Newtonsoft.Json;

namespace CardsAndroid.Fragments
{
	public class BottomSheetFragment : BottomSheetDialogFragment
	{
		private readonly Serilog.ILogger _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<Serilog.ILogger>();
		
		/// <summary>
		/// Menu texts and icons, read by position: 0 share, 1 save, 2 comment, 3 delete, 4 call
		/// label, 5 call arrow icon. It is built in OnCreate, so it is null before then.
		/// </summary>
		private List<DialogModel> _dialogsModel;
		/// <summary>
		/// Confirmation dialog for delete, created in OnCreate on the host activity. It is shown
		/// after the sheet has already been dismissed, so it cannot be the sheet's own dialog.
		/// </summary>
		private Dialog _dialog;
		/// <summary>
		/// Set through SetOnBottomSheetChangeListener and may stay null, in which case a successful
		/// delete refreshes nothing.
		/// </summary>
		private IChangeListener _changeListener;
		/// <summary>
		/// Contact the sheet acts on. The Init steps read it during OnCreateView, so it must be
		/// assigned before the fragment is shown.
		/// </summary>
		public AccountContact PersonalAccountContact { get; set; }
		
		public override int Theme => Resource.Style.AppBottomSheetDialogTheme;

        /// <summary>
        /// Gives the dialog its own inflated copy of the sheet layout and clears the background of
        /// the material bottom-sheet container. The type check skips that step when the container
        /// is not found.
        /// </summary>
        public override void SetupDialog(Dialog dialog, int style)
        {
	        base.SetupDialog(dialog, style);
	        View contentView = View.Inflate(Context, Resource.Layout.bottom_sheet_fragment, null);
	        dialog.SetContentView(contentView);
	        
	        if (dialog.FindViewById(Resource.Id.design_bottom_sheet) is FrameLayout bottomSheet)
	        {
		        bottomSheet.Background = new ColorDrawable(Color.Transparent);
	        }
        }
        
		/// <summary>
		/// Runs the six Init steps in order, each with the same view and contact. Each step looks
		/// up its views by id and uses them directly, so the layout must contain every id they ask
		/// for.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var view = inflater.Inflate(Resource.Layout.bottom_sheet_fragment, container, false);
			SetStyle(StyleNoFrame, 0);
			List<Action<View, AccountContact>> actions = new List<Action<View, AccountContact>>();
			actions.Add(InitContactInfoName);
			actions.Add(InitDeleteButton);
			actions.Add(InitCommentButton);
			actions.Add(InitSaveButton);
			actions.Add(InitShareButton);
			actions.Add(InitCallButton);

			foreach (var action in actions)
			{
				action(view, PersonalAccountContact);
			}
			return view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetStyle(StyleNormal, Resource.Style.AppBottomSheetDialogTheme);
			_dialogsModel = GetDefaultList();
			_dialog = new Dialog(Activity);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Dialog dialog = base.OnCreateDialog(savedInstanceState);
			dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			return dialog;
		}
		
		/// <summary>
		/// Makes the dialog window's background transparent each time the fragment starts.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
		}
		
		private void InitCallButton(View view, AccountContact contact)
		{
			InitCallRl(view, contact);
			InitCallImageView(view);
			InitCallTextView(view);
		}

		/// <summary>
		/// Uses entry 4, which carries a label but no image.
		/// </summary>
		private void InitCallTextView(View view)
		{
			var textView = view?.FindViewById<TextView>(Resource.Id.call_with);
			textView.Text = _dialogsModel[4].MenuName;
		}

		/// <summary>
		/// Uses entry 5, which carries an image but no label.
		/// </summary>
		private void InitCallImageView(View view)
		{
			var imageView = view?.FindViewById<ImageView>(Resource.Id.phone_icon);
			imageView.SetBackgroundResource(_dialogsModel[5].Image);
		}

		/// <summary>
		/// A tap dismisses the sheet and dials the mobile number. When the number is null or empty,
		/// the row and its separator are hidden instead, though the handler is still attached.
		/// </summary>
		private void InitCallRl(View view, AccountContact contact)
		{
			var relativeLayout = view?.FindViewById<RelativeLayout>(Resource.Id.call_rl);
			var linearLayout = view?.FindViewById<RelativeLayout>(Resource.Id.line_call);

			relativeLayout.Click += (sender, args) =>
			{
				Dismiss();
				ContactHelper.CallContact(Activity, contact.MobilePhone);
			};

			if (string.IsNullOrEmpty(contact.MobilePhone))
			{
				relativeLayout.Visibility = ViewStates.Gone;
				linearLayout.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Shows the full name as the hint of a disabled input, so it reads as a label and cannot
		/// be edited or tapped.
		/// </summary>
		private void InitContactInfoName(View view, AccountContact contact)
		{
			var info = view?.FindViewById<TextInputLayout>(Resource.Id.contact_info_name);
			info.Hint = GetFullName(contact);
			info.Clickable = false;
			info.Enabled = false;
			info.LongClickable = false;
		}

		private void InitDeleteButton(View view, AccountContact contact)
		{
			var deleteIcon = view?.FindViewById<ImageView>(Resource.Id.delete_icon);
			var deleteText = view?.FindViewById<TextView>(Resource.Id.delete_text);
			var deleteRl = view?.FindViewById<RelativeLayout>(Resource.Id.delete_rl);

			deleteText.Text = _dialogsModel[3].MenuName;
			deleteIcon.SetBackgroundResource(_dialogsModel[3].Image);

			deleteRl.Click += (sender, args) => { OnDeleteContact(contact); };
		}

		/// <summary>
		/// Dismisses the sheet first, then fills a freshly inflated confirmation layout with the
		/// title, the contact's name and the delete and cancel buttons, and shows it in _dialog.
		/// </summary>
		private void OnDeleteContact(AccountContact contact)
		{
			Dismiss();
			var view = LayoutInflater.FromContext(Activity).Inflate(Resource.Layout.dialog_personal_delete, null, false);
			
			(view?.FindViewById<TextView>(Resource.Id.title_page)).Text = TranslationHelper.GetString("deleteContactDialog") ?? "";
			InitContactInfo(view, contact);
			InitDeleteBn(contact, view);
			InitCancelBn(view);
			ShowConfirmDeleteContact(view);
		}

        /// <summary>
        /// The view is set as content on every call, replacing the one from any earlier delete,
        /// then centred over a transparent window.
        /// </summary>
        private void ShowConfirmDeleteContact(View view)
        {
	        _dialog.SetContentView(view);
	        _dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
	        _dialog.Window.SetGravity(GravityFlags.Center);
	        _dialog.Show();
        }
        /// <summary>
        /// The translated text receives a line break as argument 0 and the name as argument 1.
        /// </summary>
        private void InitContactInfo(View view, AccountContact contact)
        {
	        var tvView = view?.FindViewById<TextView>(Resource.Id.contact_info);
	        var contactName = GetFullName(contact);
			tvView.Text = string.Format(TranslationHelper.GetString("deleteContactDialogText"), "\n", contactName) ?? "";
        }

        /// <summary>
        /// Joins last name, a space and first name, then trims. A missing part becomes empty, so
        /// LastName "L" with FirstName null gives "L", and both null give an empty string.
        /// </summary>
        private static string GetFullName(AccountContact contact)
        {
	        return ((contact.LastName ?? string.Empty) + " " + (contact.FirstName ?? string.Empty)).Trim();
        }

        private void InitCancelBn(View view)
        {
	        var btn = view?.FindViewById<Button>(Resource.Id.delete_cancel);
	        btn.Text = TranslationHelper.GetString("cancel2");
			btn.Click += (sender, args) => { OnCancelClick(); };
        }

        /// <summary>
        /// Each tap starts DeleteContact for this contact's id; the confirmation stays open until a
        /// delete succeeds.
        /// </summary>
        private void InitDeleteBn(AccountContact contact, View view)
        {
	        var btn = view?.FindViewById<Button>(Resource.Id.btn_delete_contact);
	        btn.Text = TranslationHelper.GetString("deleteContact");
	        btn.Click += async (sender, args) => { await DeleteContact(contact.ContactID); };
        }

        private void OnCancelClick()
        {
	        // Dismissed, not only hidden, so its window does not outlive the activity.
	        _dialog.Dismiss();
        }

        /// <summary>
        /// Sends a one-element id array and counts a true reply as deleted. A true reply, or a 409
        /// with an AlreadyDone code, notifies the listener and closes the confirmation. A false
        /// reply or any other 409 leaves it open silently. Other HTTP errors and all other
        /// exceptions show a toast and also leave it open.
        /// </summary>
        private async Task DeleteContact(int contactId)
        {
	        var contactIds = new []{contactId};
	        bool result = false;
	        try
	        {
				result = await ContactHelper.IsDeleteContact(contactIds);
	        }
	        catch (SolroBex.Common.HTTP.Exceptions.HttpServiceStatusCodeException ex)
	        {
				_logger.Error(ex, "Что-то пошло не так на сервере при обновлении контакта");

				// On 409 AlreadyDone the contact is gone already, which counts as deleted; any other
				// 409 returns below without a toast.
				if ((int)ex.StatusCode == 409)
				{
					// Contains matches any error code that includes AlreadyDone as a substring.
					result = ex.Errors.Any(x => x.Code.Contains("AlreadyDone"));
				}
				else
				{
					// Other HTTP status codes show a toast and fall through with result still false,
					// so the check below returns. The sheet is dismissed by now and has no
					// Activity, so toasts take the confirmation's context.
					Toast.MakeText(_dialog.Context, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Long)?.Show();
				}
	        }
	        catch (System.Exception ex)
	        {
				_logger.Error(ex, "Что-то пошло не так при обновлении контакта");
				Toast.MakeText(_dialog.Context, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Long)?.Show();
				return;
	        }
	        
	        if (!result) return;
	        
	        // The listener is told first so the list reloads, and only then is the confirmation
	        // dismissed.
	        NotifyAdapter();
	        _dialog.Dismiss();
        }

        /// <summary>
        /// The comment row opens the contact editor rather than a comment field.
        /// </summary>
        private void InitCommentButton(View view, AccountContact contact)
		{
			var commentIcon = view?.FindViewById<ImageView>(Resource.Id.comment_icon);
			var commentText = view?.FindViewById<TextView>(Resource.Id.comment_text);
			var commentRl = view?.FindViewById<RelativeLayout>(Resource.Id.comment_rl);

			commentText.Text = _dialogsModel[2].MenuName;
			commentIcon.SetBackgroundResource(_dialogsModel[2].Image);

			commentRl.Click += (sender, args) => { EditPersonalContact(contact); };
		}

		/// <summary>
		/// Passes the contact as JSON under EditedContactModels, plus a ContactList flag set to
		/// true, to the edit activity.
		/// </summary>
		private void EditPersonalContact(AccountContact contact)
		{
			Dismiss();
			var serializedContact = JsonConvert.SerializeObject(contact);
			var intent = new Intent(Activity, typeof(EditPersonalContactDataActivity));
			intent.PutExtra(ActivityResultExtraNames.EditedContactModels, serializedContact);
			intent.PutExtra(ActivityResultExtraNames.ContactList, true);
			StartActivity(intent);
		}

		private void InitSaveButton(View view, AccountContact contact)
		{
			var saveIcon = view?.FindViewById<ImageView>(Resource.Id.save_icon);
			var saveText = view?.FindViewById<TextView>(Resource.Id.save_text);
			var saveRl = view?.FindViewById<RelativeLayout>(Resource.Id.save_rl);

			saveText.Text = _dialogsModel[1].MenuName;
			saveIcon.SetBackgroundResource(_dialogsModel[1].Image);

			saveRl.Click += (sender, args) => { SavePersonalContact(contact); };
		}

		/// <summary>
		/// Share dismisses the sheet, then hands the contact to ContactHelper's share flow.
		/// </summary>
		private void InitShareButton(View view, AccountContact contact)
		{
			var shareIcon = view?.FindViewById<ImageView>(Resource.Id.share_icon);
			var shareText = view?.FindViewById<TextView>(Resource.Id.share_text);
			var shareRl = view?.FindViewById<RelativeLayout>(Resource.Id.share_rl);

			shareText.Text = _dialogsModel[0].MenuName;
			shareIcon.SetBackgroundResource(_dialogsModel[0].Image);

			shareRl.Click += (sender, args) =>
			{
				Dismiss();
				ContactHelper.OnShareClick(Activity, contact);
			};
		}

		/// <summary>
		/// The order is the contract: the Init methods read entries by index, so inserting or
		/// reordering entries changes which text and icon each row gets. The call row is split
		/// across entry 4 (label only) and entry 5 (image only).
		/// </summary>
		private List<DialogModel> GetDefaultList()
		{
			var list = new List<DialogModel>();
			list.Add(new DialogModel
			{
				MenuName = TranslationHelper.GetString("shareContact"),
				Image = Resource.Drawable.share_icon
			});

			list.Add(new DialogModel
			{
				MenuName = TranslationHelper.GetString("saveContactDialog"),
				Image = Resource.Drawable.icon_input
			});

			list.Add(new DialogModel
			{
				MenuName = TranslationHelper.GetString("addCommentToContact"),
				Image = Resource.Drawable.icon_info
			});

			list.Add(new DialogModel
			{
				MenuName = TranslationHelper.GetString("deleteContact"),
				Image = Resource.Drawable.delete_icon
			});
			
			list.Add(new DialogModel
			{
				MenuName = TranslationHelper.GetString("call_with_contact")
			});
			
			list.Add(new DialogModel
			{
				Image = Resource.Drawable.icon_arrow
			});
			
			return list;
		}

		/// <summary>
		/// Saves before dismissing. The second argument is the host cast to BaseActivity, which is
		/// null when the host is any other activity.
		/// </summary>
		private void SavePersonalContact(AccountContact contact)
		{
			ContactHelper.SaveContact(Activity, Activity as BaseActivity, contact);
			Dismiss();
		}

		/// <summary>
		/// Replaces any earlier listener; only one is kept.
		/// </summary>
		public void SetOnBottomSheetChangeListener(IChangeListener listener)
		{
			_changeListener = listener;
		}

		/// <summary>
		/// Reached only after a successful delete.
		/// </summary>
		private void NotifyAdapter()
		{
			_changeListener?.OnChangeListener();
		}
	}
}
