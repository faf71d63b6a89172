/*
 * Row type for the RolePermission table, linking a RoleID to a PermissionID under a key that
 * SQLite assigns on insert.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("RolePermission")]
    public class RolePermission
    {
        [JsonProperty("RolePermissionID")]
        [PrimaryKey]
        [AutoIncrement]
        public int RolePermissionID { get; set; }
        [JsonProperty("RoleID")] public int RoleID { get; set; }
        [JsonProperty("PermissionID")] public int PermissionID { get; set; }
    }
}
