/*
 * An account that belongs to one Keychain row through KeychainMobileID. The server's user number
 * arrives in JSON as "meldaRoUserID" and the display name as "AccountAlias". ProfileFilename and
 * BorderColour exist only in memory and are neither stored nor serialized.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.ComponentModel;
using Meldaro.Configuration.Enums;
using Xamarin.Forms;

namespace Meldaro.Models.Database
{
    [Table("KeychainUser")]
    public class KeychainUser
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// Points at the parent's MobileID, which is known only after that Keychain row has been
        /// inserted.
        /// </summary>
        [ForeignKey(typeof(Keychain))]
        [Column("KeychainMobileID")]
        public int KeychainMobileID { get; set; }

        [JsonProperty("meldaRoUserID")]
        [DefaultValue(0)]
        public int UserID { get; set; }

        [DefaultValue(0)]
        public ServerType ServerID { get; set; }

        [JsonProperty("AccountAlias")]
        public string DisplayName { get; set; }

        [NotNull]
        [DefaultValue(false)]
        public bool AllowedOffline { get; set; }

        [JsonIgnore]
        [DefaultValue(null)]
        public System.DateTime LastSignedIn { get; set; } = default;

        [Ignore]
        [JsonIgnore]
        public string ProfileFilename { get; set; }

        [Ignore]
        [JsonIgnore]
        public Color BorderColour { get; set; }
    }
}
