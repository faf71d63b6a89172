/*
 * Stores one selected option of a control value: OptionID plus the parent ControlData row's
 * MobileID in ControlDataMobileID, the stored form of ControlData.DataItems.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ControlDataItem")]
    public class ControlDataItem
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("OptionID")]
        public int OptionID { get; set; }

        [JsonProperty("ControlDataMobileID")]
        public int ControlDataMobileID { get; set; }
    }
}
