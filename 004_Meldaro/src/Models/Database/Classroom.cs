using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// Local autoincrement key; ID holds the server's key.
    /// </summary>
    [Table("Classroom")]
    public class Classroom
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// The ID in the database for the entry,
        /// This property is used for reference purposes. Deleted entities are marked as Deleted = true in the database, therefore 
        /// should any need arise to refer to the entity, the ID should be used.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        public int Version { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        /// <summary>
        /// Kept as a string, so it is copied as sent and never parsed.
        /// </summary>
        [JsonProperty("MISID")]
        public string MISID { get; set; }

        public Classroom() { }
        
        /// <summary>
        /// Not stored by SQLite; ClassroomMethods rows hold the same pairs.
        /// </summary>
        [Ignore]
        public List<int> Methods { get; set; }

        /// <summary>
        /// Json.NET calls this to decide whether Methods is written. A null or an empty list gives
        /// false, so both leave out the field; any item makes it true.
        /// </summary>
        public bool ShouldSerializeMethods()
        {
            return Methods?.Any() == true;
        }
    }

    public class ClassroomMethods
    {
        /// <summary>
        /// Has no Table attribute, so SQLite would use the class name as the table name.
        /// </summary>
        [JsonProperty("ClassroomID")]
        public int ClassroomID { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }
    }
}
