/*
 * Row type linking a UserID to a RoleID, with no primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserRole")]
    public class UserRole
    {
        [JsonProperty("UserID")] public int UserID { get; set; }
        [JsonProperty("RoleID")] public int RoleID { get; set; }
    }
}
