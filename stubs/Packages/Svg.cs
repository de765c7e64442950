// Stand-in for SkiaSharp.Extended.Svg (not served here), handing on to the served Svg.Skia.
using System.IO;
using SkiaSharp;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        readonly global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture => svg.Picture;

        public SKRect ViewBox => svg.Picture?.CullRect ?? SKRect.Empty;

        public SKPicture Load(Stream stream)
        {
            return svg.Load(stream);
        }
    }
}
