/*
 * Link row recording one allowed review type for a custom form, the stored form of
 * CustomForm.AllowedReviewTypeIDs.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("CustomFormAllowedReviewType")]
    public class CustomFormAllowedReviewType
    {
        [JsonProperty("CustomFormID")]
        public int CustomFormID { get; set; }

        [JsonProperty("AllowedReviewTypeID")]
        public int AllowedReviewTypeID { get; set; }
    }
}
