/*
 * Row type for the Task table, holding who set a task, for which learner, its category and object,
 * and when it was set and is due.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    [Table("Task")]
    public class Task
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("ToUserID")] public int ToUserID { get; set; }
        [JsonProperty("FromUserID")] public int FromUserID { get; set; }
        [JsonProperty("FromUserName")] public string FromUserName { get; set; }
        [JsonProperty("LearnerID")] public int LearnerID { get; set; }
        [JsonProperty("CategoryID")] public int CategoryID { get; set; }
        [JsonProperty("Category")] public string Category { get; set; }
        [JsonProperty("ObjectID")] public int ObjectID { get; set; }
        [JsonProperty("Details")] public string Details { get; set; }
        /// <summary>
        /// SetOn and DueOn aren't nullable, so a missing JSON value leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("SetOn")] public DateTime SetOn { get; set; }
        [JsonProperty("DueOn")] public DateTime DueOn { get; set; }
        [JsonProperty("ActivityStarted")] public bool ActivityStarted { get; set; }
    }
}
