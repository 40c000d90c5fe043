using System.Net.Mime;

namespace solroNor.PdfWriter
{
    public static class ContentTypeUtility
    {
        /// <summary>
        /// The media type of a file that an HTML body links, from its extension with the dot, in
        /// any case. Other extensions give a generic binary type.
        /// </summary>
        public static string ExtensionToContentType(string extension)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case ".gif": return MediaTypeNames.Image.Gif;
                case ".jpg":
                case ".jpeg": return MediaTypeNames.Image.Jpeg;
                case ".tif":
                case ".tiff": return MediaTypeNames.Image.Tiff;
                case ".png": return "image/png";
                case ".bmp": return "image/bmp";
                case ".ico": return "image/x-icon";
                case ".svg": return "image/svg+xml";
                case ".css": return "text/css";
                default: return MediaTypeNames.Application.Octet;
            }
        }
    }
}
