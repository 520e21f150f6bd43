// Stand-in of ZXing.Net.Mobile's Android writer (ZXing.Mobile.BarcodeWriter/BitmapRenderer) over the
// served ZXing.Net: codes are encoded by ZXing.Net and rendered into a real Android.Graphics.Bitmap.
using Android.Graphics;
using SkiaSharp;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class BarcodeWriter : BarcodeWriter<Bitmap>
    {
        public BarcodeWriter() { Renderer = new BitmapRenderer(); }
    }

    /// <summary>Paints the code's modules in the foreground colour on the background colour.</summary>
    public class BitmapRenderer : ZXing.Rendering.IBarcodeRenderer<Bitmap>
    {
        public Color Foreground { get; set; } = Color.Black;
        public Color Background { get; set; } = Color.White;

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var fore = new SKColor((uint)(int)Foreground);
            var back = new SKColor((uint)(int)Background);
            var pixels = new SKColor[matrix.Width * matrix.Height];
            for (var y = 0; y < matrix.Height; y++)
                for (var x = 0; x < matrix.Width; x++)
                    pixels[y * matrix.Width + x] = matrix[x, y] ? fore : back;
            return new Bitmap(new SKBitmap(matrix.Width, matrix.Height) { Pixels = pixels });
        }
    }
}
