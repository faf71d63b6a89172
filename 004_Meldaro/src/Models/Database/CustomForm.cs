/*
 * Stores a custom form's title, publish option and flags. Controls and AllowedReviewTypeIDs carry
 * nested data in JSON but are marked Ignore, so sqlite-net keeps them out of this table; controls
 * refer back through Control.CustomFormID and review types are kept as CustomFormAllowedReviewType
 * rows.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("CustomForm")]
    public class CustomForm
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("PublishOptionID")]
        public PublishOption PublishOptionID { get; set; }

        [JsonProperty("IsPublished")]
        public bool IsPublished { get; set; }

        [JsonProperty("IsAvailableToAllReviewTypes")]
        public bool IsAvailableToAllReviewTypes { get; set; }

        /// <summary>
        /// These lists stay null after a load from SQLite until filled from their own tables.
        /// </summary>
        [Ignore, JsonProperty("Controls")]
        public List<Control> Controls { get; set; }

        [Ignore, JsonProperty("AllowedReviewTypeIDs")]
        public List<int> AllowedReviewTypeIDs { get; set; }
    }
}
