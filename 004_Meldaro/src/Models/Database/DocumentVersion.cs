using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Database {
    /// <summary>
    /// This class is meant to correspond to a version of the DocumentVersion table in the server database.
    /// It is the core document version representation in the phone.
    /// </summary>
    [Table("DocumentVersion")]
    public class DocumentVersion
    {
        /// <summary>The client ID, this is reserved for local documents for a handshake/reply type of transaction</summary>
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>The ID in the database</summary>
        [JsonProperty("ID"), System.ComponentModel.DefaultValue(null)]
        public int? ID { get; set; }

        /// <summary>
        /// This points to the user ID
        /// </summary>
        [JsonProperty("UserID")]
        public int UserID { get; set; }
        /// <summary>
        /// The document content. Could be html or json
        /// </summary>
        [JsonProperty("Content")]
        public string Content { get; set; }

        /// <summary>
        /// Not set here; DateTime.MinValue until assigned.
        /// </summary>
        [JsonProperty("CreatedOn")]
        public DateTime CreatedOn { get; set; }
        [JsonProperty("ModifiedOn")]
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// This is used to internally set that this version is dirty. 
        /// It hasn't been saved to the server and therefore there is no ID (mobile can be used) for the reply on upload
        /// </summary>
        [JsonIgnore, NotNull, System.ComponentModel.DefaultValue(false)]
        public bool Dirty { get; set; }

        /// <summary>
        /// This doesn't appear in the server. It's added locally to determine whether this version is annotated
        /// </summary>
        [JsonIgnore, NotNull, System.ComponentModel.DefaultValue(false)]
        public bool Annotated { get; set; }

    }
}
