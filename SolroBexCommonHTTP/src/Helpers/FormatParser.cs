using System.Linq;
using System.Text;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Exceptions;

namespace SolroBex.Common.HTTP.Helpers
{
    /// <summary>
    /// Класс для распознавания формата файла
    /// </summary>
    public class FormatParser
    {
        /// <summary>
        /// Получение формата по набору байт
        /// </summary>
        /// <param name="bytes">Набор байт</param>
        /// <returns>Формат</returns>
        public static (string mimeType, string fileExtension) BytesToImageFormat(byte[] bytes)
        {
            // Only ParseSignature's failures become ImageFormatException. A null array fails in
            // GetHeaderInfo first and escapes as a different exception.
            return ParseSignature(GetHeaderInfo(bytes));
        }

        /// <summary>
        /// Конвертация набора байт в формат
        /// </summary>
        /// <param name="bytes">Байты с информацией о файле</param>
        /// <returns>Строка формата</returns>
        private static string GetHeaderInfo(byte[] bytes)
        {
            var builder = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so 0x0A becomes "0A". The
                // signature keys must be uppercase for StartsWith to match.
                builder.Append(bytes[i].ToString("X2"));
            }
            
            // The whole array is encoded, not just the header, so time and memory grow with the
            // size of the file.
            return builder.ToString();
        }

        /// <summary>
        /// Распознание формата по строке
        /// </summary>
        private static (string mimeType, string fileExtension) ParseSignature(string hexHeaderCode)
        {
            try
            {
                // First() throws when no key is a prefix of the header. The catch below turns that
                // into ImageFormatException.
                string resultImageFormat =
                    (from recordKeyPair in ImageHexFormats.FormatsDictionary
                     where hexHeaderCode.StartsWith(recordKeyPair.Key)
                     select recordKeyPair.Value).First();

                // The zero signature is in the table only so that it is rejected rather than
                // treated as unknown.
                if (resultImageFormat == ImageHexFormats.ZeroType)
                    throw new ImageFormatException();

                string mimeType = "image/" + resultImageFormat;
                string fileExtension = "." + resultImageFormat;

                // Only svg gets a suffix, so an svg header yields ("image/svg+xml", ".svg") and a
                // png header yields ("image/png", ".png").
                if (mimeType.Contains("svg"))
                    mimeType += "+xml";

                return (mimeType, fileExtension);
            }
            catch
            {
                // This also replaces the ImageFormatException from the zero check with a new
                // instance, so callers see one exception type for every failure.
                throw new ImageFormatException();
            }
        }
    }
}
