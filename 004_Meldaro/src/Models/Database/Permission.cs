/*
 * A permission and its description. Here PermissionID itself is the auto-incremented primary key,
 * and no Table attribute is set.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Meldaro.Models.Database
{
    public class Permission
    {
        [JsonProperty("PermissionID")]
        [PrimaryKey]
        [AutoIncrement]
        public int PermissionID { get; set; }

        [JsonProperty("PermissionDescription")]
        public string PermissionDescription { get; set; }
    }

}
