/*
 * Pairs the local auto-incremented MobileID with a server ID and a Version; neither of those two
 * is a key.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace Meldaro.Models.Database
{
    public class MobileServerBasic
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        public int Version { get; set; }
    }
}
