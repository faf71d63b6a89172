/*
 * Stores one option of a control, its OptionID and display Text, linked to the control by both
 * local MobileID and server ID; it backs Control.ControlItems.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ControlItem")]
    public class ControlItem
    {
        [JsonProperty("OptionID")]
        public int OptionID { get; set; }

        [JsonProperty("ControlMobileID")]
        public int ControlMobileID { get; set; }

        [JsonProperty("ControlID")]
        public int ControlID { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }
    }
}
