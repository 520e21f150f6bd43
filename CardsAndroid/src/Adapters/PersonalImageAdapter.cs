/*
 * Shows a grid of photo tiles where position 0 is an add tile and later positions are photos from
 * Photos, and handles taps on them. Tapping the add tile checks camera and image permissions and
 * the photo limit, then offers camera or gallery. Tapping a photo offers edit, which exports it
 * for the crop screen, or remove, which also drops it from PersonalDataActivity.TempPhotos. After
 * Disable, every tap only shows a notice.
 */
namespace CardsAndroid.Adapters
{
    using System.Collections.Generic;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Net;
    using Android.Views;
    using Android.Widget;
    using CardsPCL.Localization;
    using AndroidX.AppCompat.Widget;
    using CardsAndroid.Activities;
    using CardsAndroid.Activities.Abstractions;
    using CardsAndroid.Interfaces;
    using CardsAndroid.Models;
    using CardsAndroid.NativeClasses;
    using CardsAndroid.ViewHolders;
    using AndroidX.RecyclerView.Widget;

    public class PersonalImageAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Set by Disable and never cleared; OnItemClick checks it first.
        /// </summary>
        private bool _isDisabled = false;
        private PersonalImageViewHolder _personalImageViewHolder;
        private readonly BaseActivity _context;

        /// <summary>
        /// Index 0 is shown as the add tile whatever it holds; other entries supply their Bitmap.
        /// </summary>
        public List<AttachmentAndroidModel> Photos { get; set; }

        private readonly NativeMethods _nativeMethods = new NativeMethods();
        private readonly PictureMethods _pictureMethods = new PictureMethods();

        public PersonalImageAdapter(List<AttachmentAndroidModel> photos, BaseActivity context)
        {
            Photos = photos;
            _context = context;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            _personalImageViewHolder = (PersonalImageViewHolder)holder;
            // A null entry sets no bitmap.
            if (Photos[position] != null)
            {
                _personalImageViewHolder.ImageIv.SetImageBitmap(Photos[position].Bitmap);
            }

            // The add tile's bitmap is cleared and the plus drawable set as its background, so a
            // recycled photo view does not show through.
            if (position == 0)
            {
                _personalImageViewHolder.ImageIv.SetImageBitmap(null);
                _personalImageViewHolder.ImageIv.SetBackgroundResource(Resource.Drawable.plus);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets OnItemClick and the accent color from the activity's resources.
            return new PersonalImageViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.personal_img_item, parent, false),
                OnItemClick, _context.Resources.GetColor(Resource.Color.color_accent_new));
        }

        public override int ItemCount
        {
            get
            {
                // A null Photos list makes Count throw, and the catch turns that into an empty
                // grid.
                try
                {
                    return Photos.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public void Disable()
        {
            _isDisabled = true;
        }

        private void OnItemClick(int position, View view)
        {
            if (_isDisabled)
            {
                Toast.MakeText(_context, TranslationHelper.GetString("isProhibitionCorporateCardData"), ToastLength.Long)?.Show();
                return;
            }

            if (position == 0)
            {
                // The callback passed here runs the permission prompt at once. If a request is
                // needed, ShowPopup is stored in OnPermissionGranted so the menu opens after the
                // grant instead of now.
                var isNeedRequestCameraAndImagePermission = _context.IsNeedRequestCameraAndImagePermission(showPermission =>
                {
                    showPermission();
                });
                if (isNeedRequestCameraAndImagePermission)
                {
                    _context.OnPermissionGranted = () =>
                    {
                        ShowPopup(view);
                    };
                    return;
                }

                // The count includes the add tile's entry: with 11 entries the menu is refused,
                // and with 10 it still opens.
                if (Photos.Count > 10)
                {
                    Toast.MakeText(_context, TranslationHelper.GetString("tenPhotosLimit"), ToastLength.Short)?.Show();
                    return;
                }

                ShowPopup(view);
            }
            else
            {
                // Every other position is a photo and gets the edit and remove menu.
                ShowAlternativePopup(view, position);
            }
        }

        private void ShowAlternativePopup(View view, int position)
        {
            var popupMenu = new AndroidX.AppCompat.Widget.PopupMenu(_context, view);
            var menu = popupMenu.Menu;
            popupMenu.Inflate(Resource.Menu.changePersonalImageMenu);
            menu.FindItem(Resource.Id.itemChangePersonalImage).SetTitle(TranslationHelper.GetString("edit"));
            menu.FindItem(Resource.Id.itemDeletePersonalImage)
                .SetTitle(TranslationHelper.GetString("removePhoto"));
            // The handler is async so the export can be awaited without blocking the UI thread.
            popupMenu.MenuItemClick += async (s1, arg1) =>
            {
                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.itemChangePersonalImage:
                        {
                            // The spinner replaces the image while the bitmap is exported to a URI
                            // for the crop screen, on the tapped tile (view is its image).
                            var activityIndicator = ((View)view.Parent).FindViewById<ProgressBar>(Resource.Id.activityIndicator);
                            activityIndicator.Visibility = ViewStates.Visible;
                            view.Visibility = ViewStates.Gone;
                            // The photo is exported to a URI, and the crop screen starts only when
                            // the hosting activity implements IImageCropableActivity, which is
                            // given the tile position.
                            var uri = await _nativeMethods.ExportBitmapAndGetUri(Photos[position]);
                            activityIndicator.Visibility = ViewStates.Gone;
                            view.Visibility = ViewStates.Visible;
                            if (_context is IImageCropableActivity activity)
                            {
                                activity.StartCropActivity(uri, _context, position);
                            }
                            break;
                        }
                    case Resource.Id.itemDeletePersonalImage:
                        // The photo leaves Photos, and TempPhotos is trimmed at position - 1,
                        // keeping its indices one below the tile positions; NotifyDataSetChanged
                        // then rebinds all tiles so later ones shift down.
                        Photos.RemoveAt(position);
                        if (_context is PersonalDataActivity personalDataActivity)
                        {
                            PersonalDataActivity.TempPhotos.RemoveAt(position - 1);
                        }
                        NotifyDataSetChanged();
                        break;
                }
            };
            popupMenu.Show();
        }

        private void ShowPopup(View view)
        {
            var popupMenu = new AndroidX.AppCompat.Widget.PopupMenu(_context, view);
            var menu = popupMenu.Menu;
            popupMenu.Inflate(Resource.Menu.takePersonalImageMenu);
            menu.FindItem(Resource.Id.itemTakePhoto).SetTitle(TranslationHelper.GetString("takePhoto"));
            menu.FindItem(Resource.Id.itemUploadFromGallery).SetTitle(TranslationHelper.GetString("uploadFromGallery"));
            // The permission check runs again when an item is picked; if a request is needed, the
            // choice is dropped and the user picks again.
            popupMenu.MenuItemClick += (s1, arg1) =>
            {
                var isNeedRequestCameraAndImagePermission = _context.IsNeedRequestCameraAndImagePermission(action =>
                {
                    action();
                });
                if (isNeedRequestCameraAndImagePermission)
                {
                    return;
                }

                switch (arg1.Item.ItemId)
                {
                    case Resource.Id.itemTakePhoto:
                        try
                        {
                            // Without an app that can take pictures, the menu closes with no
                            // message.
                            var isThere = _pictureMethods.IsThereAnAppToTakePictures(_context);
                            if (!isThere)
                            {
                                return;
                            }

                            // The chosen source is recorded in a static field shared across
                            // instances before the camera starts.
                            PictureMethods.CameraOrGalleryIndicator = "camera";
                            _pictureMethods.CreateDirectoryForPictures();
                            _pictureMethods.TakeAPicture(_context);
                        }
                        catch
                        {
                            // Any exception from the check, directory creation or launch shows the
                            // failure notice.
                            Toast.MakeText(_context, TranslationHelper.GetString("failedToOpenTheCamera"), ToastLength.Long).Show();
                        }

                        break;
                    case Resource.Id.itemUploadFromGallery:
                        PictureMethods.CameraOrGalleryIndicator = "gallery";
                        Intent intent = new Intent();
                        intent.SetType("image/*");
                        intent.SetAction(Intent.ActionGetContent);
                        // Picks any image type through a system chooser; the result returns to the
                        // activity's OnActivityResult with request code 0.
                        _context.StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
                        break;
                }
            };
            popupMenu.Show();
        }
    }
}
