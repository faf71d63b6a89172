/*
 * Row type for the Role table; it has no primary key attribute, so sqlite-net can insert and query
 * its rows but not update or delete them.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("Role")]
    public class Role
    {
        [JsonProperty("RoleID")] public int RoleID { get; set; }
        [JsonProperty("RoleDescription")] public string RoleDescription { get; set; }
    }
}
