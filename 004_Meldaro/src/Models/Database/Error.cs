/*
 * Holds one logged application error locally: message, body, server type, user, code and creation
 * time.
 */
using Newtonsoft.Json;
using Meldaro.Configuration.Enums;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// This class represents an error logged in the application
    /// </summary>
    [Table("Error")]
    public class Error
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        public string Message { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// NotNull forbids a null column value; DefaultValue(0) is the default hint for Json.NET.
        /// </summary>
        [NotNull, System.ComponentModel.DefaultValue(0)]
        public ServerType ServerID { get; set; }

        public int UserID { get; set; }

        public int Code { get; set; }

        /// <summary>
        /// Holds CreatedOn in UTC; the property converts on the way in and out.
        /// </summary>
        DateTime _createdOn;
        /// <summary>
        /// Setting 10:00 local on a UTC+2 device stores 08:00 UTC in the field, and reading returns
        /// 10:00 local again.
        /// </summary>
        public DateTime CreatedOn { get { return _createdOn.ToLocalTime(); } set { _createdOn = value.ToUniversalTime(); } }
    }
}
