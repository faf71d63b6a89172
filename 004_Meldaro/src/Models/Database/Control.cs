using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("Control")]
    public class Control
    {
        /// <summary>
        /// Local autoincrement key; ID holds the server's key.
        /// </summary>
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// The ID in the database for the entry,
        /// This property is used for reference purposes. Deleted entities are marked as Deleted = true in the database, therefore 
        /// should any need arise to refer to the entity, the ID should be used.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("CustomFormID")]
        public int CustomFormID { get; set; }

        /// <summary>
        /// Enum stored and sent as its number.
        /// </summary>
        [JsonProperty("Type")]
        public MultiChoiceListType Type { get; set; }

        [JsonProperty("ControlTypeID")]
        public ControlType ControlTypeID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Order")]
        public int Order { get; set; }

        /// <summary>
        /// Parent by local key; ParentID holds the same parent by server key, and 0 in either is
        /// the int default.
        /// </summary>
        [JsonProperty("ParentMobileID")]
        public int ParentMobileID { get; set; }

        [JsonProperty("ParentID")]
        public int ParentID { get; set; }

        /// <summary>
        /// The three lists below are sent as JSON but not stored in this table; each item's
        /// ControlMobileID links it back.
        /// </summary>
        [Ignore, JsonProperty("ControlSettings")]
        public List<ControlSetting> ControlSettings { get; set; }

        [Ignore, JsonProperty("ControlItems")]
        public List<ControlItem> ControlItems { get; set; }

        [Ignore, JsonProperty("ControlData")]
        public List<ControlData> ControlData { get; set; }

        [JsonProperty("IsAvailableToAllReviewTypes")]
        public bool IsAvailableToAllReviewTypes { get; set; }

        /// <summary>
        /// Used when IsAvailableToAllReviewTypes is false; stored as ControlAllowedReviewType rows.
        /// </summary>
        [Ignore, JsonProperty("AllowedReviewTypeIDs")]
        public List<int> AllowedReviewTypeIDs { get; set; }

        /// <summary>
        /// NotNull makes the column reject null; with default-ignoring serialization a false value
        /// is omitted.
        /// </summary>
        [JsonProperty("Deleted"), System.ComponentModel.DefaultValue(false), NotNull]
        public bool Deleted { get; set; }

        [JsonProperty("DeletedBy")]
        public int DeletedBy { get; set; }

        /// <summary>
        /// A non-nullable DateTime holds DateTime.MinValue when no delete date has been set.
        /// </summary>
        [JsonProperty("DeletedOn")]
        public System.DateTime DeletedOn { get; set; }
    }
}
