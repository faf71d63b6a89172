/*
 * Link row recording one allowed review type for a control, the stored form of
 * Control.AllowedReviewTypeIDs.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ControlAllowedReviewType")]
    public class ControlAllowedReviewType
    {
        [JsonProperty("ControlID")]
        public int ControlID { get; set; }

        [JsonProperty("AllowedReviewTypeID")]
        public int AllowedReviewTypeID { get; set; }
    }
}
