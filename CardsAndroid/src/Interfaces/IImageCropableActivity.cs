using CardsAndroid.Activities.Abstractions;

namespace CardsAndroid.Interfaces
{
    /// <summary>
    /// A screen that crops the photo at a position of its photo strip and puts the result back there.
    /// </summary>
    public interface IImageCropableActivity
    {
        void StartCropActivity(Android.Net.Uri uri, BaseActivity context, int position);
    }
}
