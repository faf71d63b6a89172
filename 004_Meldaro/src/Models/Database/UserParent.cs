/*
 * Row type linking a child's MobileID to a parent's MobileID with a Deprecated flag; it has no
 * primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserParent")]
    public class UserParent
    {
        [JsonProperty("ChildMobileID")] public int ChildMobileID { get; set; }
        [JsonProperty("ParentMobileID")] public int ParentMobileID { get; set; }
        [JsonProperty("Deprecated")] public bool Deprecated { get; set; }
    }
}
