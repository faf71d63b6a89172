/*
 * A stored login for one user on one server, with a local MobileID alongside the server's ID and
 * Version. Password, Salt and LastSignedIn are table columns but are left out of JSON.
 * AllowedOffline, ServerID and UserID are declared NOT NULL.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;
using Meldaro.Configuration.Enums;

namespace Meldaro.Models.Database
{
    [Table("LoginUser")]
    public class LoginUser
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        public int Version { get; set; }

        public string Username { get; set; }

        [NotNull]
        [DefaultValue(false)]
        public bool AllowedOffline { get; set; }

        [NotNull]
        [DefaultValue(0)]
        public ServerType ServerID { get; set; }

        [NotNull]
        public int UserID { get; set; }
        [JsonIgnore]
        [DefaultValue(null)]
        public DateTime LastSignedIn { get; set; } = default;

        [JsonIgnore]
        public string Password { get; set; }

        [JsonIgnore]
        public string Salt { get; set; }
    }
}
