/*
 * Records a session's user, organisation, Guid, expiry time and hash. It is stored in the
 * SQLite-net table UserSession and read from JSON under the same names.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Models
{
    [Table("UserSession")]
    public class UserSession
    {
        [JsonProperty("UserID")]
        public int UserID { get; set; }

        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        [JsonProperty("SessionID")]
        public Guid SessionID { get; set; }

        /// <summary>
        /// ExpiryDate is non-nullable, so a missing value reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("ExpiryDate")]
        public DateTime ExpiryDate { get; set; }

        [JsonProperty("Hash")]
        public string Hash { get; set; }
    }
}
