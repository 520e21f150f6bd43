// Stand-in of SkiaSharp.Extended.Svg's SKSvg: an adapter over the served Svg.Skia SKSvg.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        readonly global::Svg.Skia.SKSvg _svg = new global::Svg.Skia.SKSvg();
        public SKPicture Picture => _svg.Picture;
        public SKPicture Load(Stream stream) => _svg.Load(stream);
    }
}
