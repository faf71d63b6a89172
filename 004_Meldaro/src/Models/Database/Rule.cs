/*
 * Row type for the Rule table, with no primary key attribute. That means sqlite-net's Update and
 * Delete can't be used on these rows, though Insert and queries can.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("Rule")]
    public class Rule
    {
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("UnitMobileID")] public int UnitMobileID { get; set; }
        [JsonProperty("ElementMobileID")] public int ElementMobileID { get; set; }
        [JsonProperty("RuleCategoryID")] public int RuleCategoryID { get; set; }
        [JsonProperty("Ref")] public string Ref { get; set; }
        /// <summary>
        /// Order is a float and may hold fractional values.
        /// </summary>
        [JsonProperty("Order")] public float Order { get; set; }
        [JsonProperty("Text")] public string Text { get; set; }
        [JsonProperty("PlainText")] public string PlainText { get; set; }
        [JsonProperty("Type")] public int Type { get; set; }
    }
}
