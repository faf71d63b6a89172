/*
 * Maps file names to MIME types through a fixed extension table, then maps MIME types to the app's
 * categories by a chain of prefix and substring tests. GetMimeCategoryFromFilename chains the two
 * steps. The first step returns either a table value or the binary default, so that path never
 * yields Unknown. Nothing here holds state beyond the static table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Meldaro.Enums;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Finds MIME types and categories from file extensions, for the pictures, videos, recordings
    /// and documents the app stores as evidence.
    /// </summary>
    public class MimeHelperUtilService : IMimeHelperUtilService
    {
        /// <summary>
        /// Returned for a null name, a name without an extension, or any extension not in the
        /// table.
        /// </summary>
        private const string DEFAULT_MIME_TYPE = "application/octet-stream";

        /// <summary>
        /// Keys include the leading dot and are matched whatever their case.
        /// </summary>
        private static readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".heic", "image/heic" },
            { ".tif", "image/tiff" },
            { ".tiff", "image/tiff" },
            { ".mp4", "video/mp4" },
            { ".m4v", "video/x-m4v" },
            { ".mov", "video/quicktime" },
            { ".3gp", "video/3gpp" },
            { ".avi", "video/x-msvideo" },
            { ".wmv", "video/x-ms-wmv" },
            { ".webm", "video/webm" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".m4a", "audio/mp4" },
            { ".aac", "audio/aac" },
            { ".amr", "audio/amr" },
            { ".3ga", "audio/3gpp" },
            { ".wma", "audio/x-ms-wma" },
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".rtf", "application/rtf" },
            { ".odt", "application/vnd.oasis.opendocument.text" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".csv", "text/csv" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".pub", "application/x-mspublisher" },
            { ".txt", "text/plain" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".zip", "application/zip" },
            { ".7z", "application/x-7z-compressed" },
            { ".rar", "application/vnd.rar" }
        };

        /// <summary>
        /// Unknown extensions get the generic binary type.
        /// </summary>
        public string GetMimeType(string fileName)
        {
            // Null becomes an empty name, whose extension is empty and so misses the table.
            // Example: "Photo.JPG" gives ".JPG", which matches ".jpg" through the ignore-case
            // comparer and returns image/jpeg. "notes.tar.gz" gives ".gz" and falls to the
            // default.
            var extension = Path.GetExtension(fileName ?? "");
            return _mimeTypes.TryGetValue(extension, out var mimeType) ? mimeType : DEFAULT_MIME_TYPE;
        }

        /// <summary>
        /// Any type not recognised is a plain File.
        /// </summary>
        public MimeCategory MimeTypeToMimeCategory(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType)) return MimeCategory.Unknown;

            // Lowered once so every later test ignores case; for example, "Image/PNG" counts as a
            // Picture.
            var type = mimeType.ToLowerInvariant();

            if (type.StartsWith("image/")) return MimeCategory.Picture;
            if (type.StartsWith("video/")) return MimeCategory.Movie;
            if (type.StartsWith("audio/")) return MimeCategory.Audio;
            if (type == "application/pdf") return MimeCategory.PDF;
            if (type == "text/html") return MimeCategory.Webpage;
            // Tests run in order and the first match wins, so text/csv becomes a Spreadsheet and
            // text/html a Webpage before the text/ rule at the end can catch them.
            if (type == "text/csv" || type.Contains("excel") || type.Contains("spreadsheet")) return MimeCategory.Spreadsheet;
            if (type.Contains("powerpoint") || type.Contains("presentation")) return MimeCategory.PowerPoint;
            if (type.Contains("msword") || type.Contains("wordprocessing") || type.Contains("opendocument.text") || type == "application/rtf") return MimeCategory.Word;
            if (type.Contains("publisher")) return MimeCategory.Publisher;
            // Matches the zip, 7z and rar types in the table, and any other type whose name holds
            // one of these words.
            if (type.Contains("zip") || type.Contains("compressed") || type.Contains("rar")) return MimeCategory.CompressedFolder;
            if (type.StartsWith("text/")) return MimeCategory.Text;

            // Reached by application/octet-stream and by every other type that no test above
            // names.
            return MimeCategory.File;
        }

        public MimeCategory GetMimeCategoryFromFilename(string filename)
        {
            return MimeTypeToMimeCategory(GetMimeType(filename));
        }
    }
}
