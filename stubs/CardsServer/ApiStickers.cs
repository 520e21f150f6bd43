// Stands in for the printed stickers of the card service: GET /l/{linkId}/qr.png is the picture of a
// sticker made with --stickers (a QR code holding its link {server}/l/{linkId}), to show to the
// app's camera with the console's `scan <file>`.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace CardsServer
{
    public static class ApiStickers
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/l/{linkId}/qr.png", (HttpContext ctx, string linkId) =>
            {
                lock (store.Sync)
                {
                    if (!store.S.Links.Any(l => l.Id == linkId && !l.IsDefault))
                        return Api.Error(ctx, 404, "NotFound", "No such sticker");
                }
                var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
                var pixels = writer.Write($"{ctx.Request.Scheme}://{ctx.Request.Host}/l/{linkId}");
                using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                return Results.Bytes(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray(), "image/png");
            });
        }
    }
}
