/*
 * Extends the shared QR model with Android bitmaps: the QR image itself, plus logo and photo
 * attachments.
 */
using Android.Graphics;
using CardsPCL.Models;

namespace CardsAndroid.Models
{
    public class QrModelAndroid : QrModel
    {
        public Bitmap QrImage { get; set; }
        public AttachmentAndroidModel LogoImage { get; set; }
        public AttachmentAndroidModel PhotoImage { get; set; }
    }
}
