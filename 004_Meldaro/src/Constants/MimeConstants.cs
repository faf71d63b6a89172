/*
 * A single array of file name extensions, each with its leading dot.
 */
namespace Meldaro.Constants
{
    public class MimeConstants
    {
        /// <summary>
        /// Case is mixed: .ARF and .arf both appear, while .TS and .M3U8 appear only in capitals,
        /// so whether a lowercase .ts or .m3u8 matches depends on whether the lookup ignores case.
        /// </summary>
        public static string[] Mime = { ".3ga", ".3gp", ".3gpp", ".7z", ".aac", ".accdb", ".aiff", ".amr", ".ARF",
            ".arf", ".asf", ".audi", ".avi", ".awb", ".bmp", ".cab", ".caf", ".cda", ".css", ".csv", ".doc", ".docm", ".docx",
                ".dot", ".dotm", ".dotx", ".dss", ".dwg", ".fig", ".flv", ".gan", ".gif", ".heic", ".htm", ".html", ".iam", ".ics", ".idw",
                ".IND", ".indd", ".ipt", ".jp2", ".jpeg", ".jpg", ".json", ".key", ".m2ts", ".m3u", ".M3U8", ".m4a", ".m4v", ".mdb", ".mdi",
                ".mov", ".mp3", ".mp4", ".mpeg", ".mpg", ".mpg4", ".mpp", ".msg", ".mts", ".notes", ".odp", ".ods", ".odt", ".one",
                ".oxps", ".pages", ".pbix", ".pdf", ".png", ".pot", ".potm", ".potx", ".ppam", ".pps", ".ppsm", ".ppsx", ".ppt", ".pptm", ".pptx",
                ".psd", ".pub", ".rar", ".rtf", ".sql", ".stl", ".swf", ".test", ".tif", ".tiff", ".TS", ".tsv", ".txt", ".url", ".val", ".vsd",
                ".wav", ".webm", ".wlmp", ".wma", ".wmv", ".wp3", ".wpf", ".wps", ".wrx", ".xlam", ".xls", ".xlsb", ".xlsm", ".xlsx", ".xlt", ".xltm",
                ".xltx", ".xml", ".xps", ".xspf", ".zip" };
    }
}
