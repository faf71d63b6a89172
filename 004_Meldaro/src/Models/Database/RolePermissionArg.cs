/*
 * Row type for the RolePermissionArg table; its auto-increment key property RolePermissionsArgID
 * reads JSON key RolePermissionArgID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("RolePermissionArg")]
    public class RolePermissionArg
    {
        [JsonProperty("RolePermissionID")] public int RolePermissionID;
        [JsonProperty("ArgValue")] public int ArgValue;
        [JsonProperty("RolePermissionArgID")]
        [PrimaryKey]
        [AutoIncrement]
        public int RolePermissionsArgID { get; set; }
    }
}
