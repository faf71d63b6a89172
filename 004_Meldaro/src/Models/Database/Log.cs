/*
 * A local log entry holding a timestamp and its text, keyed by an auto-incremented MobileID.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    [Table("Log")]
    public class Log
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        public DateTime Date { get; set; }
        public string LogDescription { get; set; }
    }
}
