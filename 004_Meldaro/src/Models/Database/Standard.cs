/*
 * Row type for the Standard table; its units arrive nested in the same JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("Standard")]
    public class Standard
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        /// <summary>
        /// Version is absent from JSON, so it is 0 after parsing until code sets it.
        /// </summary>
        [JsonIgnore] public int Version { get; set; }
        [JsonProperty("Title")] public string Title { get; set; }
        [JsonProperty("IsBTEC")] public bool IsBTEC { get; set; }
        [JsonProperty("CreatedOn")] public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Kept out of the table, so inserting a Standard doesn't save its units.
        /// </summary>
        [Ignore]
        [JsonProperty("Units")] public List<Unit> Units { get; set; }
    }
}
