using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    [Table("Evidence")]
    public class Evidence
    {
        /// <summary>
        /// Local autoincrement key; ID holds the server's key.
        /// </summary>
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// The ID in the database for the entry,
        /// This property is used for reference purposes. Deleted entities are marked as Deleted = true in the database, therefore 
        /// should any need arise to refer to the entity, the ID should be used.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// These properties have no JsonProperty but are still serialized under their own names.
        /// </summary>
        public int Version { get; set; }

        public int UserID { get; set; }

        public int CreatorID { get; set; }

        public string FileName { get; set; }

        public string FullPath { get; set; }

        public string Path { get; set; }

        public string Thumbnail { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Extension")]
        public string Extension { get; set; }

        /// <summary>
        /// The JSON name ContentType maps to MimeType.
        /// </summary>
        [JsonProperty("ContentType")]
        public string MimeType { get; set; }

        /// <summary>
        /// Enum form kept locally only; the server exchanges the string in StrMimeCategory, and the
        /// two are not kept in step here.
        /// </summary>
        [JsonIgnore]
        public MimeCategory MimeCategory { get; set; }

        [JsonProperty("MIMECategory")]
        public string StrMimeCategory { get; set; }

        [JsonProperty("Size")]
        public long Size { get; set; }

        public bool IsThumbnail { get; set; }

        public bool IsEncrypted { get; set; }

        public bool IsTrashed { get; set; }

        /// <summary>
        /// This is a local field, used when displaying data. It is not in the server
        /// </summary>
        public bool HasThumbnail { get; set; }
        
        /// <summary>
        /// Null means no date; with default-ignoring serialization it is left out of the JSON.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public DateTime? CreatedOn { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// This is a local field, used for the upload status
        /// </summary>
        public EvidenceStatus Status { get; set; }

        /// <summary>
        /// This is a local field, used to determine where the evidence originally comes from
        /// e.g A Social Group/A Website/A Picture/Etc...
        /// </summary>
        [Ignore]
        public string Source { get; set; }
    }
}
