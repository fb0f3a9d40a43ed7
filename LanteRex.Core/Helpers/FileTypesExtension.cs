/*
 * Maps a file extension to a display category and a MIME type through one case-insensitive table.
 * A null or unknown extension, or one without its leading dot ("pdf" rather than ".pdf"), gives
 * Unsupported and the generic binary MIME type. IsType compares the category of an extension with
 * the category it is given.
 */
using System;
using System.Collections.Generic;

namespace LanteRex.Core.Helpers
{
    /// <summary>Classifies a file by its extension (with its dot, any letter case).</summary>
    public static class FileTypesExtension
    {
        /// <summary>
        /// TIFF files get their own category, apart from the other images.
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// First member, so it is also the enum's default value.
            /// </summary>
            Unsupported,
            TIF,
            Image,
            Video,
            Email,
            Document
        }

        /// <summary>
        /// Each extension maps to a pair of its category and its MIME type. OrdinalIgnoreCase lets
        /// ".PDF" and ".pdf" find the same entry. A new format needs only one line here.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<FileType, string>> Types =
            new Dictionary<string, KeyValuePair<FileType, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { ".tif", new KeyValuePair<FileType, string>(FileType.TIF, "image/tiff") },
                { ".tiff", new KeyValuePair<FileType, string>(FileType.TIF, "image/tiff") },
                { ".png", new KeyValuePair<FileType, string>(FileType.Image, "image/png") },
                { ".jpg", new KeyValuePair<FileType, string>(FileType.Image, "image/jpeg") },
                { ".jpeg", new KeyValuePair<FileType, string>(FileType.Image, "image/jpeg") },
                { ".gif", new KeyValuePair<FileType, string>(FileType.Image, "image/gif") },
                { ".bmp", new KeyValuePair<FileType, string>(FileType.Image, "image/bmp") },
                { ".mp4", new KeyValuePair<FileType, string>(FileType.Video, "video/mp4") },
                { ".mov", new KeyValuePair<FileType, string>(FileType.Video, "video/quicktime") },
                { ".3gp", new KeyValuePair<FileType, string>(FileType.Video, "video/3gpp") },
                { ".eml", new KeyValuePair<FileType, string>(FileType.Email, "message/rfc822") },
                { ".pdf", new KeyValuePair<FileType, string>(FileType.Document, "application/pdf") },
                { ".txt", new KeyValuePair<FileType, string>(FileType.Document, "text/plain") },
                { ".csv", new KeyValuePair<FileType, string>(FileType.Document, "text/csv") },
                { ".doc", new KeyValuePair<FileType, string>(FileType.Document, "application/msword") },
                { ".docx", new KeyValuePair<FileType, string>(FileType.Document, "application/vnd.openxmlformats-officedocument.wordprocessingml.document") },
                { ".xls", new KeyValuePair<FileType, string>(FileType.Document, "application/vnd.ms-excel") },
                { ".xlsx", new KeyValuePair<FileType, string>(FileType.Document, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet") },
            };

        /// <summary>
        /// Null is checked first because Dictionary.TryGetValue throws on a null key.
        /// </summary>
        public static FileType GetSupportedFileType(string extension) =>
            extension != null && Types.TryGetValue(extension, out var type) ? type.Key : FileType.Unsupported;

        /// <summary>
        /// Anything not in the table is sent as generic binary data.
        /// </summary>
        public static string GetMimeType(string extension) =>
            extension != null && Types.TryGetValue(extension, out var type) ? type.Value : "application/octet-stream";

        /// <summary>
        /// ".JPG".IsType(FileType.Image) is true, and ".tif" is not an Image because it has its own
        /// category.
        /// </summary>
        public static bool IsType(this string extension, FileType type) => GetSupportedFileType(extension) == type;
    }
}
