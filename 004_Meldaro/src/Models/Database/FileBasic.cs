using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System;

namespace Meldaro.Models.Database {
    /// <summary>
    /// No Table attribute, so SQLite would use the class name as the table name.
    /// </summary>
    public class FileBasic {
        /// <summary>The client ID, this is reserved for local documents for a handshake/reply type of transaction</summary>
        [JsonProperty(PropertyName = "MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }
        /// <summary>
        /// Serialized under its own name, unlike ID in the other classes.
        /// </summary>
        public int ID { get; set; }
        public Guid BlobID { get; set; }
        public string FileName { get; set; }
        public MimeCategory MimeCategory { get; set; }
        public long SizeBytes { get; set; }
        public bool HasThumbnail { get; set; }
    }
}
