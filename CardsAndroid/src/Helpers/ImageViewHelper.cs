/*
 * Handles activity results for picking a logo or photo. The shared CameraOrGalleryIndicator from
 * PictureMethods tells whether the result came from the gallery, the gallery without cropping, or
 * the camera. Gallery and camera images go to UCrop with a square aspect ratio, and the crop is
 * written to crop.jpeg in the cache folder. The uncropped gallery path reads the bytes and hands
 * them to ImageHelper.OnReadImage. Failures are logged through the service-located logger instead
 * of being thrown. CurveCornersOnCard separately clips an ImageView to a rounded outline.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using CardsAndroid.Constants;
using CardsAndroid.Extension;
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using Com.Yalantis.Ucrop;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Helpers;
using RestSharp.Extensions;
using Serilog;
using Xamarin.Essentials;
using System;
using static CardsAndroid.NativeClasses.PictureMethods;
using File = Java.IO.File;
using IOPath = System.IO.Path;

namespace CardsAndroid.Helpers
{
    public static class ImageViewHelper
    {
        private static readonly ILogger _logger = 
            CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
        
        /// <summary>
        /// Only a Result.Ok result continues; a cancelled pick returns without logging. The logo
        /// variant also accepts the uncropped gallery case, which needs the content action and the
        /// alert builder.
        /// </summary>
        public static void OnLogoSwitchClick(Activity activity, Result resultCode, Intent data,
            Action<Bitmap, byte[], string, string> VisibilityAndContentAction,
            AndroidX.AppCompat.App.AlertDialog.Builder alertBuilder)
        {
            // The static CameraOrGalleryIndicator chooses the source; any other value does
            // nothing.
            switch (CameraOrGalleryIndicator)
            {
                case "gallery":
                {
                    if (resultCode != Result.Ok)
                        return;

                    OpenImageFromGallery(activity, data);
                    break;
                }
                case "galleryOriginal":
                {
                    if (resultCode != Result.Ok)
                        return;

                    OpenImageFromGalleryWithoutCrop(activity, data, VisibilityAndContentAction, alertBuilder);
                    break;
                }
                case "camera":
                {
                    if (resultCode != Result.Ok)
                        return;

                    OpenImageFromCamera(activity);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same routing as OnLogoSwitchClick but without the uncropped option, so a
        /// "galleryOriginal" indicator does nothing here.
        /// </summary>
        public static void OnPhotoSwitchClick(Activity activity, Result resultCode, Intent data)
        {
            switch (CameraOrGalleryIndicator)
            {
                case "gallery":
                {
                    if (resultCode != Result.Ok)
                        return;

                    OpenImageFromGallery(activity, data);
                    break;
                }

                case "camera":
                {
                    if (resultCode != Result.Ok)
                        return;

                    OpenImageFromCamera(activity);
                    break;
                }
            }
        }

        private static void OpenImageFromGallery(Activity activity, Intent data)
        {
            try
            {
                // data.Data is the content URI of the picked image. A null data object throws
                // here, and the exception is logged in the catch.
                StartCropActivity(activity, data.Data);
            }
            catch (Exception exception)
            {
                _logger.Error(exception,"Ошибка запуска обрезания изображений");
            }
        }

        private static void OpenImageFromGalleryWithoutCrop(Activity activity, Intent data,
            Action<Bitmap, byte[], string, string> VisibilityAndContentAction,
            AndroidX.AppCompat.App.AlertDialog.Builder alertBuilder)
        {
            try
            {
                // The whole image is read into memory as a byte array before decoding.
                using (var stream = activity.ContentResolver?.OpenInputStream(data.Data))
                {
                    ImageHelper.OnReadImage(stream.ReadAsBytes(), VisibilityAndContentAction, alertBuilder);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception,"Ошибка при открытии фото из галереи без обрезки");
            }
        }

        public static void StartCropActivity(Activity activity, Android.Net.Uri uri)
        {
            // Every crop writes to the same cache file, so each new crop replaces the previous
            // output.
            var uCrop = UCrop.Of(uri, Android.Net.Uri.FromFile(new File(activity.CacheDir, "crop.jpeg")));
            var options = new UCrop.Options();
            try
            {
                // The colour lookups have their own try, so a failure only skips the bar colours
                // and the crop still starts.
                var barColor = new Color(ContextCompat.GetColor(activity, Resource.Color.cardsBlueDetailsColor));

                var navBarColor = new Color(ContextCompat.GetColor(activity, Resource.Color.cardsBlueDetailsColor));
                options.SetStatusBarColor((int) navBarColor);
                options.SetToolbarColor((int) barColor);
            }
            catch (Exception exception)
            {
                _logger.Error(exception,"Ошибка выставления цвета кнопок CropActivity");
            }

            options.WithAspectRatio(1, 1);
            options.SetToolbarTitle(TranslationHelper.GetString("change"));
            options.SetToolbarWidgetColor(activity.Resources.GetColor(Resource.Color.cardsWhite));
            // Hidden bottom controls leave only the fixed 1:1 crop frame, without the aspect,
            // rotate or scale tools.
            options.SetHideBottomControls(true);
            uCrop.WithOptions(options);
            // UCrop reports the result back to this activity's OnActivityResult when cropping
            // ends.
            uCrop.Start(activity);
        }

        public static void CurveCornersOnCard(Android.Widget.ImageView imageview)
        {
            // Converts 15 dp to pixels; for example, 15 × 3.0 gives 45 px.
            double roundPx = 15 * DeviceDisplay.MainDisplayInfo.Density;

            // Outline clipping needs API 21, so older devices keep square corners.
            if ((int) Build.VERSION.SdkInt < 21) //For API 21+
                return;

            imageview.OutlineProvider = new RightRoundedRectViewOutlineProvider
            {
                CurveRadius = (float) roundPx
            };

            imageview.ClipToOutline = true;
        }

        private static void OpenImageFromCamera(Activity activity)
        {
            // The camera path uses the file path held in App.File; the result intent is not read
            // on this path.
            var path = App.File.Path;
            var uri = Android.Net.Uri.FromFile(new File(path));
                
            try
            {
                StartCropActivity(activity, uri);
            }
            catch (Exception exception)
            {
                _logger.Error(exception,"Ошибка при попытке начала обрезки изображения. Path = {Path}, Uri = {Uri}", path, uri.ToString());
            }
        }
    }
}
