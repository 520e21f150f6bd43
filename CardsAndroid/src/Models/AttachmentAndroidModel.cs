/*
 * Extends the shared attachment model with an Android Bitmap for its image.
 */
using Android.Graphics;
using CardsPCL.Models;

namespace CardsAndroid.Models
{
    public class AttachmentAndroidModel: AttachmentModel
    {
        public Bitmap Bitmap { get; set; }
    }
}
