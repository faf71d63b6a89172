using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Models;

using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// An assessment method. SettingID, SettingName, SettingDefaultValue and MethodSettingValue are
    /// ignored, in-memory values only.
    /// </summary>
    [Table("Method")]
    public class Method
    {
        int organisationID;

        private List<MethodSettings> methodSettings;

        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        public int Version { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Ref")]
        public string Ref { get; set; }

        [JsonProperty("MethodCategory")]
        public Meldaro.Enums.MethodCategory MethodCategory { get; set; }

        /// <summary>
        /// OrganisationID is backed by an explicit field but behaves like an auto-property.
        /// </summary>
        [JsonProperty("OrganisationID")]
        public int OrganisationID { get => organisationID; set => organisationID = value; }
        
        [Ignore]
        public int SettingID { get; set; }

        [Ignore]
        public string SettingName { get; set; }

        [Ignore]
        public string SettingDefaultValue { get; set; }

        [Ignore]
        public bool MethodSettingValue { get; set; }

        public Method() { }

        /// <summary>
        /// The method as the assessment task page reads it back: this method in JSON.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string LoadedFormJson => JsonConvert.SerializeObject(this);

        /// <summary>
        /// How the assessment task page lays out the method: its type, its definition's version,
        /// its written question forms and who may start it.
        /// </summary>
        [Ignore]
        public int MethodTypeId { get; set; }

        [Ignore]
        public string VersionForMethod { get; set; }

        [Ignore]
        public WrittenQuestionFormsSettings WrittenQuestionFormsSettings { get; set; }

        [Ignore]
        public MethodStartSettings AssormerInitiateReviewSettings { get; set; }

        /// <summary>
        /// Stands for "no primary method" where a method is expected; its ID is -1.
        /// </summary>
        public static Method NoMethodAssigned()
        {
            return new Method { ID = -1, Name = Translate.GetString("NoPrimaryMethodForTaskMessage") };
        }

        [Ignore]
        [JsonProperty("Settings")]
        public List<MethodSettings> MethodSettings
        {
            get
            {
                return methodSettings;
            }
            // Settings with MethodID 0 take this method's ID. ID must therefore be set before
            // MethodSettings is assigned, or they keep 0. During JSON reads this depends on "ID"
            // being deserialised before "Settings".
            set
            {
                methodSettings = value;
                methodSettings?.Where(m => m.MethodID == 0).ToList().ForEach(b => { b.MethodID = ID; });
            }
        }

        /// <summary>
        /// Newtonsoft honours ShouldSerialize only when the name matches a property. This one is
        /// named after the JSON key "Settings", not the property MethodSettings, so it may not take
        /// effect.
        /// </summary>
        public bool? ShouldSerializeSettings()
        {
            return MethodSettings?.Any();
        }
    }
}
