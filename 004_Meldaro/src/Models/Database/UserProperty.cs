/*
 * Row type for UserProperty: JSON key UserID lands in the RolePermissionID property, beside
 * PropertyID and an integer Value.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserProperty")]
    public class UserProperty
    {
        [JsonProperty("UserID")] public int RolePermissionID { get; set; }
        [JsonProperty("PropertyID")] public int PropertyID { get; set; }
        [JsonProperty("Value")] public int Value { get; set; }
    }
}
