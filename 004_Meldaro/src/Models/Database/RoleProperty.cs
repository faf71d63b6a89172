/*
 * Row type for the RoleProperty table; its auto-increment key property RolePermissionID reads and
 * writes JSON key RolePropertyID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("RoleProperty")]
    public class RoleProperty
    {
        [JsonProperty("RoleID")]              public int RoleID;
        [JsonProperty("PropertyID")]          public int PropertyID;
        [JsonProperty("RolePropertyID")]
        [PrimaryKey]
        [AutoIncrement]
        public int RolePermissionID       { get; set; }
    }
}
