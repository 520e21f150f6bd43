// Stand-in of the uCrop binding (Com.Yalantis.Ucrop): a crop request is an activity request the
// device answers (its `pick` command puts the cropped image at the destination), as the crop screen would.
using Android.Content;

namespace Com.Yalantis.Ucrop
{
    public class UCrop : Java.Lang.Object
    {
        public const int RequestCrop = 69;
        public const string ActionCrop = "com.yalantis.ucrop.CROP";
        public const string ExtraInputUri = "com.yalantis.ucrop.InputUri";
        public const string ExtraOutputUri = "com.yalantis.ucrop.OutputUri";

        readonly Intent _request = new Intent(ActionCrop);

        UCrop(Android.Net.Uri source, Android.Net.Uri destination)
        {
            _request.SetData(source);
            _request.PutExtra(ExtraInputUri, source);
            _request.PutExtra(ExtraOutputUri, destination);
            _request.PutExtra(Android.Provider.MediaStore.ExtraOutput, destination);
        }

        public static UCrop Of(Android.Net.Uri source, Android.Net.Uri destination) => new UCrop(source, destination);

        public UCrop WithOptions(Options options)
        {
            _request.PutExtras(options.Values);
            return this;
        }

        /// <summary>
        /// The library's Start builds an explicit intent for its own crop activity; this stub sends
        /// an implicit intent with the crop action instead, under request code 69.
        /// </summary>
        public void Start(Android.App.Activity activity) => activity.StartActivityForResult(_request, RequestCrop);

        /// <summary>The cropped image's URI in a crop result.</summary>
        public static Android.Net.Uri GetOutput(Intent intent) => intent.GetParcelableExtra(ExtraOutputUri) as Android.Net.Uri ?? intent.Data;

        public class Options : Java.Lang.Object
        {
            internal readonly Android.OS.Bundle Values = new Android.OS.Bundle();
            public void SetStatusBarColor(int color) => Values.PutInt("com.yalantis.ucrop.StatusBarColor", color);
            public void SetToolbarColor(int color) => Values.PutInt("com.yalantis.ucrop.ToolbarColor", color);
            public void SetToolbarWidgetColor(int color) => Values.PutInt("com.yalantis.ucrop.UcropToolbarWidgetColor", color);
            public void SetToolbarTitle(string text) => Values.PutString("com.yalantis.ucrop.UcropToolbarTitleText", text);
            public void SetHideBottomControls(bool hide) => Values.PutBoolean("com.yalantis.ucrop.HideBottomControls", hide);
            public void WithAspectRatio(float x, float y)
            {
                Values.Values["com.yalantis.ucrop.AspectRatioX"] = x;
                Values.Values["com.yalantis.ucrop.AspectRatioY"] = y;
            }
        }
    }
}
