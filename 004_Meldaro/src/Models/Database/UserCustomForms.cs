/*
 * Row type linking a user ID to a custom form ID, with no primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserCustomForms")]
    public class UserCustomForms
    {
        [JsonProperty("UserID")] public int UserID { get; set; }
        [JsonProperty("CustomFormID")] public int CustomFormID { get; set; }
    }
}
