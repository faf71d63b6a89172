/*
 * Stores one filled-in instance of a custom form; ControlData rows refer back to it through
 * FormDataMobileID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("FormData")]
    public class FormData
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("CustomFormID")]
        public int CustomFormID { get; set; }
    }
}
