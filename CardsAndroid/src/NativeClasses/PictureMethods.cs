using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using AndroidX.Core.Content;

namespace CardsAndroid.NativeClasses
{
    /// <summary>
    /// Taking a photo with the device's camera app. The photo is written to App.File, where the
    /// result handler (ImageViewHelper) picks it up.
    /// </summary>
    public class PictureMethods
    {
        /// <summary>
        /// Where the next image result comes from: "camera", "gallery" or "galleryOriginal".
        /// </summary>
        public static string CameraOrGalleryIndicator { get; set; }

        private static Java.IO.File _dir;

        public bool IsThereAnAppToTakePictures(Activity activity)
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            var availableActivities = activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        public void CreateDirectoryForPictures()
        {
            _dir = new Java.IO.File(Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures), "CardsPhotos");
            if (!_dir.Exists())
            {
                _dir.Mkdir();
            }
        }

        /// <summary>
        /// CreateDirectoryForPictures must run first. The result arrives with request code 0.
        /// </summary>
        public void TakeAPicture(Activity activity)
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            App.File = new Java.IO.File(_dir, $"photo_{Guid.NewGuid()}.jpg");
            // The authority is the FileProvider the manifest declares.
            intent.PutExtra(MediaStore.ExtraOutput, FileProvider.GetUriForFile(activity, "com.solrobexs.android.fileprovider", App.File));
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            activity.StartActivityForResult(intent, 0);
        }
    }
}
