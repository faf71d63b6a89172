/*
 * A sign-in record kept in the SQLite table Keychain and exchanged as JSON, keyed locally by an
 * auto-incremented MobileID while the server's Guid travels as "ID". Password and Salt are table
 * columns but never go into JSON. Accounts is the reverse: it is serialized but kept out of the
 * table.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Meldaro.Configuration.Enums;

namespace Meldaro.Models.Database
{
    [Table("Keychain")]
    public class Keychain
    {
        string email;

        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [DefaultValue(0)]
        public ServerType ServerID { get; set; }

        [JsonProperty("ID")]
        public Guid KeychainID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get => email?.ToUpper(); set { if (email != value) { email = value?.ToUpper(); } } }

        [JsonIgnore]
        public string Password { get; set; }

        [JsonIgnore]
        public string Salt { get; set; }

        [Ignore]
        public List<KeychainUser> Accounts { get; set; }

        [JsonIgnore]
        [DefaultValue(null)]
        public DateTime LastSignedIn { get; set; } = default;

        [JsonIgnore]
        [DefaultValue(false)]
        public bool MFAEnabled { get; set; } = false;

        [JsonIgnore]
        [DefaultValue(null)]
        public DateTime MFADate { get; set; } = default;
    }
}
