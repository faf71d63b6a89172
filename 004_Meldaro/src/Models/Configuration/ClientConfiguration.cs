/*
 * Client settings parsed from JSON by Newtonsoft; properties without JsonProperty match JSON keys
 * by their own names.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Configuration
{
    public class ClientConfiguration
    {
        public string EportfolioUrl { get; set; }
        public string EportfolioApiUrl { get; set; }

        [JsonProperty(PropertyName = "JOURNAL_ENTRY_TEXT_LENGTH")]
        public int JournalEntryTextLength { get; set; }

        [JsonProperty(PropertyName = "MAX_ENTRY_ATTACHMENTS")]
        public int MaxEntryAttachments { get; set; }

        /// <summary>
        /// Ignore keeps this nested object out of any sqlite-net table, while JSON still fills it.
        /// </summary>
        [Ignore]
        public FooterInformation FooterInformation { get; set; }

        public int MaxUploadSize { get; set; }
    }

    public class FooterInformation
    {
        [JsonProperty(PropertyName = "TC_PAGE")]
        public string TcPage { get; set; }

        [JsonProperty(PropertyName = "DATA_PROTECTION_PAGE")]
        public string DataProtectionPage { get; set; }

        [JsonProperty(PropertyName = "COPYRIGHT_PAGE")]
        public string CopyrightPage { get; set; }

        /// <summary>
        /// Has no JsonProperty, so its JSON key is MachineName.
        /// </summary>
        public string MachineName { get; set; }
    }
}
