/*
 * Captures the screen size and the default camera's supported picture sizes for CameraHelper's
 * size selection.
 */
using Android.Hardware;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace CardsAndroid.Models
{
    internal class CameraModel
    {
        public CameraModel(int SBHeight)
        {
            var display = DeviceDisplay.MainDisplayInfo;

            Height = (display.Height > display.Width ? display.Height : display.Width);
            Width = (display.Height > display.Width ? display.Width : display.Height);

            // Opened only to read the supported sizes and released right away. The Camera property
            // is set later by CameraHelper.
            var camera = Camera.Open();
            SupportedSizes = new List<Camera.Size>(camera.GetParameters().SupportedPictureSizes);
            camera.Release();
            camera = null;

            CameraHeight = Height - SBHeight;
            // This is the portrait ratio of the area below the status bar. For example, a
            // 1080x2340 display with SBHeight 60 gives 2280 / 1080 ≈ 2.11.
            Ratio = CameraHeight / Width;
        }

        public double Ratio { get; set; }
        public double Height { get; set; }
        public double CameraHeight { get; set; }
        public double Width { get; set; }
        public List<Camera.Size> SupportedSizes { get; set; }
        public bool IsTorch { get; set; }
        public Camera Camera { get; set; }
    }
}
