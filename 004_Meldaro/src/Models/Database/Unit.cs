/*
 * Row types for units. Unit holds a unit's titles and keeps its nested elements out of storage.
 * UnitStandard pairs a unit's MobileID with a standard's MobileID.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("Unit")]
    public class Unit
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        /// <summary>
        /// A string here, unlike the integer IDs on the other types.
        /// </summary>
        [JsonProperty("ID")] public string ID { get; set; }
        [JsonProperty("Title")] public string Title { get; set; }
        [JsonProperty("PlainTitle")] public string PlainTitle { get; set; }
        [JsonProperty("Display")] public string Display { get; set; }
        /// <summary>
        /// Filled from JSON but not stored with the row.
        /// </summary>
        [Ignore]
        [JsonProperty("Elements")] public List<Element> Elements { get; set; }
    }

    public class UnitStandard
    {
        [JsonProperty("UnitMobileID")] public int UnitMobileID { get; set; }
        [JsonProperty("StandardMobileID")] public int StandardMobileID { get; set; }
    }
}
