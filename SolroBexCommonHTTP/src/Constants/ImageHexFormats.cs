/*
 * Maps file-signature prefixes, written as uppercase hex text, to short image type names. The
 * format parser turns a file's leading bytes into the same two-digit uppercase hex text and picks
 * the first key that the text starts with. The chosen type name becomes both the MIME subtype and
 * the file extension, and a ZeroType match is rejected as an unknown format.
 */
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Constants
{
    public class ImageHexFormats
    {
        private const string JpgHex = "FFD8FFE";
        public const string JpgType = "jpg";

        private const string RiffJpgHex = "52494646";

        private const string PngHex = "89504E470D0A1A0A";
        public const string PngType = "png";
        
        private const string GifHex = "474946";
        public const string GifType = "gif";

        private const string TiffHex = "49492A";
        public const string TiffType = "tiff";

        private const string BmpHex = "424D";
        public const string BmpType = "bmp";

        private const string ZeroHex = "000000";
        public const string ZeroType = "zeroType";

        public const string HeicExtHex = "68656963";
        public const string HeicType = "heic";

        private const string XmlHex = "3C3F786D6C";
        private const string SvgHex = "3C737667";
        public const string SvgType = "svg";

        /// <summary>
        /// Two keys lead to jpg and two lead to svg, so a type name does not identify a single key.
        /// </summary>
        public static IDictionary<string, string> FormatsDictionary { get; } = new Dictionary<string, string>()
            {
                { JpgHex, JpgType },
                { RiffJpgHex, JpgType },
                { PngHex, PngType },
                { GifHex, GifType },
                { TiffHex, TiffType },
                { BmpHex, BmpType },
                { ZeroHex, ZeroType },
                { XmlHex, SvgType },
                { SvgHex, SvgType }
            };
    }
}
