/*
 * Returns a blurred copy of a bitmap using RenderScript's intrinsic Gaussian blur; the input
 * bitmap is only read.
 */
using Android.Content;
using Android.Graphics;
using Android.Renderscripts;

namespace CardsAndroid.Helpers
{
    public class BlurHelper
    {
        public static Bitmap AddBlur(Context context, Bitmap bitmap, float radius)
        {
            // A bitmap of the same size that receives the blurred pixels.
            var bitmapWithBlur = Bitmap.CreateBitmap(bitmap);
            var renderScript = RenderScript.Create(context);
            var allocationIn = Allocation.CreateFromBitmap(renderScript, bitmap, Allocation.MipmapControl.MipmapFull, AllocationUsage.Script);
            var allocationOut = Allocation.CreateTyped(renderScript, allocationIn.Type);
            // U8_4 describes four 8-bit channels per pixel, the layout of ARGB_8888 bitmaps.
            var blur = ScriptIntrinsicBlur.Create(renderScript, Element.U8_4(renderScript));

            blur.SetInput(allocationIn);
            blur.SetRadius(radius);
            blur.ForEach(allocationOut);
            allocationOut.CopyTo(bitmapWithBlur);
            // Destroyed only after CopyTo, because the allocations and the script belong to this
            // RenderScript context.
            renderScript.Destroy();

            return bitmapWithBlur;
        }
    }
}
