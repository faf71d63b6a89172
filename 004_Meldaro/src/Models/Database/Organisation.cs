/*
 * An organisation with its server ID, Version and name, keyed locally by MobileID. Settings,
 * Terminology and Methods are not table columns. Each of the three has a ShouldSerialize method
 * that returns null when the list is null, false when it is empty and true otherwise.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Configuration.Enums;

namespace Meldaro.Models.Database
{
    [Table("Organisation")]
    public class Organisation
    {
        public Organisation() { }

        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// Version property - used to determine whether this needs to be updated in the app
        /// </summary>
        public int Version { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [Ignore]
        public List<OrganisationSetting> Settings { get; set; }

        /// <summary>
        /// A Settings list with two entries gives true, an empty list gives false, and a missing
        /// list gives null.
        /// </summary>
        public bool? ShouldSerializeSettings()
        {
            return Settings?.Any();
        }

        [Ignore]
        public List<OrganisationTerminology> Terminology { get; set; }

        public bool? ShouldSerializeTerminology()
        {
            return Terminology?.Any();
        }

        /// <summary>
        /// Holds plain integers rather than Method objects.
        /// </summary>
        [Ignore]
        public System.Collections.Generic.List<int> Methods { get; set; }

        public bool? ShouldSerializeMethods()
        {
            return Methods?.Any();
        }
    }
}
