/*
 * Finds the camera inside a vision CameraSource to toggle its torch, and picks picture sizes from
 * the device's supported list that fit the screen. The constructor builds a CameraModel, which
 * reads the screen dimensions and the supported sizes once. Size selection reads that model, and
 * SetFlash caches the camera it finds there so that later toggles skip the reflection lookup.
 */
using Android.Gms.Vision;
using Android.Hardware;
using CardsAndroid.Models;
using CardsPCL.Constants;
using System;
using Xamarin.Essentials;

namespace CardsAndroid.Helpers
{
    public class CameraHelper
    {
        CameraModel _cameraModel;
        float _dp = (float)DeviceDisplay.MainDisplayInfo.Density;

        public CameraHelper(int SBHeight)
        {
            _cameraModel = new CameraModel(SBHeight);
        }

        /// <summary>
        /// Reads the CameraSource's declared Java fields by reflection and returns the value of the
        /// field typed android.hardware.Camera. With several such fields the last one wins, and
        /// with none it returns null.
        /// </summary>
        public Camera GetCameraObject(CameraSource cameraSource)
        {
            var fields = cameraSource.Class.GetDeclaredFields();
            Camera camera = null;

            foreach (var field in fields)
            {
                if (field.Type.CanonicalName == "android.hardware.Camera")
                {
                    field.Accessible = true;
                    camera = (Camera)field.Get(cameraSource);
                }
            }
            return camera;
        }

        public void SetFlash(CameraSource cameraSource)
        {
            if (_cameraModel.Camera == null)
            {
                _cameraModel.Camera = GetCameraObject(cameraSource);
            }
            // Each call flips the stored torch state before any early return. The hardware follows
            // only when a camera with torch mode is found.
            _cameraModel.IsTorch = !_cameraModel.IsTorch;

            if (_cameraModel.Camera == null) return;

            var parameters = _cameraModel.Camera.GetParameters();
            var flashModes = parameters.SupportedFlashModes;
            if (flashModes == null || !flashModes.Contains(Camera.Parameters.FlashModeTorch)) return; // a camera without a torch lists no torch mode
            parameters.FlashMode = _cameraModel.IsTorch ? Camera.Parameters.FlashModeTorch : Camera.Parameters.FlashModeOff;
            _cameraModel.Camera.SetParameters(parameters);
        }

        /// <summary>
        /// Chooses the fitting size whose long/short ratio is closest to the camera area's ratio. A
        /// size fits when, scaled to the screen width, it stays within the camera height, so the
        /// difference is never negative. Example: width 1080 and camera height 2280 give a ratio of
        /// 2.11. 1920x1080 scales to 1920 and differs by 0.33. 4000x3000 scales to 1440 and differs
        /// by 0.78, so 1920x1080 wins. Returns (long side, short side), or 640x480 when no size
        /// fits.
        /// </summary>
        public (int X, int Y) GetCameraSize()
        {
            var height = 640;
            var width = 480;
            var currentRatioDifferent = double.MaxValue;

            foreach (var size in _cameraModel.SupportedSizes)
            {
                double longSide = size.Height > size.Width ? size.Height : size.Width;
                double shortSide = size.Height > size.Width ? size.Width : size.Height;
                var sizeRatio = longSide / shortSide;

                if ((longSide * _cameraModel.Width / shortSide) <= _cameraModel.CameraHeight)
                {
                    var ratioDifferent = _cameraModel.Ratio - sizeRatio;

                    // When two ratios are equal, the short side nearest the screen width wins.
                    if (ratioDifferent < currentRatioDifferent || (ratioDifferent == currentRatioDifferent && Math.Abs(_cameraModel.Width - shortSide) <= Math.Abs(_cameraModel.Width - width)))
                    {
                        height = (int)longSide;
                        width = (int)shortSide;
                        currentRatioDifferent = ratioDifferent;
                    }
                }
            }

            return (height, width);
        }

        private bool CheckSize(int height, int width)
        {
            return _cameraModel.SupportedSizes.Exists(x => (x.Width == width && x.Height == height) 
                                                            || (x.Height == width && x.Width == height));
        }

        /// <summary>
        /// First tries the 4:3 size whose short side equals the screen's short side; for example,
        /// 1080 gives 1440x1080. CheckSize accepts either orientation. Otherwise takes the first
        /// pair in Other.Camera4x3Sizes that is supported and no taller than the screen, and falls
        /// back to the defaults if none qualifies.
        /// </summary>
        public (int X, int Y) Pick4x3Size()
        {
            var screenHeight = (int)(DeviceDisplay.MainDisplayInfo.Height < DeviceDisplay.MainDisplayInfo.Width ? DeviceDisplay.MainDisplayInfo.Height : DeviceDisplay.MainDisplayInfo.Width);

            var height = screenHeight;

            var width = height * 4 / 3;
            if (!CheckSize(width, height))
            {
                foreach (var (firstSize, secondSize) in Other.Camera4x3Sizes)
                {
                    width = firstSize;
                    height = secondSize;
                    if (CheckSize(width, height) && height <= screenHeight)
                        return (width, height);
                }
                width = Other.Default4x3Height;
                height = Other.Default4x3Width;
            }

            return (width, height);
        }
    }
}
