/*
 * Turns image bytes into Android bitmaps. Raster formats go straight to BitmapFactory. SVG is
 * rendered with SkiaSharp onto a bitmap whose long side is 1400 px, encoded, and decoded again as
 * an Android Bitmap. OnReadImage detects the format with FormatParser, converts the bytes, and
 * passes the bitmap, the bytes and both format strings to the caller's action, showing an alert
 * for unreadable data. GetAttachmentFromByteArray packs the same results into an
 * AttachmentAndroidModel.
 */
using System;
using System.Drawing;
using System.IO;
using Android.Graphics;
using AndroidX.AppCompat.App;
using CardsAndroid.Models;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Helpers;
using Bitmap = Android.Graphics.Bitmap;
using Exception = System.Exception;
using Size = System.Drawing.Size;
using SkiaSharp;
using SkiaSharp.Extended.Svg;


namespace CardsAndroid.Helpers
{
    public class ImageHelper
    {
        public static Bitmap GetBitmapByArray(byte[] bytes, string format)
        {
            // The format string decides the path: any value not containing "svg" is treated as
            // raster. BitmapFactory returns null for bytes it cannot decode.
            if (!format.Contains("svg"))
            {
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            }

            return GetBitmapBySvgArray(bytes);
        }

        /// <summary>
        /// Any SVG rendering failure yields null instead of an exception, and OnReadImage treats
        /// null as "do nothing".
        /// </summary>
        private static Bitmap GetBitmapBySvgArray(byte[] bytes)
        {
            try
            {
                return ConvertSKImageToBitmap(GetImageBySvgByteArray(bytes));
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        public static void OnReadImage(byte[] bytes, Action<Bitmap, byte[], string, string> VisibilityAndContentAction,
            AlertDialog.Builder alertBuilder)
        {
            try
            {
                // FormatParser returns two strings: the first is tested for "svg", and the second
                // is passed on as the file format. Unrecognised bytes raise ImageFormatException,
                // which is caught below.
                var (formatForServer, fileFormat) = FormatParser.BytesToImageFormat(bytes);

                Bitmap logoBitmap = GetBitmapByArray(bytes, formatForServer);

                // A null bitmap ends the method silently, with no alert and no call to the action.
                if (logoBitmap == null)
                {
                    return;
                }

                VisibilityAndContentAction.Invoke(logoBitmap, bytes, fileFormat, formatForServer);
            }
            catch (ImageFormatException)
            {
                AlertTemplate.ShowInfoAlert(alertBuilder, TranslationHelper.GetString("wrongImage"));
            }
            catch (Exception exception)
            {
                AlertTemplate.ShowInfoAlert(alertBuilder, TranslationHelper.GetString("smthngWentWrong"));
            }
        }

        public static AttachmentAndroidModel GetAttachmentFromByteArray(byte[] imageBytes, string url = null,
            int? id = null)
        {
            string imageFormat = string.Empty;
            string fileFormat = string.Empty;

            try
            {
                // Null or empty bytes skip detection and leave both formats empty. Unrecognised
                // bytes fall back to JPEG in the catch.
                if (imageBytes != null && imageBytes.Length>0)
                {
                    (imageFormat, fileFormat) = FormatParser.BytesToImageFormat(imageBytes);
                }
            }
            catch (ImageFormatException)
            {
                imageFormat = "image/jpeg";
                fileFormat = ".jpeg";
            }

            // Empty but non-null bytes have an empty format, so they go to BitmapFactory, which
            // yields null.
            var bitmap = imageBytes != null ? GetBitmapByArray(imageBytes, imageFormat) : null;

                
            
            return new AttachmentAndroidModel
            {
                Bitmap = bitmap,
                FileFormat = fileFormat,
                FormatForServer = imageFormat,
                Id = id,
                ImageBytes = imageBytes,
                Url = url
            };
        }

        private static SKImage GetImageBySvgByteArray(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                var svg = new SKSvg();
                svg.Load(stream);

                var sourceWidth = svg.Picture.CullRect.Width;
                var sourceHeight = svg.Picture.CullRect.Height;

                var longSide = Math.Max(sourceWidth, sourceHeight);
                // Scales so the longer side becomes 1400 px. For example, a 200 × 100 picture gets
                // a coefficient of 7 and produces a 1400 × 700 bitmap.
                var scaleCoefficient = 1400 / longSide;

                var matrix = SKMatrix.MakeScale(scaleCoefficient, scaleCoefficient);

                // The bitmap size uses the products cast to int, so fractional sizes are
                // truncated.
                using var bitmap = new SKBitmap((int) (sourceWidth * scaleCoefficient),
                    (int) (sourceHeight * scaleCoefficient));

                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.DrawPicture(svg.Picture, ref matrix);
                }
                
                return SKImage.FromBitmap(bitmap);
            }
        }

        /// <summary>
        /// Takes ownership of the image and disposes it. Encode with no arguments produces PNG,
        /// which BitmapFactory then decodes.
        /// </summary>
        private static Bitmap ConvertSKImageToBitmap(SKImage image)
        {
            using (image)
            using (var data = image.Encode())
            using (var stream = data.AsStream())
            {
                return BitmapFactory.DecodeStream(stream);
            }
        }
        
        /// <summary>
        /// Rounds to the nearest pixel: 10 dp at density 2.625 is 26.25, which becomes 26.
        /// </summary>
        public static int ConvertDpToPx(int dp, Android.Content.Context context)
        {
            var density = context.Resources.DisplayMetrics.Density;
            return (int) Math.Round(dp * density);
        }
    }
}
