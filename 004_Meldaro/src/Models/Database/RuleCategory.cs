using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// Row type for the RuleCategory table, keyed locally by MobileID.
    /// </summary>
    [Table("RuleCategory")]
    public class RuleCategory
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("Category")] public string Category { get; set; }
        [JsonProperty("CategoryText")] public string CategoryText { get; set; }
        [JsonProperty("Order")] public float Order { get; set; }
        /// <summary>
        /// JsonIgnore means these two columns are 0 after parsing; code must set them before saving
        /// if they are to hold anything.
        /// </summary>
        [JsonIgnore] public int ElementMobileID { get; set; }
        [JsonIgnore] public int UnitMobileID { get; set; }
    }
}
